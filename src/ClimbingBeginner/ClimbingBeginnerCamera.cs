/*
 * Keeps the camera following the duck upward while easing its horizontal and depth position toward
 * a fixed framing, with an optional zoomed-out mode. Start records the duck's starting ground
 * position and the camera-to-duck offset in the XZ plane, puts the camera 6 units below the duck,
 * and stores the duck's starting height. Update does nothing until the duck climbs more than 1
 * unit above that start. After that, Y is smooth-damped toward the duck's height plus targetOffset
 * and clamped to a band scaled by zoomMultiplier, while X and Z are smooth-damped toward the
 * starting framing pushed back by zoomMultiplier.
 */
using UnityEngine;
using Mivoza;


namespace ClimbingBeginner
{
    public class ClimbingBeginnerCamera : MonoBehaviour
    {
        public Transform duckTransform;

        public static ClimbingBeginnerCamera instance;

        private bool _zoomedOut;
        public bool zoomedOut
        {
            get { return _zoomedOut; }
            // Assigning the current value returns early, so no animation restarts. A change swaps
            // the offset limits, sets the Y target offset, and animates zoomMultiplier between 1
            // and 1.5 over half a second.
            set {
                if (_zoomedOut == value) {
                    return;
                }

                minCameraPositionOffset = value ? minCameraPositionOffsetZoomedOut : minCameraPositionOffsetDefault;
                maxCameraPositionOffset = value ? maxCameraPositionOffsetZoomedOut : maxCameraPositionOffsetDefault;
                targetOffset = value ? -10 : -7;
                _zoomedOut = value;
                Co.Animate(0.5f, delegate (float f)
                {
                    // The eased parameter runs 0 to 1 when zooming out and 1 to 0 when zooming in,
                    // so the multiplier moves from 1 to 1.5 or from 1.5 back to 1.
                    zoomMultiplier = (value ? f : 1 - f).Lerp(1, 1.5f);
                }, Co.Ease.Linear);
            }
        }
        private Camera cam;

        private float defaultFOV;
        private float zoomedOutFOV;
        private float fovVelocity;

        private float xVelocity;
        private float yVelocity;
        private float zVelocity;

        private float duckStartY;
        private float minCameraPositionOffset;
        private float minCameraPositionOffsetDefault = -8;
        private float maxCameraPositionOffsetDefault = -6;
        private float minCameraPositionOffsetZoomedOut = -8;
        private float maxCameraPositionOffsetZoomedOut = -6;
        private float maxCameraPositionOffset;
        private float targetOffset;
        private Vector3 defaultPlayerXZ;
        private Vector3 defaultCameraToPlayerXZ;
        private float zoomMultiplier;

        private void Start()
        {
            instance = this;

            transform.position = transform.position.WithY(duckTransform.position.y - 6);

            defaultPlayerXZ = duckTransform.position.WithY(0);
            defaultCameraToPlayerXZ = (duckTransform.position - transform.position).WithY(0);

            duckStartY = duckTransform.position.y;

            // _zoomedOut already starts false, so this returns early in the setter; the fields it
            // would set are assigned directly below.
            zoomedOut = false;
            cam = GetComponent<Camera>();

            defaultFOV = cam.fieldOfView;
            zoomedOutFOV = defaultFOV * 2;
            zoomMultiplier = 1;
            targetOffset = -7;
            minCameraPositionOffset = minCameraPositionOffsetDefault;
            maxCameraPositionOffset = maxCameraPositionOffsetDefault;
        }

        void Update()
        {
            // The camera stays put until the duck is more than 1 unit above its starting height,
            // so small hops on the floor don't move it.
            if (duckTransform.position.y < duckStartY + 1)
            {
                return;
            }

            var camTargetY = Mathf.SmoothDamp(
                transform.position.y,
                duckTransform.position.y + targetOffset,
                ref yVelocity,
                1
            );

            // At a multiplier of 1 this is the camera's starting XZ position; at 1.5 the camera
            // sits half as far again from the duck's starting spot, along the same line.
            var targetPosition = defaultPlayerXZ - (defaultCameraToPlayerXZ * zoomMultiplier);
            var camTargetX = targetPosition.x;
            var camTargetZ = targetPosition.z;
            // Y is clamped after smoothing, so the band always wins. Example: duck at y=20 and
            // multiplier 1 gives a band of 12 to 14 with a target of 13; multiplier 1.5 gives 8 to
            // 11 with a target of 10.
            transform.position = new Vector3(
                Mathf.SmoothDamp(transform.position.x, camTargetX, ref xVelocity, 1),
                Mathf.Clamp(
                    camTargetY,
                    duckTransform.position.y + minCameraPositionOffset * zoomMultiplier,
                    duckTransform.position.y + maxCameraPositionOffset * zoomMultiplier
                ),
                Mathf.SmoothDamp(transform.position.z, camTargetZ, ref zVelocity, 1)
            );

        }
    }
}
