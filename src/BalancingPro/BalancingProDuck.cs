/*
 * Drives the player's snowboarding duck. Update reads jump and lane input and runs rail grinding.
 * FixedUpdate builds the rigidbody velocity from forward travel, lane settling, jump lift and
 * extra gravity. LateUpdate lines the board up with the terrain or rail under it and pushes it out
 * of terrain. The three share laneIndex and laneMovementDirection (set in Update, resolved in
 * FixedUpdate), forwardDirection and snowboardTargetRight (set in LateUpdate and read by the other
 * two), and activeRail, which rails set through MoveOntoRail and MoveOffRail clears. Triggers,
 * ramps and rails reach this object through the static instance assigned in Awake.
 */
using UnityEngine;
using UnityEngine.Events;
using Mivoza;
using System;
using System.Linq;

namespace BalancingPro
{
    public class BalancingProDuck : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so if several ducks exist, other scripts reach the last one to wake.
        /// </summary>
        public static BalancingProDuck instance; // static instance reference
        /// <summary>
        /// Both branches give 0.5, so the board always sits half a unit below the duck.
        /// </summary>
        Vector3 snowboardPlayerOffset => Vector3.down * (activeRail ? 0.5f : 0.5f);
        /// <summary>
        /// Used as the ray length for the board's front and back terrain checks and for the gizmo
        /// line.
        /// </summary>
        public float halfSnowboardLength = 1f;

        public BalancingProCamera balancingProCamera;
        public Rigidbody duckRb;
        public Avatar duckAvatar;

        public GameObject snowboard;
        public float duckSpeed { get; private set; } // Speed at which duck moves x direction.
        public TrailRenderer snowboardTrail;

        public bool jumpingUp { get; private set; }
        public AnimationCurve jumpSpeed;
        [HideInInspector] public bool bigJump;
        [HideInInspector] public bool smallJump;

        /// <summary>
        /// True when the board is at or below y 0.25, or a ray cast 0.64 along the duck's own down
        /// axis hits the Terrain layer.
        /// </summary>
        bool grounded => snowboard.transform.position.y <= 0.25f || Physics.Raycast(duckRb.transform.position, -duckRb.transform.up, 0.64f, LayerMask.GetMask("Terrain"));

        DuckAnimation duckAnimation;

        public AudioClip boostSound;
        public AudioClip grindSound;
        public AudioClip duckLetterSound;

        bool controllable;

        /// <summary>
        /// Lanes 0, 1 and 2 are centred at z = 2 * laneIndex + 1, which gives z 1, 3 and 5.
        /// </summary>
        int laneIndex;
        int laneMovementDirection; // 0 = No Movement, -1 = Moving one lane down, 1 = Moving one lane up.

        /// <summary>
        /// Set each LateUpdate from the terrain under the duck and flipped to point toward +x;
        /// FixedUpdate moves the duck along it.
        /// </summary>
        Vector3 forwardDirection;
        Co.Routine snowboardRotationRoutine;

        bool speedBoosting;
        Co.Routine speedBoostCoroutine;
        /// <summary>
        /// The board's right axis is smoothed toward this each frame, with snowboardAngularVelocity
        /// holding the SmoothDamp velocity.
        /// </summary>
        Vector3 snowboardTargetRight;
        Vector3 snowboardAngularVelocity;

        BalancingProRail activeRail;

        /// <summary>
        /// Starts at 0 for each jump, is used as the jumpSpeed curve input, and the jump routine
        /// ends the rise once it reaches 1.
        /// </summary>
        float jumpTime;

        bool performingTrick;
        DuckAnimation.SnowboardTrick currentTrick;

        /// <summary>
        /// Cleared by each lane switch and set again only when the stick returns inside ±0.5, so
        /// one push moves one lane.
        /// </summary>
        bool canMove;

        AudioSource railGrindSource;

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            // Starts in the middle lane, at z 3.
            laneIndex = 1;
            laneMovementDirection = 0;
            duckSpeed = BalancingProTrainingGame.childInstance.defaultDuckSpeed;

            forwardDirection = Vector3.right;

            activeRail = null;

            duckAnimation = duckAvatar.GetComponent<DuckAnimation>();
            duckAnimation.Snowboarding(DuckAnimation.Direction.SouthEast);
            snowboardTrail.emitting = false;

