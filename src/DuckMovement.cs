/*
 * Drives a duck character through a small state machine, turning a steered target point into
 * rigidbody or NavMeshAgent velocity and matching animator clips. Callers set targetPosition
 * through MoveToPosition, MoveInDirection or AddDirection. Each Update, the nested handler
 * matching `state` derives targetVelocity and picks clips, and FixedUpdate applies that velocity.
 * The handlers read and write the outer component's private fields directly, so they share one set
 * of movement state. Update also eases the visible graphic toward the rigidbody, mirrors it by
 * facingLeft, swaps front and back graphics by facingBack, and shifts the avatar's eyes from the
 * velocity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;
using Overworld;
using UnityEngine.Events;
using UnityEngine.AI;

public class DuckMovement : MonoBehaviour
{
    
    /// <summary>
    /// Overwritten in every Awake, so it holds the most recently awakened duck.
    /// </summary>
    public static DuckMovement instance;

    public enum State
    {
        Running,
        Flying,
        Swimming,
        Climbing,
        Jumping,
        Balancing,
        /// <summary>
        /// No handler exists for Disabled: FixedUpdate returns early, while Update still runs the
        /// graphic-following code.
        /// </summary>
        Disabled
    }

    public State state;

    public bool moving;

    public bool disableGraphicProcessing;

    /// <summary>
    /// Written by the active handler in Update and applied to the body in FixedUpdate, so physics
    /// uses the last frame's result.
    /// </summary>
    Vector3 targetVelocity;
    Vector3 velocity;
    Vector3 graphicVelocity;

    /// <summary>
    /// World point the duck steers toward; drawn as a magenta sphere in OnDrawGizmos.
    /// </summary>
    Vector3 targetPosition;

    /// <summary>
    /// Sum of pushes from AddDirection; Running subtracts it from the target when computing
    /// animationVelocity, then clears it every Update, so a push moves the body without triggering
    /// the run animation.
    /// </summary>
    Vector3 appliedPhysics;

    Vector3 animationVelocity;

    public new Rigidbody rigidbody;
    public Transform graphic;

    public Transform hip;
    public Transform head;

    /// <summary>
    /// Sign of the graphic's X scale comes from this each Update; FixedUpdate and Turn write it.
    /// </summary>
    [HideInInspector] public bool facingLeft;
    [HideInInspector] public bool facingBack;

    Animator animator;

    public GameObject frontGraphic;
    public GameObject backGraphic;

    /// <summary>
    /// Easing curve shared by the hip squash in Turn and the head tilt in Collision.
    /// </summary>
    public AnimationCurve directionChangeCurve;

    /// <summary>
    /// Jump only fires when this has listeners assigned in the inspector, because
    /// GetPersistentEventCount ignores listeners added at runtime.
    /// </summary>
    public UnityEvent jumpAction;

    [HideInInspector]
    public bool disabledMovement;

    /// <summary>
    /// When set, targets are snapped onto the NavMesh and Running and Swimming drive
    /// navMeshAgent.velocity instead of the rigidbody.
    /// </summary>
    public bool usingNavMesh;
    public NavMeshAgent navMeshAgent;

    public Running running;
    public Flying flying;
    public Swimming swimming;
    public Jumping jumping;
    public Climbing climbing;
    public Balancing balancing;

    public void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Starting the target at the current position makes every handler compute zero velocity
        // until something steers the duck.
        targetPosition = transform.position;
        animator = GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Snaps to the nearest NavMesh point within 2 units and lifts it 0.6 up, e.g. (3,0,4) hitting
    /// (3,0.1,4) becomes (3,0.7,4). With no hit, the raw point is kept.
    /// </summary>
    public void MoveToPosition(Vector3 targetPosition) {
        this.targetPosition = targetPosition;
            
		if(usingNavMesh && NavMesh.SamplePosition(targetPosition, out var navMeshHit, 2f, NavMesh.AllAreas)) {
            this.targetPosition = navMeshHit.position + Vector3.up * 0.6f;
        }
    }

    public void StopMovement() {
        this.moving = false;
    }

    public void MoveInDirection(Vector3 direction) {

        // While running, new directions are accepted only in the first tenth of a run cycle
        // (timeSpentRunning ≤ 0.1), so the heading is fixed for the rest of a stride. Running also
        // reaches 1.5 times as far, e.g. position (0,0,0) plus (1,0,0) targets (1.5,0,0).
        if (state == DuckMovement.State.Running)
        {
            if (running.timeSpentRunning > 0.1f)
            {
                return;
            }
            
            targetPosition = rigidbody.position + direction * 1.5f;

            if (usingNavMesh && NavMesh.SamplePosition(targetPosition, out var navMeshHittt, 2f, NavMesh.AllAreas))
            {
                targetPosition = navMeshHittt.position + Vector3.up * 0.6f;
            }
            
            return;
        }

        targetPosition = rigidbody.position + direction;

        if (usingNavMesh && NavMesh.SamplePosition(targetPosition, out var navMeshHit, 2f, NavMesh.AllAreas))
        {
            targetPosition = navMeshHit.position + Vector3.up * 0.6f;
        }
    }

    /// <summary>
    /// Uses the agent only as a path finder. It waits until the path is computed, drops the first
    /// corner (the agent's own start point), and clears the agent's path so it does not steer
    /// itself. The remaining corners go to the callback, or an empty list if SetDestination failed.
    /// </summary>
    public void UpdateNavMeshAgentDestination(Vector3 destination, Action<List<Vector3>> onPathCreated) {
        var pathFound = navMeshAgent.SetDestination(destination);
        Co.WaitUntil(() => !navMeshAgent.pathPending).Then(() => {
            if(!pathFound) {
                onPathCreated(new List<Vector3>());
                return;
            }
            var path = navMeshAgent.path.corners.ToList();
            path.RemoveAt(0);
            navMeshAgent.ResetPath();
            onPathCreated(path);
        });
    }

    public void AddDirection(Vector3 direction) {
        targetPosition += direction;
        appliedPhysics += direction;
    }

    public void Jump() {
        if(jumpAction.GetPersistentEventCount() == 0) {
            return;
        }
        state = State.Jumping;
        jumpAction.Invoke();
    }

    public void OnDrawGizmos() {

        Gizmos.color = Color.magenta;
        Gizmos.DrawSphere(targetPosition, 0.1f);
    }

    /// <summary>
    /// Progress through the current loop of the clip, e.g. normalizedTime 2.3 gives 0.3; the
    /// unmodded form keeps the loop count.
    /// </summary>
    float animationTime => animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1f;
    float animationTimeUnmodded => animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
    /// <summary>
    /// SmoothDamp time for the graphic chasing the body; the Jumping branch lowers it to 0.01 so
    /// the graphic follows almost rigidly.
    /// </summary>
    public float graphicDampening = 0.1f;
    
    void Update()
    {
        // With movement disabled, the handlers and the facing visuals freeze, but the graphic
        // below still follows the rigidbody.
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

            if (state == State.Jumping)
            {
                jumping.Update(this);
                graphicDampening = 0.01f;
            }

            if (state == State.Climbing)
            {
                climbing.Update(this);
            }

            if (state == State.Balancing) {
                balancing.Update(this);
            }

            // Flips only the sign of the X scale, keeping its magnitude.
            graphic.SetScaleX(facingLeft ? -Mathf.Abs(graphic.localScale.x) : Mathf.Abs(graphic.localScale.x));

            frontGraphic.SetActive(!facingBack);
            backGraphic.SetActive(facingBack);
        }

        // The 999 cap on SmoothDamp speed effectively leaves the catch-up speed unbounded.
        graphic.position = Vector3.SmoothDamp(graphic.position, rigidbody.position, ref graphicVelocity, graphicDampening, 999f);
        if (!disableGraphicProcessing)
        {
            // Keeps the first child of the graphic turned toward the camera.
            graphic.GetChild(0).LookAt(CameraFinder.main.transform, Vector3.up);
        }
        // The normalized -z velocity component, from -1 to 1, picks the eye offset between the two
        // given points.
        var eyeMoveAmount = -rigidbody.velocity.normalized.z;
        GetComponentInChildren<Avatar>().eyeOffset =
            eyeMoveAmount.Lerp(new Vector2(0f, 0f), new Vector2(-0.15f, -0.15f));
    }

    void FixedUpdate()
    {
        if (disabledMovement || state == State.Disabled)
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

        if (state == State.Climbing)
        {
            climbing.FixedUpdate(this);
        }

        if (state == State.Balancing) {
            balancing.FixedUpdate(this);
        }

        // Between 0.1 and 0.9 of a run cycle the facing is left alone, so the duck does not flip
        // mid-stride.
        if (state == State.Running && running.timeSpentRunning > 0.1f && running.timeSpentRunning < 0.9f)
        {
            return;
        }

        // Only the horizontal offset to the target decides left or right facing.
        var target = targetPosition.WithY(0f) - rigidbody.position.WithY(0f);
        // Near the target while dialogue runs, the current facing is kept.
        if (target.magnitude < 1f && OverworldNpcManager.instance.dialogueInProgress) {
            return;
        }
        // Left when the target lies more than 100° from camera-right, e.g. straight toward
        // camera-left (180°) is left, but straight away from the camera (90°) is not.
        facingLeft = Vector3.Angle(target,  CameraFinder.main.transform.right) > 100f;
        
    }

    /// <summary>
    /// On a real change, gives the hip a 0.2 s squash by lerping its Y scale between 1 and 1.1
    /// along directionChangeCurve.
    /// </summary>
    public void Turn(bool left)
    {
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
        // Only impacts with impulse above 1 tilt the head, animating from 0 to -10 over 0.3 s.
        if (collision.impulse.magnitude > 1f)
        {
            Co.Animate(0.3f, (f) => {
                head.SetLocalRotation(f.LerpUnclamped(0f, -10f));
            }, directionChangeCurve);
        }
    }

    /// <summary>
    /// Ground movement whose speed follows velocityCurve over a run cycle, with starts, stops and
    /// front/back swaps tied to that cycle.
    /// </summary>
    [Serializable]
    public class Running {

        public float runSpeed = 5f;

        public AnimationCurve velocityCurve;

        /// <summary>
        /// Phase of the run cycle in 0..1: it rises while moving, wraps past 1, and resets to 0
        /// when the duck stops.
        /// </summary>
        internal float timeSpentRunning;

        public void Update(DuckMovement duck)
        {

            // Both velocities are computed first because every check below reads them.
            CalculateTargetVelocity(duck);
            CalculateAnimationVelocity(duck);
            // True when vertical speed dominates (falling or jumping); a run cannot start then.
            var notVerticle = Mathf.Abs(duck.rigidbody.velocity.y) > Mathf.Abs(duck.rigidbody.velocity.x) && Mathf.Abs(duck.rigidbody.velocity.y) > Mathf.Abs(duck.rigidbody.velocity.z);
            // Counts as facing back when the motion is within 85° of the camera's forward, i.e.
            // away from the viewer.
            var newFacingBack = Vector3.Angle(duck.animationVelocity, CameraFinder.main.transform.forward) < 85f;

            if (!duck.moving && duck.animationVelocity.magnitude > 2f && !notVerticle)
            {
                duck.moving = true;
                duck.facingBack = newFacingBack;
                duck.animator.CrossFadeInFixedTime(duck.facingBack ? "RunBack" : "Run", 0.1f);
            }

            

            var angle = Vector3.Angle(duck.animationVelocity.WithY(0f), CameraFinder.main.transform.forward.WithY(0f));
            
            // Front/back swaps mid-run happen only early in a cycle and not when the flattened
            // direction is 80–90° off camera forward, which avoids flicker when moving sideways.
            if (duck.moving && duck.facingBack != newFacingBack && !(angle >= 80f && angle <= 90f) && timeSpentRunning < 0.1f)
            {
                duck.facingBack = newFacingBack;
                duck.animator.CrossFadeInFixedTime(duck.facingBack ? "RunBack" : "Run", 0.1f);
            }

            // With runSpeed 5, horizontal target speed falls below 2 once the target is nearer
            // than 0.4 units; the stop waits until past 0.1 of a cycle.
            if (duck.targetVelocity.magnitude < 2f && duck.moving && this.timeSpentRunning > 0.1f)
            {
                duck.moving = false;
                duck.animator.CrossFadeInFixedTime(duck.facingBack ? "IdleBreatheBack" : "IdleBreathe", 0.01f);
                this.timeSpentRunning = 0f;
            }

            duck.appliedPhysics = new Vector3(0f, 0f, 0f);
        }

        /// <summary>
        /// Direction times min(distance, 1): full runSpeed beyond one unit, scaling down linearly
        /// inside it, e.g. 0.5 units along x gives x = 2.5. Adding the body's current y velocity
        /// keeps gravity acting.
        /// </summary>
        void CalculateTargetVelocity(DuckMovement duck)
        {
            if (!duck.moving)
            {
                duck.targetVelocity = Vector3.zero;
                return;
            }
            
            var relativeTargetVelocity = (duck.targetPosition - duck.rigidbody.position).normalized *
                                         (duck.targetPosition - duck.rigidbody.position).magnitude.Min(1f);

            duck.targetVelocity = new Vector3(relativeTargetVelocity.x * runSpeed, relativeTargetVelocity.y * runSpeed + duck.rigidbody.velocity.y,
                relativeTargetVelocity.z * runSpeed);
        }

        /// <summary>
        /// Same formula minus appliedPhysics. It runs even when not moving, which is what lets
        /// Update detect a start.
        /// </summary>
        void CalculateAnimationVelocity(DuckMovement duck)
        {
            var relativeAnimationVelocity = (duck.targetPosition - duck.appliedPhysics - duck.rigidbody.position).normalized *
                                         (duck.targetPosition - duck.appliedPhysics - duck.rigidbody.position).magnitude.Min(1f);
            duck.animationVelocity = new Vector3(relativeAnimationVelocity.x * runSpeed, 
                relativeAnimationVelocity.y * runSpeed + duck.rigidbody.velocity.y, 
                relativeAnimationVelocity.z * runSpeed);
        }

        public void FixedUpdate(DuckMovement duck)
        {
            // The agent path samples the curve by run-cycle phase; the rigidbody path samples it
            // by animator phase.
            if (duck.usingNavMesh) {
                duck.navMeshAgent.velocity = duck.targetVelocity * velocityCurve.Evaluate(timeSpentRunning);
            } else {
                duck.rigidbody.velocity = duck.targetVelocity * velocityCurve.Evaluate(duck.animationTime);
            }

            if (duck.moving)
            {
                var fullInterpolationTime = 0.3f;
                // With fixedDeltaTime 0.02 this adds about 0.067 per step, so one cycle takes 0.3
                // s. Past 1 it wraps, e.g. 1.05 becomes 0.05.
                timeSpentRunning += Time.fixedDeltaTime / fullInterpolationTime;
                if (timeSpentRunning > 1f)
                {
                    timeSpentRunning = timeSpentRunning - 1f;
                }
            }
        }

    }

    /// <summary>
    /// Full 3D flight toward the target; the front/back clip swaps use ±0.1 on z, and the dead band
    /// between keeps the current side.
    /// </summary>
    [Serializable]
    public class Flying
    {
        public float flySpeed = 5f;
        
        public bool pro;

        /// <summary>
        /// Passes the current targetVelocity and the pro flag to the DuckAnimation on a child.
        /// </summary>
        public void Initialise(DuckMovement duck)
        {
            duck.GetComponentInChildren<DuckAnimation>().Fly(duck.targetVelocity, pro);
        }

        public void Update(DuckMovement duck)
        {
            var relativeTargetVelocity = (duck.targetPosition - duck.rigidbody.position).normalized *
                                         (duck.targetPosition - duck.rigidbody.position).magnitude.Min(1f);
            duck.targetVelocity = relativeTargetVelocity * flySpeed;
            if (duck.targetVelocity.z > 0.1f && !duck.facingBack)
            {
                duck.facingBack = true;
                // Playing at animationTime carries the flap phase over to the other side's clip.
                duck.animator.Play(pro ? "FlyProBack" : "FlyBeginnerBack", 0, duck.animationTime);
            }

            if (duck.targetVelocity.z < -0.1f && duck.facingBack)
            {
                duck.facingBack = false;
                duck.animator.Play(pro ? "FlyPro" : "FlyBeginner", 0, duck.animationTime);
            }
        }

        public void FixedUpdate(DuckMovement duck)
        {
            duck.rigidbody.velocity = duck.targetVelocity;
        }

    }

    /// <summary>
    /// Only animates when flapWings is set, and reads the body's actual z velocity with a single
    /// 0.1 threshold. When no swap occurs it plays the current side's clip again each frame.
    /// </summary>
    [Serializable]
    public class Jumping {

        public bool flapWings;

        public void Update(DuckMovement duck)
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

    /// <summary>
    /// Horizontal swimming that keeps the body's own vertical velocity.
    /// </summary>
    [Serializable]
    public class Swimming
    {
        public float swimSpeed = 5f;
        
        public bool pro;

        /// <summary>
        /// Starts true from the constructor and is cleared on the first Update, so the cross-fade
        /// into the swim clip happens once.
        /// </summary>
        [HideInInspector] public bool firstSwim;

        public Swimming()
        {
            firstSwim = true;
        }


        public void Update(DuckMovement duck)
        {
            var relativeTargetVelocity = (duck.targetPosition - duck.rigidbody.position).normalized *
                                         (duck.targetPosition - duck.rigidbody.position).magnitude.Min(1f);
            duck.targetVelocity = new Vector3(relativeTargetVelocity.x * swimSpeed, duck.rigidbody.velocity.y, relativeTargetVelocity.z * swimSpeed);
            // Below speed 2 (close to the target) the animator runs at 0.2 speed for a slow
            // paddle.
            duck.animator.speed = duck.targetVelocity.magnitude >= 2f ? 1f : 0.2f;
            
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

        public void FixedUpdate(DuckMovement duck)
        {
            if (duck.usingNavMesh)
            {
                duck.navMeshAgent.velocity = duck.targetVelocity;
                return;
            }
            duck.rigidbody.velocity = duck.targetVelocity;
        }

    }

    /// <summary>
    /// Moves the duck in a straight line along wallStartToEnd, then hands control back to running.
    /// The wall fields are set from outside and hidden in the inspector.
    /// </summary>
    [Serializable]
    public class Climbing
    {
        public float climbSpeed = 5f;

        [HideInInspector]
        public Vector3 wallStartToEnd;
        [HideInInspector]
        public float progress;
        [HideInInspector]
        public Vector3 wallForward;
        [HideInInspector]
        public bool wallFacingLeft;

        public void Update(DuckMovement duck)
        {
            if (duck.state != State.Climbing)
            {
                return;
            }

            // The agent is switched off and the body made non-kinematic so the velocity set in
            // FixedUpdate moves it.
            if (duck.usingNavMesh) {
                duck.navMeshAgent.enabled = false;
            }
            duck.rigidbody.isKinematic = false;

            duck.targetVelocity = wallStartToEnd.normalized * climbSpeed;
            // Turns to face opposite to wallFacingLeft.
            duck.Turn(!wallFacingLeft);
            duck.animator.Play("ClimbBack");
        }

        public void FixedUpdate(DuckMovement duck)
        {
            duck.rigidbody.velocity = duck.targetVelocity;
            // Each step adds speed×dt/length, e.g. climbSpeed 5, dt 0.02 and a 2-unit wall give
            // 0.05, so 20 steps (0.4 s).
            progress += climbSpeed * Time.fixedDeltaTime / wallStartToEnd.magnitude;

            // On arrival it resets progress, stops the body, and restores kinematic agent control
            // if using the NavMesh. It then returns to Running and re-enables DuckControl's
            // controls.
            if (progress >= 1f)
            {
                progress = 0f;
                duck.rigidbody.velocity = Vector3.zero;
                if (duck.usingNavMesh) {
                    duck.rigidbody.isKinematic = true;
                    duck.navMeshAgent.enabled = true;
                }
                duck.state = State.Running;
                duck.animator.Play(duck.facingBack ? "RunBack" : "Run");
                DuckControl.instance.disabledControls = false;
                // When the climb went upward, the hop-off direction is reversed. The turn follows
                // the sign of the hop's x, and during a 0.3 s animation the target is set one
                // wallForward step from the current position.
                var invertJumpOut = wallStartToEnd.y > 0f;
                duck.Turn((wallForward.x * (invertJumpOut ? -1 : 1) < 0f));

                Co.Animate(0.3f, (f) => {
                    duck.MoveToPosition(duck.rigidbody.position + wallForward * (invertJumpOut ? -1 : 1));
                }, Co.Ease.Linear);

            }
        }

    }

    /// <summary>
    /// Full 3D walking toward the target. The facing swaps use ±0.1 on z but replay the same
    /// Balance clip, so the visible change comes from the front/back graphic swap in Update.
    /// </summary>
    [Serializable]
    public class Balancing {

        public float walkSpeed = 5f;

        public void Update(DuckMovement duck) {
            var relativeTargetVelocity = (duck.targetPosition - duck.rigidbody.position).normalized * (duck.targetPosition - duck.rigidbody.position).magnitude.Min(1f);
            duck.targetVelocity = relativeTargetVelocity * walkSpeed;

            if (duck.targetVelocity.z > 0.1f && !duck.facingBack)
            {
                duck.facingBack = true;
                duck.animator.Play("Balance", 0, duck.animationTime);
            }

            if (duck.targetVelocity.z <= -0.1f && duck.facingBack)
            {
                duck.facingBack = false;
                duck.animator.Play("Balance", 0, duck.animationTime);
            }
        }

        public void FixedUpdate(DuckMovement duck)
        {
            duck.rigidbody.velocity = duck.targetVelocity;
        }
    }

}
