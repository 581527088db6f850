/*
 * Keeps the camera trailing the duck's rigidbody and runs a timed speed-boost zoom. Start records
 * the camera-to-duck offset and the base field of view. Update places the camera from the current
 * offset each frame and moves the field of view toward targetFOV through SmoothDamp. ZoomIn and
 * ZoomOut only animate cameraPlayerOffset and targetFOV, each stopping the shared routine first,
 * and the zoom-in chains into ZoomOut once the accumulated zoomTime has counted down.
 */
using UnityEngine;
using Mivoza;

namespace BalancingPro
{
    public class BalancingProCamera : MonoBehaviour
    {
        public float speedBoostFOV;
        public float speedBoostDistanceMultiplier = 0.8f;
        
        private Vector3 defaultCameraPlayerOffset;
        /// <summary>
        /// Scaling the whole offset moves the camera along the same line toward the duck; at 0.8 it
        /// sits at 80% of the starting distance.
        /// </summary>
        private Vector3 speedBoostCameraPlayerOffset => defaultCameraPlayerOffset * speedBoostDistanceMultiplier;
        
        private Vector3 cameraPlayerOffset;
        private float defaultFOV;
        private float targetFOV;
        
        private bool zoomedIn;
        private float zoomTime;

        private Co.Routine routine;
        private void Start()
        {
            defaultCameraPlayerOffset = transform.position - BalancingProDuck.instance.duckRb.position;
            defaultFOV = CameraFinder.main.fieldOfView;
            cameraPlayerOffset = defaultCameraPlayerOffset;
            targetFOV = defaultFOV;
            zoomedIn = false;
            zoomTime = 0f;
        }
        private void Update()
        {
            // X follows the duck fully, Y follows only half of the duck's height, and Z ignores
            // the duck and stays 3 units past the stored offset.
            transform.position = (BalancingProDuck.instance.duckRb.position + cameraPlayerOffset).WithY(cameraPlayerOffset.y + (BalancingProDuck.instance.duckRb.position.y * 0.5f)).WithZ(cameraPlayerOffset.z + 3f);
            CameraFinder.main.fieldOfView = CameraFinder.main.fieldOfView.SmoothDamp(0, targetFOV, 0.1f);
            if (zoomTime > 0f)
            {
                zoomTime -= Time.deltaTime;
            }
        }
        public void ZoomIn(float time)
        {
            // Calls made while already zoomed only add hold time. For example, ZoomIn(2) and then
            // ZoomIn(1) half a second later keeps the zoom until about three seconds after the
            // first call.
            zoomTime += time;
            if (zoomedIn)
                return;
            zoomedIn = true;
            // Animating from the current values rather than the defaults keeps the move smooth
            // when it interrupts a ZoomOut part way.
            Vector3 startPlayerOffset = cameraPlayerOffset;
            float startFOV = targetFOV;
            routine?.Stop();
            routine = Co.Animate(0.5f, f =>
            {
                cameraPlayerOffset = f.Lerp(startPlayerOffset, speedBoostCameraPlayerOffset);
                targetFOV = f.Lerp(startFOV, defaultFOV + speedBoostFOV);
            }, Co.Ease.InOut).WaitUntil(() => zoomTime <= 0f).Then(ZoomOut);
        }
        public void ZoomOut()
        {
            if (!zoomedIn)
                return;
            zoomedIn = false;
            Vector3 startPlayerOffset = cameraPlayerOffset;
            float startFOV = targetFOV;
            routine?.Stop();
            routine = Co.Animate(0.8f, f =>
            {
                cameraPlayerOffset = f.Lerp(startPlayerOffset, defaultCameraPlayerOffset);
                targetFOV = f.Lerp(startFOV, defaultFOV);
            }, Co.Ease.InOut);
        }
    }
}
