/*
 * A reduced duck mover with Running, Flying, Swimming and Jumping handlers and no NavMesh
 * snapping. The target point is steered by MoveToPosition, MoveInDirection or AddDirection, turned
 * into targetVelocity and clips in Update, and applied to the rigidbody in FixedUpdate. Left/right
 * facing comes from the body's x velocity with a dead band. Running stops with a delayed
 * cross-fade to a standing clip.
 */
using System;
using UnityEngine;
using Mivoza;
using Overworld;
using UnityEngine.Events;

public class DuckMovementBasic : MonoBehaviour
{
    
    /// <summary>
    /// Overwritten in every Awake, so it holds the latest duck.
    /// </summary>
    public static DuckMovementBasic instance;

    public enum State
    {
        Running,
        Flying,
        Swimming,
        Jumping,
    }

    public State state;

    public bool moving;

    public bool disableGraphicProcessing;

    Vector3 targetVelocity;
    Vector3 velocity;
    Vector3 graphicVelocity;

    Vector3 targetPosition;

    /// <summary>
    /// Pushes from AddDirection, excluded from the running animation's velocity and cleared each
    /// Running.Update.
    /// </summary>
    Vector3 appliedPhysics;

    Vector3 animationVelocity;

    public new Rigidbody rigidbody;
    public Transform graphic;

    public Transform hip;
    public Transform head;

    [HideInInspector] public bool facingLeft;
    [HideInInspector] public bool facingBack;

    Animator animator;

    public GameObject frontGraphic;
    public GameObject backGraphic;

    public AnimationCurve directionChangeCurve;

    public UnityEvent jumpAction;

    [HideInInspector]
    public bool disabledMovement;

    public Running running;
    public Flying flying;
    public Swimming swimming;
    public Jumping jumping;

    public void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        targetPosition = transform.position;
        animator = GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Taken as given; no surface snapping happens here.
    /// </summary>
    public void MoveToPosition(Vector3 targetPosition) {
        this.targetPosition = targetPosition;
    }

    /// <summary>
    /// Relative to the rigidbody, not the transform.
    /// </summary>
    public void MoveInDirection(Vector3 direction) {
        targetPosition = rigidbody.position + direction;
    }

    public void AddDirection(Vector3 direction) {
        targetPosition += direction;
        appliedPhysics += direction;
    }

    public void Jump() {
        // Requires at least one listener assigned in the inspector.
        if(jumpAction.GetPersistentEventCount() == 0) {
            return;
        }
        state = State.Jumping;
        jumpAction.Invoke();
    }

    /// <summary>
    /// Loop-relative clip progress, e.g. 1.7 gives 0.7; the unmodded form keeps whole loops.
    /// </summary>
    float animationTime => animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1f;
    float animationTimeUnmodded => animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
    public float graphicDampening = 0.1f;
    
    void Update()
    {
        if (!disabledMovement)
        {
            if (state == State.Running)
            {
                running.Update(this);
            }

            if (state == State.Flying)
            {
                flying.Update(this);
            }

            if (state == State.Swimming)
            {
                swimming.Update(this);
            }

            // Mirrors by flipping only the sign of the X scale.
            graphic.SetScaleX(facingLeft ? -Mathf.Abs(graphic.localScale.x) : Mathf.Abs(graphic.localScale.x));

            if (state == State.Jumping)
            {
                jumping.Update(this);
                graphicDampening = 0.01f;
            }

            // Exactly one of the two graphics is active, chosen by facingBack.
            frontGraphic.SetActive(!facingBack);
            backGraphic.SetActive(facingBack);
        }

        // Graphic eases toward the body even while movement is disabled; Jumping shortens the
        // smoothing time to 0.01.
        graphic.position = Vector3.SmoothDamp(graphic.position, rigidbody.position, ref graphicVelocity, graphicDampening, 999f);
        if (!disableGraphicProcessing)
        {
            graphic.GetChild(0).LookAt(CameraFinder.main.transform, Vector3.up);
        }
        // The normalized -z velocity picks the eye offset between (0,0) and (-0.15,-0.15).
        var eyeMoveAmount = -rigidbody.velocity.normalized.z;
        GetComponentInChildren<Avatar>().eyeOffset =
            eyeMoveAmount.Lerp(new Vector2(0f, 0f), new Vector2(-0.15f, -0.15f));
    }

