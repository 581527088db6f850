/*
 * Drives the player's duck in a jump training game. Update reads stick and jump input relative to
 * the camera and latches presses in fields that FixedUpdate then consumes, applying run velocity,
 * the ground raycast, jump height and animations. A normal jump sets the height straight from
 * jumpCurve, while a mole bounce uses a launch velocity and a glide instead. OnObstacleHit ends
 * the run, after which FixedUpdate leaves the knockback animation in charge of the velocity.
 */
using System;
using UnityEngine;
using Mivoza;

public class JumpingBeginnerDuck : MonoBehaviour {
    public Rigidbody rigidbody;
    public DuckAnimation duckAnimation;
    public AnimationCurve jumpCurve;
    [Header("Base")]
    public float runSpeed;
    public float jumpHeight;
    public bool canRun = true;
    private Vector3 runDirection;
    private float jumpStartY;
    private float timeJumped;
    private bool jump;
    internal bool jumping;
    private bool holdingJumpButton;
    private bool landing;
    /// <summary>
    /// Upward speed of a mole bounce, raised by 0.65 per combo step: 12, 12.65, then at most 13.3.
    /// </summary>
    private readonly float jumpForceBase = 12;
    [Header("Electricity")]
    public GameObject electrifiedDuck;
    public AudioClip electrocuted;
    private bool frozen;
    public bool invincible;
    private float invincibleTimer;
    internal bool deadByForce;
    private GameObject avatarObject;
    public ParticleSystem splash;
    public ParticleSystem bonk;
    private float lastDirection;
    private Vector3 smoothSpeed;
    private float timeSinceJump => Time.timeSinceLevelLoad - timeJumped;
    private float oldY;
    internal bool wasOnGround;
    private bool flapping;
    internal bool dead;
    private bool moleHit;
    private int moleCombo = 0;
    private float oldYVelocity;

    private void Start() {
        avatarObject = GetComponentInChildren<Avatar>().gameObject;

        duckAnimation.onFinishedLand += () => { landing = false; };
        if (electrifiedDuck) { electrifiedDuck.SetActive(false); }


        rigidbody.OnTriggerEnter(OnObstacleHit);

        // landed only fires on a hard landing, which ends a mole bounce chain.
        landed += () => {
            moleHit = false;
            moleCombo = 0;
        };
    }

    private void Update() {
        // The visible avatar trails the rigidbody over about 0.05 s rather than snapping to it.
        avatarObject.transform.position = Vector3.SmoothDamp(avatarObject.transform.position, rigidbody.transform.position, ref smoothSpeed, 0.05f);

        Vector3 direction = new Vector3(GameInputManager.HorizontalMain(), 0, GameInputManager.VerticalMain());
        if (!canRun) { direction = new Vector3(); }
        direction = CameraFinder.main.transform.TransformDirection(direction);
        direction.y = 0;
        // Flattening and normalising keep the speed the same for diagonal input and any camera
        // tilt.
        runDirection = direction.normalized;

        if (runDirection.x != 0) {
            lastDirection = runDirection.x;
        }

        if (GameInputManager.GetKeyDown(GameInputManager.Control.Jump)) {
            // Latched until the next FixedUpdate, since a press is only reported for one frame.
            jump = true;
        }
        holdingJumpButton = GameInputManager.GetKey(GameInputManager.Control.Jump);

        // Invincibility lasts about 0.2 s of accumulated time. The timer is reset whenever the
        // duck is not invincible, so each later invincible flag gets the full period.
        if (invincible) {
            invincibleTimer += Time.deltaTime;
            if (invincibleTimer > 0.2f) {
                invincible = false;
            }
        } else {
            invincibleTimer = 0;
        }
    }

    public void Fall() {
        Debug.Log("FALL");
        if (dead) { return; }
        dead = true;
        // The facing is picked by the sign of the last nonzero horizontal input.
        duckAnimation.Fall((DuckAnimation.Direction)(lastDirection < 0 ? 4 : 2));
        if (splash) { splash.Play(); }
        if (bonk) { bonk.Play(); }
    }

    public Action landed = () => { };

    public void LandedOnMole() {
        moleHit = true;
        rigidbody.velocity = Vector3.up * (jumpForceBase + moleCombo * 0.65f);
        landing = true;
        duckAnimation.Land(DuckAnimation.Direction.SouthEast);
        flapping = false;
        timeJumped = Time.timeSinceLevelLoad;
        jumpStartY = rigidbody.transform.position.y;
        moleCombo++;
        moleCombo = moleCombo.Min(2);
        Co.DoForDuration(0.5f, () => {
            // For 0.5 s the ground check is skipped so the duck, still touching the ground, isn't
            // treated as landed at once.
            ignoreGroundCheck = true;
        }).Then(() => ignoreGroundCheck = false);
    }

