/*
 * Drives a duck character's movement and sprite presentation each frame by handing control to one
 * of four handler objects, picked by the state field. Other code supplies input through
 * PlayerInput and a one-off push through AddVelocity. The active handler turns the stored move
 * vector into animationVelocity, writes the rigidbody velocity, and switches the animator between
 * front and back variants based on the z component. Update then mirrors the graphic using
 * facingLeft, which FixedUpdate sets by comparing animationVelocity with the camera's right
 * vector. It also swaps the front and back graphics and smooth-damps the graphic toward the
 * rigidbody. Start must have found the Animator before any handler reads animationTime.
 */
using System;
using UnityEngine;
using Mivoza;

public class DuckMovementRunningBeginner : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened component.
    /// </summary>
    public static DuckMovementRunningBeginner instance;
    public Running running;
    public Flying flying;
    public Swimming swimming;
    public Jumping jumping;
    public State state;
    public bool moving;
    public bool disableGraphicProcessing;
    /// <summary>
    /// Horizontal velocity derived each frame by the active handler; it drives the front/back
    /// animation checks and the left/right turn in FixedUpdate.
    /// </summary>
    Vector3 animationVelocity;
    Vector3 velocity;
    Vector3 graphicVelocity;
    Vector3 moveVector;
    /// <summary>
    /// Set by AddVelocity and consumed by Running's CalculateVelocities, which zeroes it every
    /// frame; the other handlers never read it.
    /// </summary>
    Vector3 additionalVelocity;
    /// <summary>
    /// Smooth time in seconds used when the graphic follows the rigidbody.
    /// </summary>
    public float graphicDampening = 0.1f;

    public enum State { Running, Flying, Swimming, Jumping }

    [Serializable]
    public class Running {
        public float runSpeed = 5;
        public AnimationCurve velocityCurve;

        public void Update(DuckMovementRunningBeginner duck) {
            // Counts as jumping when vertical speed beats both horizontal components, e.g.
            // velocity (1, 3, 2); this blocks the idle-to-run transition.
            bool isJumping = Mathf.Abs(duck.rigidbody.velocity.y) > Mathf.Abs(duck.rigidbody.velocity.x) && Mathf.Abs(duck.rigidbody.velocity.y) > Mathf.Abs(duck.rigidbody.velocity.z);

            // Velocities are computed before the disabled checks, so physics keeps updating even
            // when animation is switched off.
            CalculateVelocities(duck);

            if (duck.disabledMovement || duck.disableAnimation) {
                return;
            }

            // animationVelocity is at most runSpeed, so with the default 5 this needs an input
            // magnitude above 0.4.
            bool wantsToMove = duck.animationVelocity.magnitude > 2;

            //Idle to Run
            if (wantsToMove && !duck.moving && !isJumping) {
                duck.moving = true;
                // An angle under 80 degrees to the camera's forward means the duck is heading away
                // from the camera, so the back-facing run is chosen.
                bool moveBack = Vector3.Angle(duck.animationVelocity, CameraFinder.main.transform.forward) < 80;
                duck.facingBack = moveBack;
                duck.animator.CrossFadeInFixedTime(duck.facingBack ? "RunBack" : "Run", 0.1f);
            }

            //Move Forwards
            if (duck.animationVelocity.z > 0.1f && !duck.facingBack) {
                duck.facingBack = true;
                // Passing the looped animation time keeps the run cycle at the same phase when
                // switching to the back variant.
                duck.animator.Play("RunBack", 0, duck.animationTime);
            }

            //Move Backwards
            if (duck.animationVelocity.z <= 0.1f && duck.facingBack) {
                duck.facingBack = false;
                duck.animator.Play("Run", 0, duck.animationTime);
            }

            //Run to Idle
            if (duck.animationVelocity.magnitude < 2) {
                
                // The front run clip is restored before idling so the delayed Stand crossfade
                // starts from the front view.
                if (duck.facingBack) {
                    duck.animator.Play("Run", 0, duck.animationTime);
                }

                duck.moving = false;
                duck.facingBack = false;
                // Stand is delayed until the current clip passes 0.8 of its normalized time, and
                // it is skipped if the duck started moving again in the meantime.
                Co.WaitUntil(() => duck.animationTimeUnmodded > 0.8f).If(() => !duck.moving).Then(() => {
                    duck.animator.CrossFadeInFixedTime("Stand", 0.05f);
                });
            }
        }

        private void CalculateVelocities(DuckMovementRunningBeginner duck) {
            Vector3 localVelocity = duck.transform.TransformDirection(duck.moveVector);
            // Keeps the direction but caps the length at 1, e.g. (3, 0, 4) with length 5 becomes
            // (0.6, 0, 0.8), while (0.3, 0, 0.4) stays as it is.
            Vector3 normalisedVelocity = localVelocity.normalized * localVelocity.magnitude.Min(1);
            duck.animationVelocity = new Vector3(normalisedVelocity.x, 0, normalisedVelocity.z) * runSpeed;
            // The curve is sampled at the looped clip time, so the speed pulses in step with the
            // run cycle.
            Vector3 modifiedVelocity = duck.animationVelocity * velocityCurve.Evaluate(duck.animationTime);

            if (!duck.disabledMovement) {
                // The existing y velocity is kept so that gravity and jumps are not overwritten.
                duck.rigidbody.velocity = new Vector3(modifiedVelocity.x, duck.rigidbody.velocity.y, modifiedVelocity.z);
                duck.rigidbody.velocity += duck.additionalVelocity;
            }
            // Cleared even while movement is disabled, so a push only ever affects one update and
            // a push made while disabled is lost.
            duck.additionalVelocity = default;
        }
    }

    [Serializable]
    public class Flying {
        public float flySpeed = 5;
        public bool pro;

        public void Update(DuckMovementRunningBeginner duck) {

            Vector3 localVelocity = duck.transform.TransformDirection(duck.moveVector);
            Vector3 normalisedVelocity = localVelocity.normalized * localVelocity.magnitude.Min(1);
            // Unlike Running, y stays in animationVelocity, but only x and z are applied to the
            // rigidbody below.
            duck.animationVelocity = normalisedVelocity * flySpeed;

            //Move Forwards
            if (duck.animationVelocity.z > 0.1f && !duck.facingBack) {
                duck.facingBack = true;
                duck.animator.Play(pro ? "FlyProBack" : "FlyBeginnerBack", 0, duck.animationTime);
            }

            //Move Backwards
            if (duck.animationVelocity.z <= 0.1f && duck.facingBack) {
                duck.facingBack = false;
                duck.animator.Play(pro ? "FlyPro" : "FlyBeginner", 0, duck.animationTime);
            }

            duck.rigidbody.velocity = new Vector3(duck.animationVelocity.x, duck.rigidbody.velocity.y, duck.animationVelocity.z);
        }
    }

    [Serializable]
    public class Jumping {
        public bool flapWings;

        public void Update(DuckMovementRunningBeginner duck) {
            // Without flapping, animationVelocity keeps its last value, and FixedUpdate goes on
            // turning with it.
            if (!flapWings) {
                return;
            }

            // Direction comes from the actual rigidbody motion rather than from input.
            duck.animationVelocity = duck.rigidbody.velocity;

            // Stays true only when neither branch below switched direction this frame.
            bool playedAnim = true;

            //Move Forwards
            if (duck.rigidbody.velocity.z > 0.1f && !duck.facingBack) {
                duck.facingBack = true;
                duck.animator.Play("FlyBeginnerBack");
                playedAnim = false;
            }

            //Move Backwards
            if (duck.rigidbody.velocity.z <= 0.1f && duck.facingBack) {
                duck.facingBack = false;
                duck.animator.Play("FlyBeginner");
                playedAnim = false;
            }

            if (playedAnim) {
                duck.animator.Play(duck.facingBack ? "FlyBeginnerBack" : "FlyBeginner");
            }
        }
    }

    [Serializable]
    public class Swimming {
        public float swimSpeed = 5;
        public bool pro;
        [HideInInspector]
        public bool firstSwim = true;

        public void Update(DuckMovementRunningBeginner duck) {

            if (!duck.disabledMovement) {
                Vector3 localVelocity = duck.transform.TransformDirection(duck.moveVector);
                Vector3 normalisedVelocity = localVelocity.normalized * localVelocity.magnitude.Min(1);
                // y is taken from the rigidbody, so vertical motion in water is left to physics.
                duck.animationVelocity = new Vector3(normalisedVelocity.x * swimSpeed, duck.rigidbody.velocity.y, normalisedVelocity.z * swimSpeed);
                duck.rigidbody.velocity = duck.animationVelocity;
            } else {
                // After zeroing the rigidbody, the next line reads y as 0, so animationVelocity
                // becomes the zero vector.
                duck.rigidbody.velocity = default;
                duck.animationVelocity = new Vector3(0, duck.rigidbody.velocity.y, 0);
            }

            // Only the first Swimming update crossfades into the swim clip; nothing in this class
            // sets the flag back to true.
            if (firstSwim) {
                firstSwim = false;
                duck.animator.CrossFadeInFixedTime(pro ? "SwimPro" : "SwimBeginner", 0.1f, 0, duck.animationTime);
            }

            //Move Forwards
            if (duck.animationVelocity.z > 0.1f && !duck.facingBack) {
                duck.facingBack = true;
                duck.animator.Play(pro ? "SwimProBack" : "SwimBeginnerBack", 0, duck.animationTime);
            }

            //Move Backwards
            if (duck.animationVelocity.z <= 0.1f && duck.facingBack) {
                duck.facingBack = false;
                duck.animator.Play(pro ? "SwimPro" : "SwimBeginner", 0, duck.animationTime);
            }
        }
    }

	public void Awake() {
        instance = this;
    }

    void Start() {
        animator = GetComponentInChildren<Animator>();
    }

    public void AddVelocity(Vector3 value) {
        additionalVelocity = value;
    }

    public void PlayerInput(Vector3 inMoveVector) {
        moveVector = inMoveVector;
    }

    void Update() {
        if (state == State.Running) {
            running.Update(this);
        }

        if (state == State.Flying) {
            flying.Update(this);
        }

        if (state == State.Swimming) {
            swimming.Update(this);
        }

        //Flip
        graphic.SetScaleX(facingLeft ? -Mathf.Abs(graphic.localScale.x) : Mathf.Abs(graphic.localScale.x));

        if (state == State.Jumping) {
            jumping.Update(this);
            // A much shorter smooth time keeps the graphic close to the body while jumping.
            graphicDampening = 0.01f;
        }

        // Exactly one of the front and back graphics is active at a time.
        frontGraphic.SetActive(!facingBack);
        backGraphic.SetActive(facingBack);

        // A max speed of 999 leaves the follow limited only by the smooth time.
        graphic.position = Vector3.SmoothDamp(graphic.position, rigidbody.position, ref graphicVelocity, graphicDampening, 999f);

        if (!disableGraphicProcessing) {
            graphic.GetChild(0).LookAt(CameraFinder.main.transform, Vector3.up);
        }

        // Moving toward -z gives 1 and moving toward +z gives -1; this factor blends the eye
        // offset from zero toward (-0.15, -0.15).
        float dot = -rigidbody.velocity.normalized.z;
        GetComponentInChildren<Avatar>().eyeOffset = dot.Lerp(Vector2.zero, new Vector2(-0.15f, -0.15f));
    }

    private void FixedUpdate() {
        float angle = Vector3.Angle(animationVelocity.WithY(1), CameraFinder.main.transform.right);
        // Beyond 100 degrees from camera right the duck faces left, and under 80 it faces right;
        // between 80 and 100 the current facing is kept.
        if(angle > 100) {
            Turn(true);
        }

        if(angle < 80) {
            Turn(false);
        }
    }

    #region Animation

    [HideInInspector]
    public bool facingLeft;
    [HideInInspector]
    public bool facingBack;

    Animator animator;
    public GameObject frontGraphic, backGraphic;
    public AnimationCurve directionChangeCurve;

    /// <summary>
    /// Fractional part of the normalized time, e.g. 2.3 gives 0.3; the unmodded version keeps the
    /// loop count.
    /// </summary>
    float animationTime => animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1;
    float animationTimeUnmodded => animator.GetCurrentAnimatorStateInfo(0).normalizedTime;

    /// <summary>
    /// Returns early when facing is unchanged, so the hip stretch plays only on a real flip.
    /// </summary>
    public void Turn(bool left) {
        if(facingLeft == left) {
            return;
        }

        facingLeft = left;

        Co.Animate(0.2f, f => {
            // Over 0.2 s the hip's y scale is driven between 1 and 1.1 by the curve; being
            // unclamped, curve values past 1 overshoot.
            hip.SetScaleY(f.LerpUnclamped(1, 1.1f));
        }, directionChangeCurve);
    }

    public void Collision(Collision collision) {
        // Only impacts with an impulse magnitude above 1 animate the head's local rotation toward
        // -10.
        if(collision.impulse.magnitude > 1) {
            Co.Animate(0.3f, f => {
                head.SetLocalRotation(f.LerpUnclamped(0, -10));
            }, directionChangeCurve);
        }
    }

    /// <summary>
    /// Checked by Running and Swimming; Flying and Jumping do not read it.
    /// </summary>
    [HideInInspector]
    public bool disabledMovement;

    /// <summary>
    /// Read only by Running, where it stops animator transitions after the velocities have been
    /// applied.
    /// </summary>
    [HideInInspector]
    public bool disableAnimation;

    bool userInput;
    public new Rigidbody rigidbody;
    public Transform graphic;
    public Transform hip;
    public Transform head;

    #endregion
}
