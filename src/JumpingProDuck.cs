/*
 * Drives the duck through a small state machine of riding, taking off and free falling, fed by
 * flume collisions and by FixedUpdate. FixedUpdate steers, adds gravity, caps speed and watches
 * for the duck passing the end of its current group. Passing an end triggers the XP award, the old
 * section's removal and a new section, then launches a jump. LateUpdate keeps the avatar on the
 * body, tilts it to the flume surface and toggles the dust.
 */
using Unity.VisualScripting;
using UnityEngine;
using Mivoza;

public class JumpingProDuck : MonoBehaviour
{
    public enum State
    {
        RidingFlume, JumpTakingOff, JumpFreefalling
    }
    
    public State state { get; private set; }
    
    public static JumpingProDuck instance;
    
    public float maxMovementSpeed;
    public float maxVerticalSpeed;
    public float leftRightSlideSpeed;
    public float jumpPower;
    public float additionalGravityMultiplier;
    
    public Rigidbody rb;
    public Avatar avatar;
    private float lerpTime;
    private float avatarAngleLastFrame;

    public FlumeGroup currentFlumeGroup { get; private set; }

    private Vector3 groundCollisionNormal;
    
    private DuckAnimation duckAnimation => avatar.GetComponent<DuckAnimation>();
    
    public ParticleSystem dust;

    private float maxZ;
    
    
    /// <summary>
    /// This raycasts on every read, so LateUpdate's two reads cost two casts.
    /// </summary>
    private bool onGround =>
        Physics.Raycast(rb.position, -avatar.transform.up, out var hit, 1.5f, ~LayerMask.GetMask("Duck"));
    
    private void Awake()
    {
        instance = this;
        state = State.RidingFlume;
        groundCollisionNormal = Vector3.up;
        
        // The first push comes once play starts: forward and 15° downward.
        Co.WaitUntil(() => TrainingGame.instance.playing)
            .Then(() => rb.AddForce(jumpPower * new Vector3(0, -Mathf.Sin(15 * Mathf.Deg2Rad), Mathf.Cos(15 * Mathf.Deg2Rad)), ForceMode.Impulse));
        
        rb.OnCollisionEnter(other =>
        {
            var flume = other.gameObject.GetComponent<Flume>();

            if (flume == null) return;

            // Only a landing from a jump resets the tilt normal and buzzes.
            if (state != State.RidingFlume)
            {
                groundCollisionNormal = Vector3.up;
                RumbleManager.QuietBuzz();
            }
            
            state = State.RidingFlume;
            currentFlumeGroup = flume.group;
            if (duckAnimation.currentAnimationType == DuckAnimation.AnimationType.Fly)
            {
                duckAnimation.JumpingProSlide();
            }
        });
    }

    private void Start()
    {
        duckAnimation.JumpingProSlide();
    }

    private void FixedUpdate()
    {
        if (!TrainingGame.instance.playing)
            return;

        // The condition covers all three states, so steering also works in the air.
        if(state is State.RidingFlume or State.JumpFreefalling or State.JumpTakingOff)
            rb.AddForce(Vector3.right * (leftRightSlideSpeed * GameInputManager.HorizontalMain()));

        // Extra gravity is off during the one-second take-off.
        if(state != State.JumpTakingOff)
            rb.AddForce(Vector3.down * additionalGravityMultiplier);

        maxZ = maxZ.Max(rb.position.z);
        SaveData.profile.jumpingProBestScore = SaveData.profile.jumpingProBestScore.Max(Mathf.RoundToInt(maxZ));
        
        // Jump clears currentFlumeGroup, so this fires once per group. The jumpAtEnd argument is
        // read before Jump runs, and PopFlumeGroup waits a second before destroying, so the group
        // is still valid here.
        if (currentFlumeGroup != null && currentFlumeGroup.GetEndJoint().z < rb.position.z)
        {
            ((JumpingProTrainingGame)TrainingGame.instance).AddXpForFlumeGroup(currentFlumeGroup);
            if (FlumeLoader.instance.hasPassedFirstGroup)
                FlumeLoader.instance.PopFlumeGroup(currentFlumeGroup);
            FlumeLoader.instance.hasPassedFirstGroup = true;
            FlumeLoader.instance.LoadFlumeGroup();
            Jump(currentFlumeGroup.GetFlumes()[^1].jumpAtEnd);
            IncrementMaxSpeed();
        }

        if (rb.velocity.magnitude > maxMovementSpeed)
        {
            // Scaling the whole vector caps speed without changing direction.
            rb.velocity *= maxMovementSpeed / rb.velocity.magnitude;
        }

        if (Mathf.Abs(rb.velocity.y) > maxVerticalSpeed)
        {
            rb.velocity = rb.velocity.WithY(maxVerticalSpeed * Mathf.Sign(rb.velocity.y));
        }
    }

    private void LateUpdate()
    {
        avatar.transform.position = rb.transform.position + Vector3.up * 0.1f;

        if (state == State.RidingFlume)
        {
            if (Physics.Raycast(rb.position, -avatar.transform.up, out var hit, 1.5f,
                    ~LayerMask.GetMask("Duck")))
            {
                // Near-flat hits (dot ≥ 0.95, within about 18°) snap to up. Otherwise the normal
                // changes only when the new one differs by more than that, so small bumps don't
                // jitter the tilt.
                if(Vector3.Dot(Vector3.up, hit.normal) >= 0.95f)
                    groundCollisionNormal = Vector3.up;
                else if (Vector3.Dot(groundCollisionNormal, hit.normal) < 0.95f)
                    groundCollisionNormal = hit.normal;
            }
            else
            {
                groundCollisionNormal = Vector3.up;
            }
            
            // The tilt changes by at most 2° per frame.
            float newAvatarAngle = Vector3.SignedAngle(Vector3.up, groundCollisionNormal, avatar.transform.forward).Clamp(avatarAngleLastFrame - 2, avatarAngleLastFrame + 2);
            
            // The tilt grows with sideways speed: |vx| of 5 gives a factor of 1.25, kept between 1
            // and 1.5.
            avatar.rotationOffset = -newAvatarAngle * (Mathf.Abs(rb.velocity.x / 4)).Clamp(1, 1.5f);
            avatarAngleLastFrame = newAvatarAngle;
        }
        else
        {
            avatar.rotationOffset = 0;
        }
        
        if (onGround && !dust.isPlaying)
            dust.Play();
        if (!onGround && dust.isPlaying)
            dust.Stop();
    }

    public void Jump(bool bigJump = false)
    {
        if (!TrainingGame.instance.playing) return;
        
        // The direction (0, 0.5, 0.87) is 30° above horizontal, and a big jump doubles the
        // impulse.
        rb.AddForce(new Vector3(0, Mathf.Cos(60 * Mathf.Deg2Rad), Mathf.Sin(60 * Mathf.Deg2Rad)) * (jumpPower * (bigJump ? 2 : 1)), ForceMode.Impulse);
        state = State.JumpTakingOff;
        currentFlumeGroup = null;

        duckAnimation.JumpingProFlutter();
        
        Co.Wait(1).Then(() => state = State.JumpFreefalling);
    }

    
    public void IncrementMaxSpeed()
    {
        // Max speed rises by 1 per cleared group, up to 50.
        if (maxMovementSpeed >= 50) return;
        maxMovementSpeed++;
    }
}
