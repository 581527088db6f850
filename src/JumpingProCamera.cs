/*
 * Follows the duck with a smoothed camera that keeps its starting offset, turned to the yaw of the
 * flume group being ridden, and pulls back while the duck is in the air.
 */
using UnityEngine;
using Mivoza;

public class JumpingProCamera : MonoBehaviour
{
   public float cameraZoomSpeed;
   
   private Vector3 playerCameraOffset;
   private Vector3 cameraDefaultRotationEuler;

   private float groundY;

   private void Start()
   {
      playerCameraOffset = transform.position - JumpingProDuck.instance.rb.position;
      cameraDefaultRotationEuler = transform.rotation.eulerAngles;
   }

   private Vector3 refVelocity;
   
   private void FixedUpdate()
   {
      var fwd = JumpingProDuck.instance.currentFlumeGroup == null
         ? Vector3.forward
         : JumpingProDuck.instance.currentFlumeGroup.transform.forward;
      // Only the yaw of the group's forward is used, so slopes don't tilt the offset.
      var quaternion = Quaternion.Euler(0, Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg, 0);
      
      var matrix = Matrix4x4.Rotate(quaternion);
      var targetPosition = JumpingProDuck.instance.rb.position + matrix.MultiplyPoint3x4(playerCameraOffset);

      if(JumpingProDuck.instance.state == JumpingProDuck.State.RidingFlume)
      {
         // Zero marks the height as unset, so the first airborne step latches the take-off height.
         groundY = 0;
         transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref refVelocity, 0.2f, Mathf.Infinity, Time.fixedDeltaTime);
         return; // if we riding flume, don't do any zoom
      }
      
      if(groundY == 0)
         groundY = JumpingProDuck.instance.rb.position.y;
      
      // The pull-back grows with height above take-off and is capped at two extra offsets. With
      // cameraZoomSpeed at 0.1, being 10 units up adds one full offset.
      targetPosition +=
         playerCameraOffset *
         ((JumpingProDuck.instance.rb.position.y - groundY) * cameraZoomSpeed).Clamp(0, 2);
      
      transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref refVelocity, 0.2f, Mathf.Infinity, Time.fixedDeltaTime);
   }
}
