/*
 * Makes a pole grip that bends when gripped. On grip it plays the bounce animation and freezes it
 * part way, shifts the pole's rigidbody down and sideways, and queues a super jump for the duck.
 * On release it resumes the animation, returns the body to its start position and turns the
 * collider off for a while so it cannot be regripped at once.
 */
using UnityEngine;
using Mivoza;

namespace ClimbingBeginner.Grippables
{
    public class BouncyPoleGrippable : Grippable
    {
        public bool isFacingLeft;
        public Animator animator;
        
        private int xMovementMultiplier => isFacingLeft ? -1 : 1;
        
        private Collider2D gripCollider;
        private Rigidbody2D rb;
        
        private Vector2 initialRbPosition;
        protected override void Start()
        {
            base.Start();
            gripCollider = GetComponent<Collider2D>();
            rb = GetComponent<Rigidbody2D>();
            initialRbPosition = rb.position;
            animator.speed = 1f;
        }
        protected override void OnGripEnter()
        {
            base.OnGripEnter();
            ClimbingBeginnerCamera.instance.zoomedOut = true;
            animator.SetTrigger("Bounce");
            ClimbingBeginnerDuck.instance.QueueSuperJump();
            // The sideways shift flips with isFacingLeft: facing left moves +0.325 on x instead of
            // -0.325.
            rb.position += new Vector2(-0.325f * xMovementMultiplier, -1f);

            Co.Wait(0.41666666f).Then(() => animator.speed = 0f);
        }
        public override void OnGripExit()
        {
            base.OnGripExit();
            animator.ResetTrigger("Bounce");
            animator.speed = 1f;
            rb.MovePosition(initialRbPosition);
            
            gripCollider.enabled = false;
            // This outlasts the base class's 0.5 s canBeGripped block.
            Co.Wait(1.1666666f).Then(() => gripCollider.enabled = true);
        }
    }
}