    private void OnDrawGizmos() {
        Gizmos.DrawLine(rigidbody.position, rigidbody.position + Vector3.down * 0.6f);
    }

    private bool ignoreGroundCheck;

    private void FixedUpdate() {
        if (deadByForce) { return; }

        if (dead || frozen) {
            rigidbody.velocity += Vector3.down * 0.5f;
            return;
        }

        // The 0.6 ray length matches the line drawn in OnDrawGizmos.
        bool onGround = !ignoreGroundCheck && Physics.Raycast(rigidbody.position, Vector3.down, out RaycastHit _, 0.6f, LayerExtensions.GetLayerMask("Terrain"));

        float runSpeedGround = runSpeed * duckAnimation.GetRunSpeedMultiplier();

        if (!onGround || landing) { runSpeedGround = runSpeed * 0.6f; }
        if (!canRun) { runSpeedGround = 0; }
        // Keeps the vertical speed and replaces the horizontal part; in the air or while landing
        // the speed is 60 % of runSpeed.
        rigidbody.velocity = Vector3.up * rigidbody.velocity.y + runDirection * runSpeedGround;

        if (runDirection.magnitude > 0.5f) { landing = false; }

        if (onGround) {
            // The 0.1 s grace keeps a jump begun this step from being ended by still standing on
            // the ground.
            if (timeSinceJump > 0.1f) {
                jumping = false;
            }

            if (!wasOnGround) {
                // A landing is hard when the current or previous step's vertical speed is below
                // -10; the mole branch sets the previous value to -50, so any landing after a
                // bounce is hard and resets the combo.
                if (rigidbody.velocity.y < -10 || oldYVelocity < -10f) {
                    landing = true;
                    duckAnimation.Land(DuckAnimation.Direction.SouthEast);
                    landed.Invoke();
                    if (splash) { splash.Play(); }
                }
            }

            flapping = false;
        }

        if (jump) {
            jump = false;
            if (onGround) {
                jumpStartY = transform.position.y;
                timeJumped = Time.timeSinceLevelLoad;
                jumping = true;
            }
        }

        if (moleHit) {
            duckAnimation.Fly(runDirection);
            if (rigidbody.velocity.y < 0) {
                if (holdingJumpButton) {
                    // Holding jump while falling after a bounce glides down at a fixed -1.95.
                    rigidbody.velocity = rigidbody.velocity.WithY(-1.95f);
                } else {
                    rigidbody.velocity += Vector3.down * 0.5f;
                }
            } else {
                rigidbody.velocity += Vector3.down * 0.3f;
            }
            oldYVelocity = -50;
        } else {
            if (onGround && !jumping && !landing) {
                if (canRun) {
                    duckAnimation.Run(runDirection, DuckAnimation.IdleType.Breathe);
                } else {
                    duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
                }
            }

            if (jumping && timeSinceJump > 0.3f && !flapping) {
                flapping = true;
            }

            if (flapping) { duckAnimation.Fly(runDirection); }

            if (jumping && !flapping) {
                duckAnimation.Jump(runDirection);
            }

            // A jump lasts at most 1 s, or ends on release once 0.2 s have passed, so a tap still
            // gives a short hop.
            if (timeSinceJump > 1 || (jumping && !holdingJumpButton && timeSinceJump > 0.2f)) {
                jumping = false;
                flapping = false;
            }

            if (jumping) {
                // Height is set, not pushed: with jumpHeight 4 and a curve value of 0.5 the duck
                // sits 2 above its start.
                rigidbody.SetPosY(jumpStartY + jumpCurve.Evaluate(timeSinceJump) * jumpHeight);
            } else {
                // Outside a jump, gravity is added by hand at 0.5 per step.
                rigidbody.velocity += Vector3.down * 0.5f;
            }
            oldYVelocity = rigidbody.velocity.y;
        }

        wasOnGround = onGround;
    }



    private void OnObstacleHit(Collider other) {
        if (invincible) { return; }
        if (!other.attachedRigidbody || !other.CompareTag("Obstacle")) { return; }
        if (other.attachedRigidbody.TryGetComponent(out Mole mole)) {
            mole.HitMole();
            return;
        }
        Fall();
        rigidbody.velocity = default;

        TrainingGame.instance.GameOver();

        // For 2 s the duck moves 10 along the obstacle's hit direction, plus a downward part
        // growing from 8 to 27.
        Vector3 duckVelocity = other.attachedRigidbody.GetComponent<JumpingObstacle>().hitDirection.normalized * 10 + Vector3.down * 7;
        Co.Animate(2f, f => {
            rigidbody.velocity = duckVelocity + f.Lerp(Vector3.down, Vector3.down * 20);
        });

        // Rumble and sound play only on the first hit, since later hits find deadByForce already
        // set.
        if (!deadByForce) {
            RumbleManager.Regular();
            SFX.PlayClip(hitSound);
        }
        deadByForce = true;
    }

    public AudioClip hitSound;
}