    void FixedUpdate()
    {
        // Only the flag disables physics here; there is no Disabled state in this variant.
        if (disabledMovement)
        {
            return;
        }

        if (state == State.Running)
        {
            running.FixedUpdate(this);
        }

        if (state == State.Flying)
        {
            flying.FixedUpdate(this);
        }
        
        if (state == State.Swimming)
        {
            swimming.FixedUpdate(this);
        }

        // Speeds between -1 and 1 on x keep the current facing, so small drifts do not trigger a
        // turn.
        if (rigidbody.velocity.x < -1f)
        {
            Turn(true);
        }

        if (rigidbody.velocity.x > 1f)
        {
            Turn(false);
        }
    }

    /// <summary>
    /// A real change squashes the hip's Y scale between 1 and 1.1 over 0.2 s.
    /// </summary>
    void Turn(bool left) {
        if (facingLeft == left)
        {
            return;
        }

        facingLeft = left;
        Co.Animate(0.2f, (f) => {
            hip.SetScaleY(f.LerpUnclamped(1f, 1.1f));
        }, directionChangeCurve);
    }

    public void Collision(Collision collision) {
        // Impulses above 1 tilt the head to -10 along the direction-change curve.
        if (collision.impulse.magnitude > 1f)
        {
            Co.Animate(0.3f, (f) => {
                head.SetLocalRotation(f.LerpUnclamped(0f, -10f));
            }, directionChangeCurve);
        }
    }

    [Serializable]
    public class Running {

        public float runSpeed = 5f;
        public AnimationCurve velocityCurve;

        public void Update(DuckMovementBasic duck)
        {
            // True when vertical speed dominates, which blocks starting a run mid-air.
            var notVerticle = Mathf.Abs(duck.rigidbody.velocity.y) > Mathf.Abs(duck.rigidbody.velocity.x) && Mathf.Abs(duck.rigidbody.velocity.y) > Mathf.Abs(duck.rigidbody.velocity.z);

            // This start check reads animationVelocity from the previous frame, since it is
            // recomputed just below.
            if (!duck.moving && duck.animationVelocity.magnitude > 2f && !notVerticle)
            {
                duck.moving = true;
                // Away from the camera means positive z here, unlike the camera-relative test in
                // DuckMovement.
                duck.facingBack = duck.animationVelocity.z > 0f;
                duck.animator.CrossFadeInFixedTime(duck.facingBack ? "RunBack" : "Run", 0.1f);
            }

            CalculateTargetVelocity(duck);
            CalculateAnimationVelocity(duck);

            // A single 0.1 threshold on z swaps clips, keeping the phase via animationTime.
            if (duck.animationVelocity.z > 0.1f && !duck.facingBack)
            {
                duck.facingBack = true;
                duck.animator.Play("RunBack", 0, duck.animationTime);
            }

            if (duck.animationVelocity.z <= 0.1f && duck.facingBack)
            {
                duck.facingBack = false;
                duck.animator.Play("Run", 0, duck.animationTime);
            }

            // Stopping switches back to the front clip, clears moving and facingBack, and
            // schedules a Stand cross-fade.
            if (duck.animationVelocity.magnitude < 2f)
            {
                if(duck.facingBack) {
                    duck.animator.Play("Run", 0, duck.animationTime);
                }

                var wasMoving = duck.moving;
                duck.moving = false;
                duck.facingBack = false;
                // The cross-fade waits until the unwrapped clip time passes 0.8, which is
                // immediate after one full loop. The If guard skips it if running restarted
                // meanwhile, and the animator check covers a destroyed object.
                if (wasMoving) Co.WaitUntil(() => !duck.animator || duck.animationTimeUnmodded > 0.8f).If(() => !duck.moving).Then(() => {
                    if(duck.animator) {
                        duck.animator.CrossFadeInFixedTime("Stand", 0.05f);
                    }
                });
            }

            duck.appliedPhysics = new Vector3(0f, 0f, 0f);
        }

        /// <summary>
        /// Distance is clamped to 1, so speed ramps down inside one unit. The body's y velocity is
        /// added to keep gravity.
        /// </summary>
        void CalculateTargetVelocity(DuckMovementBasic duck)
        {
            var relativeTargetVelocity = (duck.targetPosition - duck.rigidbody.position).normalized *
                                         (duck.targetPosition - duck.rigidbody.position).magnitude.Min(1f);

            duck.targetVelocity = new Vector3(relativeTargetVelocity.x * runSpeed, relativeTargetVelocity.y * runSpeed + duck.rigidbody.velocity.y,
                relativeTargetVelocity.z * runSpeed);
        }

        /// <summary>
        /// Same as the target velocity but with appliedPhysics removed, so pushes do not start the
        /// run animation.
        /// </summary>
        void CalculateAnimationVelocity(DuckMovementBasic duck)
        {
            var relativeAnimationVelocity = (duck.targetPosition - duck.appliedPhysics - duck.rigidbody.position).normalized *
                                         (duck.targetPosition - duck.appliedPhysics - duck.rigidbody.position).magnitude.Min(1f);
            duck.animationVelocity = new Vector3(relativeAnimationVelocity.x * runSpeed, 
                relativeAnimationVelocity.y * runSpeed + duck.rigidbody.velocity.y, 
                relativeAnimationVelocity.z * runSpeed);
        }

