/*
 * Base class for surfaces the duck can hang on. Update calls exactly one of UpdateGripped or
 * UpdateNotGripped according to isBeingGripped, then UpdateAlways, every frame, so subclasses
 * override those hooks rather than Update. A grip starts from OnTriggerStay2D when a Gripper's
 * first child is close enough and GripOntoObject accepts. OnGripExit clears the hold and blocks
 * canBeGripped for 0.5 s.
 */
using UnityEngine;
using Mivoza;

namespace ClimbingBeginner.Grippables
{
    [RequireComponent(typeof(Collider2D))]
    public class Grippable : MonoBehaviour
    {
        [HideInInspector]
        public bool isBeingGripped;
        [HideInInspector] 
        public bool canBeGripped;
        
        protected virtual void Start()
        {
            isBeingGripped = false;
            canBeGripped = true;
        }
        private void Update() 
        {
            if (isBeingGripped == true) {
                UpdateGripped();
            } else {
                UpdateNotGripped();
            }
            UpdateAlways();
        }
        protected void OnTriggerEnter2D(Collider2D other)
        {
        }
        private void OnTriggerStay2D(Collider2D other)
        {
            GameObject objectHit = other.gameObject;
            // This runs on every physics step while the gripper overlaps, so a grip can begin
            // after entry once the point comes close enough.
            if (objectHit.TryGetComponent(out Gripper gripper) && IsGripperCentreOverlapping(gripper))
            {
                if (gripper.GripOntoObject(this)) {
                    OnGripEnter();
                }
            }
        }
        private bool IsGripperCentreOverlapping(Gripper gripper)
        {
            Vector2 grippedPosition = gripper.transform.GetChild(0).position;
            Vector2 gripperVelocity = gripper.GetComponent<Rigidbody2D>().velocity;
            
            // ClosestPoint returns the point itself when it lies inside the collider, giving a
            // distance of 0, so a point inside or within 0.15 units counts.
            return 0.15f >= Vector2.Distance(GetComponent<Collider2D>().ClosestPoint(grippedPosition), grippedPosition);
        }
        protected virtual void OnGripEnter()
        {
            isBeingGripped = true;
        }
        public virtual void OnGripExit()
        {
            ClimbingBeginnerCamera.instance.zoomedOut = false;
            isBeingGripped = false;
            canBeGripped = false;
            
            Co.Wait(0.5f).Then(() => canBeGripped = true);
        }
        
        protected virtual void UpdateGripped() {}
        
        protected virtual void UpdateNotGripped() {}

        protected virtual void UpdateAlways() {}
    }
}
