/*
 * Stands for one grip point on the duck and passes grip attempts to the duck singleton.
 * GripOntoObject asks the duck whether gripping is allowed, which is refused while any gripper
 * holds something. It then records the target and has the duck build the spring joint.
 * StopGripping notifies the held object and clears the record.
 */
using ClimbingBeginner.Grippables;
using Lofelt.NiceVibrations;
using UnityEngine;
using UnityEngine.Serialization;

namespace ClimbingBeginner
{
    [RequireComponent(typeof(Collider2D))]
    public class Gripper : MonoBehaviour
    {
        public GripperPosition gripperPosition;
        public Grippable currentGrip;

        ClimbingBeginnerDuck parentDuck => ClimbingBeginnerDuck.instance;

        private void Start()
        {
            currentGrip = null;
        }

        public bool GripOntoObject(Grippable otherGrip)
        {
            if (!parentDuck.CanGrip(otherGrip))
            {
                return false;
            }

            currentGrip = otherGrip;

            parentDuck.GripWithGripperOntoObject(this, otherGrip.GetComponent<Rigidbody2D>());

            return true;
        }

        public bool IsGripping()
        {
            return currentGrip != null;
        }

        public void StopGripping()
        {
            if (currentGrip != null)
            {
                currentGrip.OnGripExit();
            }

            currentGrip = null;
        }
    }
}