            performingTrick = false;
            // When a trick finishes, score and trick text are applied only while the game is still
            // playing.
            duckAnimation.onSnowboardTrickComplete = () =>
            {
                performingTrick = false;

                if(TrainingGame.instance.playing)
                {
                    BalancingProUI.instance.ShowTrickText(currentTrick);
                    BalancingProTrainingGame.childInstance.AddScaledXp(BalancingProTrainingGame.childInstance.xpPerTrick);
                }
            };

            controllable = false;
            // Input is ignored until the game is playing and the duck has run in to x -7.
            Co
                .WaitUntil(() => BalancingProTrainingGame.childInstance.playing)
                .WaitUntil(() => duckRb.position.x >= -7f)
                .Then(() => controllable = true);
        }

        void Update()
        {
            if (!BalancingProTrainingGame.childInstance.playing)
            {
                // After game over the rigidbody keeps its velocity; before play starts it is held
                // still.
                if(!BalancingProTrainingGame.childInstance.gameOver)
                    duckRb.velocity = Vector3.zero;

                return;
            }

            if(activeRail)
            {
                // One looping grind sound is started per rail contact and destroyed as soon as the
                // duck is off the rail.
                if (!railGrindSource)
                    railGrindSource = SFX.PlayClipOnObject(grindSound, gameObject, 20, 1);

                UpdateOnRail();
            }
            else
            {
                if(railGrindSource)
                    Destroy(railGrindSource);

                // While a trick plays, lane changes and trail updates are skipped, and touching
                // the ground before the trick ends counts as an obstacle hit.
                if (performingTrick)
                {
                    if (grounded)
                        BalancingProTrainingGame.childInstance.ObstacleHit(transform.position);

                    return;
                }
                else
                {
                    if (!jumpingUp && grounded)
                    {
                        // The trail shows only when travel is level or downhill, with
                        // forwardDirection.y below 0.05.
                        snowboardTrail.emitting = forwardDirection.y < 0.05f;

                        if (controllable && GameInputManager.GetKeyDown(GameInputManager.Control.JumpNoForward))
                            Jump(true);
                    }

                    // Lane changing

                    if (controllable && laneIndex < 2 && GameInputManager.HorizontalMain() < -0.5f && CanSwitchLane(true) && canMove)
                    {
                        // Stick left (below -0.5) moves to the higher-z lane, but only from lanes
                        // 0–1, with the latch set and no hit from CanSwitchLane.
                        laneIndex++;
                        laneMovementDirection = 1;

                        // Angles the board 30° toward +z while the switch lasts.
                        snowboardTargetRight = new Vector3(Mathf.Cos(Mathf.PI / 6f), 0f, Mathf.Sin(Mathf.PI / 6f));
                        canMove = false;
                    }

                    if (controllable && laneIndex > 0 && GameInputManager.HorizontalMain() > 0.5f && CanSwitchLane(false) && canMove)
                    {
                        laneIndex--;
                        laneMovementDirection = -1;

                        // Cos(PI / -6) equals Cos(PI / 6), so this is the same 30° angle mirrored
                        // toward -z.
                        snowboardTargetRight = new Vector3(Mathf.Cos(Mathf.PI / -6f), 0f, -Mathf.Sin(Mathf.PI / 6f));
                        canMove = false;
                    }

                    if (GameInputManager.HorizontalMain().Abs() < 0.5f)
                        canMove = true;

                    // The trail is turned off above y 1, even during this frame's grounded check.
                    if (duckRb.position.y > 1f)
                        snowboardTrail.emitting = false;
                }
            }
        }

        private void FixedUpdate()
        {
            // While grinding, UpdateOnRail sets the velocity instead.
            if (!BalancingProTrainingGame.childInstance.playing || activeRail)
                return;

            // Taken before the reset below so the fall speed can carry over into the gravity step.
            Vector3 duckVelocity = duckRb.velocity;

            // Nearest lane centre for the current z band: z below 2 gives 1, below 4 gives 3,
            // otherwise 5, so z 3.6 gives 3.
            int targetLane = duckRb.position.z < 2f ? 1 : duckRb.position.z < 4f ? 3 : 5;
            // Velocity is rebuilt every step; the lane and jump parts below add to this base.
            duckRb.velocity = forwardDirection * duckSpeed;

            distance += Time.fixedDeltaTime * duckSpeed;
            // The best score is raised to the rounded distance on every physics step.
            SaveData.profile.balancingProBestScore = SaveData.profile.balancingProBestScore.Max(Mathf.RoundToInt(distance));

            // Lane switching

            if (laneMovementDirection == 0)
            {
                // When no switch is in progress, the lane is taken from the z band, so band 3
                // gives (3 - 1) / 2 = 1, and the duck is pushed at 10 toward that centre until it
                // is within 0.1.
                snowboardTargetRight = forwardDirection;
                laneIndex = (targetLane - 1) / 2;

                if (Mathf.Abs(duckRb.position.z - targetLane) > 0.1f)
                {
                    bool moveUp = duckRb.position.z < targetLane;
                    duckRb.velocity += Vector3.forward * (moveUp ? 10 : -10);
                }
            }

            if (laneMovementDirection == 1)
            {
                // A switch up ends when z reaches the new lane centre, for example z ≥ 5 for lane
                // 2.
                if (duckRb.position.z >= ((2 * laneIndex) + 1))
                {
                    laneMovementDirection = 0;
                    snowboardTargetRight = forwardDirection;
                }
                else
                {
                    // The ratio is the distance to the centre of the band the duck is in now, so z
                    // 2.2 (band 3) gives 0.8 and a z speed of 10·√0.8 + 2 ≈ 10.9; at a band centre
                    // the speed falls to 2.
                    float ratio = Mathf.Abs(duckRb.position.z - targetLane);
                    duckRb.velocity = duckRb.velocity.WithZ(10 * Mathf.Sqrt(ratio) + 2);
                }
            }

            if (laneMovementDirection == -1)
            {
                if (duckRb.position.z <= ((2 * laneIndex) + 1))
                {
                    laneMovementDirection = 0;
                    snowboardTargetRight = forwardDirection;
                }
                else
                {
                    float ratio = Mathf.Abs(duckRb.position.z - targetLane);
                    // Mirror of the upward case, so z 3.8 (band 3) gives 0.8 and a z speed of
                    // about -10.9.
                    duckRb.velocity = duckRb.velocity.WithZ(-10 * Mathf.Sqrt(ratio) - 2);
                }
            }

            // Jumping

            if (jumpingUp)
            {
                // Adds lift equal to the curve value (clamped at 0) × 5 × (2 big, 0.4 small, 1
                // regular); a curve value of 1 on a big jump adds 10.
                duckRb.velocity += Vector3.up * (jumpSpeed.Evaluate(jumpTime).Max(0) * 5 * (bigJump ? 2 : smallJump ? 0.4f : 1));
                // Small jumps advance twice as fast, so they reach jumpTime 1 in half the time.
                jumpTime += Time.deltaTime * (smallJump ? 2 : 1);
            }
            else
            {
                // Once airborne and no longer rising, the jump flags are cleared and the board
                // target is flattened.
                if (!grounded)
                {
                    bigJump = false;
                    smallJump = false;

                    snowboardTargetRight.y = 0;
                    snowboardTargetRight.Normalize();

                    // Below a fall speed of 20 the velocity gets min(-5, vy - 1), so vy -8 adds -9
                    // and vy -3 adds -5; at 20 or more, 20 is taken off each step.
                    if (duckVelocity.y > -20)
                        duckRb.velocity += Vector3.up * Mathf.Min(-5, duckVelocity.y - 1);
                    else
                        duckRb.velocity -= Vector3.up * 20;
                }
            }
        }   

        private void LateUpdate()
        {
            // Rotates the duck and snowboard

            duckAvatar.transform.position = duckRb.transform.position;

            if (!BalancingProTrainingGame.childInstance.playing)
                return;

            if (activeRail)
            {
                // On a rail the board turns toward the grind direction, and travel follows the
                // board.
                snowboardTargetRight = activeRail.GetGrindDirection();
                forwardDirection = snowboard.transform.right;
            }
            else
            {
                if(Physics.Raycast(duckRb.transform.position, -duckRb.transform.up, out RaycastHit hit, 0.64f, LayerMask.GetMask("Terrain")))
                {
                    // Travel follows the terrain's right axis, turned around if it points toward
                    // -x.
                    forwardDirection = hit.transform.right;

                    if (forwardDirection.x < 0)
                        forwardDirection *= -1;

                    // The target keeps its current z, so a lane-switch angle survives the terrain
                    // alignment.
                    snowboardTargetRight = forwardDirection.WithZ(snowboardTargetRight.z);
                    snowboardTargetRight.Normalize();

                }
                else
                {
                    forwardDirection = Vector3.right;
                }
            }
            // Spin is cleared, the duck faces along the board and is kept at least 0.7 high.
            duckRb.angularVelocity = Vector3.zero;
            duckRb.transform.right = snowboard.transform.right;
            duckRb.position = duckRb.position.WithY(Mathf.Max(duckRb.position.y, 0.7f));

            snowboard.transform.position = duckAvatar.transform.position + snowboardPlayerOffset;

            if (!activeRail)
            {
                Vector3 raycastDirection = snowboard.transform.right;
                Vector3 snowboardPos = snowboard.transform.position;

                // The first ray uses the board's current right axis; each hit turns the target 5°
                // about z until a halfSnowboardLength ray along it clears the terrain.
                while (SnowboardClippingAtFront(raycastDirection))
                {
                    snowboardTargetRight = Quaternion.Euler(Vector3.forward * 5) * snowboardTargetRight;
                    raycastDirection = snowboardTargetRight;
                }

                // The board is raised in 0.05 steps until the ray behind it clears, and the duck
                // is then placed relative to the board.
                while (SnowboardClippingAtBack(snowboardPos))
                    snowboardPos += Vector3.up * 0.05f;

                snowboard.transform.position = snowboardPos;

                duckRb.position = snowboardPos - snowboardPlayerOffset;
                duckAvatar.transform.position = duckRb.position;
            }

            // Near the ground the board's right axis loses its vertical tilt before smoothing.
            if (snowboard.transform.position.y <= 0.2f) 
                snowboard.transform.right = snowboard.transform.right.WithY(0).normalized;

            // Eases the board toward the target over about 0.1 s.
            snowboard.transform.right = Vector3.SmoothDamp(snowboard.transform.right, snowboardTargetRight, ref snowboardAngularVelocity, 0.1f);
        }

        /// <summary>
        /// Distance travelled along the current direction, summed in FixedUpdate and used for the
        /// best score.
        /// </summary>
        float distance;

        /// <summary>
        /// Draws the board's length and the rays that CanSwitchLane casts, plus the 0.64 grounded
        /// ray.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(snowboard.transform.position - snowboard.transform.right * halfSnowboardLength, snowboard.transform.position + snowboard.transform.right * halfSnowboardLength);
            Gizmos.DrawLine(duckRb.position, duckRb.position + Vector3.forward * 2.5f);
            Gizmos.DrawLine(duckRb.position, duckRb.position - Vector3.forward * 2.5f);
            Gizmos.DrawLine(duckRb.position, duckRb.position + Quaternion.Euler(Vector3.up * 30) * Vector3.forward * (5 / Mathf.Sqrt(3)));
            Gizmos.DrawLine(duckRb.position, duckRb.position - (Quaternion.Euler(Vector3.up * -30) * Vector3.forward * (5 / Mathf.Sqrt(3))));

            Gizmos.DrawLine(duckRb.transform.position, duckRb.transform.position - Vector3.up * 0.64f);
        }

        /// <summary>
        /// Runs each Update while on a rail.
        /// </summary>
        void UpdateOnRail()
        {
            if (!activeRail)
                return;

            // A zero direction means the duck is past the rail's last point, so it hops off with a
            // small jump.
            if(activeRail.GetGrindDirection() == Vector3.zero)
            {
                SmallJump();
                MoveOffRail();
                return;
            }

            duckRb.velocity = activeRail.GetGrindDirection() * duckSpeed;

            // A jump press starts an input jump and leaves the rail.
            if (controllable && GameInputManager.GetKeyDown(GameInputManager.Control.JumpNoForward))
            {
                Jump(true);
                MoveOffRail();
            }
        }

        //===================================================================================================

        public void BigJump(bool fromInput = false)
        {
            // Each jump variant sets the size flags that FixedUpdate reads, then calls Jump.
            smallJump = false;
            bigJump = true;
            Jump(false);
        }

        public void SmallJump(bool fromInput = false)
        {
            bigJump = false;
            smallJump = true;
            Jump(false);
        }

        public void RegularJump()
        {
            bigJump = false;
            smallJump = false;
            Jump(false);
        }

        public void Jump(bool fromInput = false)
        {
            // Ignored when the game is not playing, while still rising, or when airborne and not
            // on a rail.
            if(!TrainingGame.instance.playing || ((!grounded && !activeRail) || jumpingUp ))
                return;
            jumpingUp = true;
            snowboardTrail.emitting = false;
            jumpTime = 0;

            duckAnimation.SnowboardJump(DuckAnimation.Direction.SouthEast);

            // After 0.2 s, an input jump whose button is already released becomes a small jump;
            // until jumpTime reaches 1, a press on levels above 0 starts a random trick, and then
            // the rise ends.
            Co
                .Wait(0.2f)
                .Then(() =>
                {
                    if (fromInput && !GameInputManager.GetKey(GameInputManager.Control.JumpNoForward))
                        smallJump = true;
                })
                .DoUntil(() => jumpTime >= 1f, () =>
                {
                    if (TrainingGame.instance.gameLevel > 0 && GameInputManager.GetKeyDown(GameInputManager.Control.JumpNoForward))
                        PerformRandomTrick();
                })
                .Then(() => jumpingUp = false);
        }

        //===================================================================================================

        public void SpeedBoost(float speedMultiplier, float time)
        {
            SFX.PlayClip(boostSound);

            // Speed becomes the default times the multiplier, so a default of 10 and a multiplier
            // of 1.5 give 15 for the given time.
            duckSpeed = BalancingProTrainingGame.childInstance.defaultDuckSpeed * speedMultiplier;

            balancingProCamera.ZoomIn(time);
            // A new boost stops the earlier timer, so only the latest boost restores the default
            // speed.
            speedBoostCoroutine?.Stop();
            speedBoostCoroutine = Co.Wait(time).Then(() => duckSpeed = BalancingProTrainingGame.childInstance.defaultDuckSpeed);
        }

        //===================================================================================================

        public void MoveOntoRail(BalancingProRail rail)
        {
            // While already on a rail, a touch from another rail keeps the current one.
            if(!activeRail)
                activeRail = rail;

            snowboardTrail.emitting = false;
            laneMovementDirection = 0;
        }

        public void MoveOffRail()
        {
            activeRail = null;
            // The lane comes from z, so z 3.4 gives floor(1.7) = 1.
            laneIndex = Mathf.FloorToInt(duckRb.position.z / 2);
            laneMovementDirection = 0;
        }

        public bool OnRail()
        {
            return activeRail;
        }

        //===================================================================================================

        public void Die()
        {
            // Stops the boost timer so it cannot restore speed after death, and hides the board's
            // decal projector.
            speedBoostCoroutine?.Stop();
            speedBoostCoroutine = null;
            snowboard.GetComponentInChildren<UnityEngine.Rendering.Universal.DecalProjector>().enabled = false;
        }

        void PerformRandomTrick()
        {
            if (performingTrick)
                return;

            // Casts a random index in [0, value count) to a trick.
            DuckAnimation.SnowboardTrick trick = (DuckAnimation.SnowboardTrick)UnityEngine.Random.Range(0, Enum.GetValues(typeof(DuckAnimation.SnowboardTrick)).Length);
            currentTrick = trick;

            performingTrick = true;
            duckAnimation.PerformSnowboardTrick(trick);
        }

        /// <summary>
        /// Both probes are halfSnowboardLength rays that test only the Terrain layer.
        /// </summary>
        bool SnowboardClippingAtFront(Vector3? raycastDirection = null) =>
            Physics.Raycast(snowboard.transform.position, raycastDirection ?? snowboard.transform.right, halfSnowboardLength, 1 << LayerMask.NameToLayer("Terrain"));

        bool SnowboardClippingAtBack(Vector3? snowboardPos = null) =>
            Physics.Raycast(snowboardPos ?? snowboard.transform.position, -snowboard.transform.right, halfSnowboardLength, 1 << LayerMask.NameToLayer("Terrain"));

        /// <summary>
        /// Two rays that skip the Duck layer: one 2.5 straight toward the new lane, and one turned
        /// 30° toward +x of length 5/√3 ≈ 2.89; since 2.89 · cos 30° = 2.5, the angled ray reaches
        /// the same side distance about 1.44 ahead.
        /// </summary>
        bool CanSwitchLane(bool laneUp)
        {
            int direction = laneUp ? 1 : -1;
            Vector3 baseRaycastDirection = Vector3.forward * direction;

            return !Physics.Raycast(duckRb.position, baseRaycastDirection, 2.5f, ~(1 << LayerMask.NameToLayer("Duck"))) &&
                   !Physics.Raycast(duckRb.position, Quaternion.Euler(Vector3.up * 30 * direction) * baseRaycastDirection, 5 / Mathf.Sqrt(3), ~(1 << LayerMask.NameToLayer("Duck")));
        }
    }
}