        public void FixedUpdate(DuckMovementBasic duck)
        {
            // Velocity is scaled by velocityCurve sampled at the clip's loop phase, pulsing with
            // the stride.
            duck.rigidbody.velocity = duck.targetVelocity * velocityCurve.Evaluate(duck.animationTime);
        }

    }

    /// <summary>
    /// Unlike DuckMovement's flying, only x and z follow the target; y keeps the body's own
    /// velocity.
    /// </summary>
    [Serializable]
    public class Flying
    {
        public float flySpeed = 5f;
        
        public bool pro;

        public void Update(DuckMovementBasic duck)
        {
            var relativeTargetVelocity = (duck.targetPosition - duck.rigidbody.position).normalized *
                                         (duck.targetPosition - duck.rigidbody.position).magnitude.Min(1f);
            duck.targetVelocity = new Vector3(relativeTargetVelocity.x * flySpeed, duck.rigidbody.velocity.y, relativeTargetVelocity.z * flySpeed);
            if (duck.targetVelocity.z > 0.1f && !duck.facingBack)
            {
                duck.facingBack = true;
                duck.animator.Play(pro ? "FlyProBack" : "FlyBeginnerBack", 0, duck.animationTime);
            }

            // A single 0.1 threshold means any z at or below 0.1 returns to the front clip.
            if (duck.targetVelocity.z <= 0.1f && duck.facingBack)
            {
                duck.facingBack = false;
                duck.animator.Play(pro ? "FlyPro" : "FlyBeginner", 0, duck.animationTime);
            }
        }

        public void FixedUpdate(DuckMovementBasic duck)
        {
            duck.rigidbody.velocity = duck.targetVelocity;
        }

    }

    /// <summary>
    /// Flapping animation during a jump, driven by the body's actual z velocity; without flapWings
    /// it does nothing.
    /// </summary>
    [Serializable]
    public class Jumping {

        public bool flapWings;

        public void Update(DuckMovementBasic duck)
        {
            if (!flapWings)
            {
                return;
            }
            
            var animate = true;
            if (duck.rigidbody.velocity.z > 0.1f && !duck.facingBack)
            {
                duck.facingBack = true;
                duck.animator.Play("FlyBeginnerBack");
                animate = false;
            }

            if (duck.rigidbody.velocity.z <= 0.1f && duck.facingBack)
            {
                duck.facingBack = false;
                duck.animator.Play("FlyBeginner");
                animate = false;
            }

            if (animate)
            {
                duck.animator.Play(duck.facingBack ? "FlyBeginnerBack" : "FlyBeginner");
            }
        }

    }

    [Serializable]
    public class Swimming
    {
        public float swimSpeed = 5f;
        
        public bool pro;

        /// <summary>
        /// Starts true and is cleared on the first Update, so the cross-fade into swimming runs
        /// once.
        /// </summary>
        [HideInInspector] public bool firstSwim;

        public Swimming()
        {
            firstSwim = true;
        }


        public void Update(DuckMovementBasic duck)
        {
            var relativeTargetVelocity = (duck.targetPosition - duck.rigidbody.position).normalized *
                                         (duck.targetPosition - duck.rigidbody.position).magnitude.Min(1f);
            // Horizontal speed follows the target, clamped by distance, and the vertical velocity
            // is preserved.
            duck.targetVelocity = new Vector3(relativeTargetVelocity.x * swimSpeed, duck.rigidbody.velocity.y, relativeTargetVelocity.z * swimSpeed);
            
            if (firstSwim)
            {
                firstSwim = false;
                duck.animator.CrossFadeInFixedTime(pro ? "SwimPro" : "SwimBeginner", 0.1f, 0, duck.animationTime);
            }

            if (duck.targetVelocity.z > 0.1f && !duck.facingBack)
            {
                duck.facingBack = true;
                duck.animator.Play(pro ? "SwimProBack" : "SwimBeginnerBack", 0, duck.animationTime);
            }

            if (duck.targetVelocity.z <= 0.1f && duck.facingBack)
            {
                duck.facingBack = false;
                duck.animator.Play(pro ? "SwimPro" : "SwimBeginner", 0, duck.animationTime);
            }
        }

        public void FixedUpdate(DuckMovementBasic duck)
        {
            // Applies the velocity computed in the latest Update.
            duck.rigidbody.velocity = duck.targetVelocity;
        }

    }

}
