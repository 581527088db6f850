/*
 * Runs a side-on flying minigame. The duck first slides along a fixed ramp curve, then is launched
 * and steered by turning its velocity, while gravity, a speed cap and an angle limit act on it.
 * FixedUpdate moves the duck and then the camera, while Update tracks the best distance and
 * backflip progress, and both read the shared duckVelocity. Segments, rings and letters call back
 * into the public methods to award XP, boost speed and load more track. Hitting an obstacle, or
 * hitting a door too slowly, hands the duck to the Rigidbody and ends the run two seconds later.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;
using Debug = UnityEngine.Debug;
using GameAnalyticsSDK;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using RangeAttribute = UnityEngine.RangeAttribute;

public class FlyingPro : TrainingGame
{
    public DuckAnimation duckAnimation;
    public Transform duckTransform;
    public Rigidbody duckRb;
    public TrailRenderer duckTrail;
    public FlyingProSegmentLoader segmentLoader;
    public Material snowyObjectMaterial;
    public Material snowyTerrainMaterial;
    public ParticleSystem bonkParticles;
    public AudioClip whoosh;
    public ParticleSystem whooshParticles;
    public AudioClip crash;
    
    public float directionControlSpeed;
    public float maxSpeed;
    public float xpRate;
    public AnimationCurve distanceFromMaxAngleCurve;
    public Curve rampFollowCurve;
    public AnimationCurve rampJumpAnimationSpeed;
    
    private const float gravity = 10f;
    
    private float rotationSpeed;
    private float rotationVelocity;
    /// <summary>
    /// SmoothDamp state for CameraFixedUpdate, which moves this object's own transform as the
    /// camera.
    /// </summary>
    private Vector3 velocity;
    private float animationSpeed;
    private float timeSinceLastBoostStarted;
    private float timeWhooshing;
    private float timeInBackflipStage;
    private bool hasEnded;
    private bool isPlayingWhoosh;
    private bool boosting;
    private int backflipStage;
    private bool followingRamp;    
    /// <summary>
    /// Overwritten with the launch velocity when the ramp ends.
    /// </summary>
    private Vector3 duckVelocity = new(12, 5);
    private float progressOnRamp;
    private List<DUCKLetter> collectedLetters;
    private List<DUCKLetter> spawnedLetters;
    /// <summary>
    /// Builds a new list on each access; its D, U, C, K order is the order GetLetterToSpawn hands
    /// letters out in.
    /// </summary>
    private List<DUCKLetter> letters => new() { DUCKLetter.D, DUCKLetter.U, DUCKLetter.C, DUCKLetter.K };
    private float maxX;
    public AudioClip letterCollectSound;

    protected override void Awake()
    {
        base.Awake();
        collectedLetters = new List<DUCKLetter>();
        spawnedLetters = new List<DUCKLetter>();
    }

    protected override void Start()
    {
        base.Start();
        duckAnimation.FlyFlat(DuckAnimation.Direction.SouthEast, true);
        duckAnimation.ForceLastAnimation();
        // Any collision with an Obstacle-tagged object ends the run at the first contact point;
        // EndGame ignores repeat hits.
        duckRb.gameObject.OnCollisionEnter(other =>
        {
            if (other.gameObject.CompareTag("Obstacle"))
            {
                EndGame(other.contacts[0].point);
            }
        });
        hasEnded = false;
        boosting = false;
        timeInBackflipStage = 0;
        backflipStage = 0;
        // The duck starts at the beginning of the ramp curve; progressOnRamp runs from 0 to 1
        // along it.
        duckTransform.position = rampFollowCurve.Evaluate(0);
        followingRamp = true;
        progressOnRamp = 0;
    }

    protected override void Update()
    {
        // While on the ramp, base.Update, backflip checks and score tracking are all skipped.
        if (followingRamp) return;
        base.Update();
        CheckBackflipStatus();
        if (boosting)
        {
            timeSinceLastBoostStarted += Time.deltaTime;
            if (timeSinceLastBoostStarted > 3) boosting = false;
        }
        // The best score is the furthest x reached, rounded; e.g. a maxX of 123.6 saves 124 if
        // that beats the stored best.
        maxX = maxX.Max(duckTransform.position.x);
        SaveData.profile.flyingProBestScore = SaveData.profile.flyingProBestScore.Max(Mathf.RoundToInt(maxX));
    }

    private void FixedUpdate()
    {
        if (followingRamp)
        {
            DuckFixedUpdateOnRamp();
            return;
        }
        // Order matters: animation and whoosh state first, then movement, then the camera chases
        // the position just set.
        DuckUpdate();
        DuckFixedUpdate();
        CameraFixedUpdate();
    }

    private void DuckUpdate()
    {
        if (hasEnded)
        {
            duckAnimation.speed = 0;
            duckAnimation.avatar.transform.position = duckRb.transform.position;
            duckAnimation.avatar.rotationOffset = duckRb.transform.up.ToAngle();
            return;
        }
        // Climbing flaps faster: the flight angle is mapped over -20..100 with a floor of 0.5,
        // e.g. 70 degrees gives (70 + 20) / 120 = 0.75.
        var targetAnimationSpeed = duckVelocity.ToAngle().InverseLerp(-20, 100).Max(0.5f);
        duckAnimation.speed = Mathf.SmoothDamp(duckAnimation.speed, targetAnimationSpeed, ref animationSpeed, 0.1f);

        if (isPlayingWhoosh)
        {
            // Gives 1 XP when timeWhooshing is within one step below a whole second, about once
            // per second; e.g. at 0.99 with a 0.02 step, 1 - 0.99 < 0.02. The first call, at 0,
            // also qualifies. Skipped from backflip stage 2 on.
            if (Mathf.Ceil(timeWhooshing) - timeWhooshing < Time.deltaTime && backflipStage < 2)
            {
                AddXp(1, duckTransform.position);
            }
            timeWhooshing += Time.deltaTime;
        }
        
        // A whoosh starts above speed 15 when diving more steeply than moving forward, and lasts
        // until speed drops below 15, upward speed exceeds 3 or the run ends.
        if (duckVelocity.magnitude > 15 && duckVelocity.y < 0 && -duckVelocity.y > duckVelocity.x && !isPlayingWhoosh)
        {
            isPlayingWhoosh = true;
            SFX.PlayClip(whoosh);
            whooshParticles.Play();
            timeWhooshing = 0;
            Co.WaitUntil(() => duckVelocity.magnitude < 15 || duckVelocity.y > 3 || hasEnded).Then(() =>
            {
                isPlayingWhoosh = false;
                // EndGame may already have destroyed whooshParticles, hence the check.
                if (whooshParticles) whooshParticles.Stop();
            });
        }
        
    }

    private void DuckFixedUpdate()
    {
        if (hasEnded)
        {
            duckRb.velocity = duckRb.velocity.WithZ(0);
            return;
        }
        // process player control
        var targetRotationSpeed = -GameInputManager.HorizontalMain() * 2 * directionControlSpeed;
        rotationSpeed = Mathf.SmoothDamp(rotationSpeed, targetRotationSpeed, ref rotationVelocity, 0.2f, 99999, Time.fixedDeltaTime);
        var angle = duckVelocity.ToAngle();
        angle += rotationSpeed;
        duckVelocity = angle.AngleToVector() * duckVelocity.magnitude;
        
        // process gravity
        var gravityForce = Vector3.down * (gravity * Time.fixedDeltaTime);
        // While moving forward and not diving steeper than -25, gravity is tilted backward, so it
        // also bleeds forward speed instead of only pulling down.
        if (duckVelocity.x > 0 && duckVelocity.ToAngle() > -25f) {
            gravityForce = new Vector3(-Mathf.Sin(0.3490658504f), -Mathf.Cos(0.3490658504f)) * (gravity * Time.fixedDeltaTime);
        }
        // More than 20 units from the ground gravity doubles, pulling high flights down faster.
        if (segmentLoader.GetCurrentSegment().GetDistanceFromGround() > 20) gravityForce *= 2;
        var speedCap = maxSpeed;
        duckVelocity += gravityForce;
        duckVelocity = duckVelocity.normalized * duckVelocity.magnitude.Min(speedCap);
        Debug.Log(duckVelocity.ToAngle());
        // Clamps the direction to GetLimitAngle, keeping the speed: backward flight may not go
        // below the limit and forward flight may not climb above it. E.g. with a forward limit of
        // 60, a 75 degree heading becomes 60.
        if ((duckVelocity.x < 0 && duckVelocity.ToAngle() < GetLimitAngle())
            || (duckVelocity.x >= 0 && duckVelocity.ToAngle() > GetLimitAngle()))
        {
            duckVelocity= new Vector3(Mathf.Cos(GetLimitAngle() * Mathf.Deg2Rad), Mathf.Sin(GetLimitAngle() * Mathf.Deg2Rad)) * duckVelocity.magnitude;
        }
        duckVelocity.z = 0;
        duckAnimation.avatar.rotationOffset = -angle;
        // The Rigidbody's up axis follows the travel direction, which CameraFixedUpdate raycasts
        // along to look ahead.
        duckRb.transform.up = duckVelocity;
        // Movement is integrated by hand each fixed step, and z is zeroed to keep the duck on the
        // 2D plane.
        duckTransform.position += duckVelocity * Time.fixedDeltaTime;
        duckTransform.position = duckTransform.position.WithZ(0);
    }
    
    private void DuckFixedUpdateOnRamp()
    {
        // Ramp speed comes from rampJumpAnimationSpeed sampled at the current progress, so that
        // curve sets how fast each part of the ramp is travelled.
        var timeChange = Time.fixedDeltaTime * rampJumpAnimationSpeed.Evaluate(progressOnRamp);
        progressOnRamp += timeChange;
        duckTransform.position = rampFollowCurve.Evaluate(progressOnRamp);
        // The duck faces along the step just taken on the curve.
        var delta = duckTransform.position - rampFollowCurve.Evaluate(progressOnRamp - timeChange);
        duckAnimation.avatar.rotationOffset = -delta.ToAngle();
        if (progressOnRamp >= 1)
        {
            followingRamp = false;
            // Launches at (sqrt 3, 1) × 10: speed 20, 30 degrees above horizontal.
            duckVelocity = new Vector3(Mathf.Sqrt(3), 1) * gravity;
        }
    }

    private void CameraFixedUpdate()
    {
        var maxVelocity = maxSpeed * 2.5f;
        if (hasEnded)
        {
            transform.position = Vector3.SmoothDamp(transform.position, duckRb.position.WithZ(-15), ref velocity, 0.1f, maxVelocity, Time.fixedDeltaTime);
            return;
        }
        var distFromGround = segmentLoader.GetCurrentSegment().GetDistanceFromGround();
        // The camera drops by 0.3 of the ground distance, keeping the ground in view when high.
        var height = duckTransform.position.y - distFromGround * 0.3f;
        // Ground distance is clamped to 20..25, so the camera leads by 8 to 10 units (e.g. 22 ×
        // 1.2 / 3 = 8.8) and sits 24 to 30 units back.
        var x = duckTransform.position.x + Mathf.Max((-distFromGround.Max(20).Min(25)*1.2f) / -3, 3);
        var zoom = (-distFromGround.Max(20).Min(25)*1.2f).Max(-30);
        // An obstacle within 25 units along the flight direction pulls the zoom toward -30, more
        // the closer it is: a hit at 5 units goes 0.8 of the way.
        if (Physics.Raycast(duckRb.position, duckRb.transform.up, out RaycastHit hit, 25, LayerMask.GetMask("Obstacle")))
        {
            zoom = ((25 - hit.distance) / 25).Lerp(zoom, -30);
        }
        
        transform.position = Vector3.SmoothDamp(transform.position, new Vector3(x, height, zoom), ref velocity, 0.1f, maxVelocity, Time.fixedDeltaTime);
    }

    /// <summary>
    /// The velocity must point up, left, down, then right in turn, each stage passing when its
    /// component along that direction exceeds 0.9. A gap of more than 0.5 s between stages resets
    /// progress, and all four give 5 XP. Level 0 has no backflips.
    /// </summary>
    public void CheckBackflipStatus()
    {
        if (gameLevel == 0) return;
        Vector3 target;
        switch (backflipStage)
        {
            case 0: target = Vector3.up; break;
            case 1: target = Vector3.left; break;
            case 2: target = Vector3.down; break;
            case 3: target = Vector3.right; break;
            default: target = Vector3.up; break;
        }
        if (Vector3.Dot(target, duckVelocity) > 0.9f)
        {
            backflipStage++;
            timeInBackflipStage = 0;
            if (backflipStage >= 4)
            {
                Debug.Log("backflip complete");
                duckAnimation.avatar.Happy();
                AddXp(5, duckTransform.position + Vector3.up);
                backflipStage = 0;
            }
        }
        if (backflipStage > 0)
        {
            timeInBackflipStage += Time.deltaTime;
            if (timeInBackflipStage > 0.5f)
            {
                backflipStage = 0;
                timeInBackflipStage = 0;
            }
        }
    }
    /// <summary>
    /// Below speed 10 the duck jumps to 15 in its current direction, otherwise speed grows by 1.5
    /// times (e.g. 12 → 18); DuckFixedUpdate still caps it at maxSpeed.
    /// </summary>
    public void OnSeedCollect()
    {
        if (duckVelocity.magnitude < gravity)
        {
            duckVelocity = duckVelocity.normalized * 15;
        }
        else
        {
            duckVelocity *= 1.5f;
        }
        boosting = true;
        timeSinceLastBoostStarted = 0;
    }

    /// <summary>
    /// Letters appear only from level 3. Returns the first of D, U, C, K that is neither collected
    /// nor already on the track and marks it spawned, or null when none remain.
    /// </summary>
    public DUCKLetter? GetLetterToSpawn()
    {
        if (gameLevel < 3) return null;
        foreach (var l in letters)
        {
            if (!collectedLetters.Contains(l) && !spawnedLetters.Contains(l))
            {
                spawnedLetters.Add(l);
                return l;
            }
        }
        return null;
    }
    public void DespawnLetter(DUCKLetter letter) 
    {
        spawnedLetters.Remove(letter);
    }
    public void CollectLetter(DUCKLetter letter)
    {
        SFX.PlayClip(letterCollectSound);
        DespawnLetter(letter);
        collectedLetters.Add(letter);
        RumbleManager.QuietBuzz();
        FlyingProUI.instance.CollectLetter(letter);
        // Once all four are collected they give 30 XP and the set resets, so letters can spawn
        // again.
        if (collectedLetters.Count >= 4)
        {
            AddXp(30, duckTransform.position + Vector3.up);
            collectedLetters.Clear();
        }
    }

    public bool AttemptDoorCrash(Vector3 hitPoint)
    {
        Debug.Log($"attempting crash with velocity sqrMag={duckVelocity.sqrMagnitude}");
        // A sqrMagnitude of 200 is a speed of about 14.1. Slower hits end the run and return
        // false, while faster ones return true.
        if (duckVelocity.sqrMagnitude < 200)
        {
            EndGame(hitPoint);
            return false;
        }
        return true;
    }

    public void PassSegment(float segmentLength)
    {
        Debug.Log($"Adding xp: {segmentLength.FloorToInt()/20f}");
        if (!hasEnded)
        {
            // XP is the floored length over 30, times xpRate; e.g. length 90.7 at rate 1 gives 3.
            // xpRate grows by 0.05 per segment until it reaches 4.
            AddXp(segmentLength.FloorToInt() / 30f * xpRate, duckTransform.position + Vector3.up);
            if (xpRate < 4) xpRate += 0.05f;
        }
        // The next segment loads even after the run has ended.
        segmentLoader.LoadSegment();
    }
    
    private void EndGame(Vector3 hitPoint)
    {
        if (hasEnded) return;
        Destroy(whooshParticles.gameObject);
        var trailMaterialColour = duckTrail.material.color;
        Co.Animate(0.5f, f =>
        {
            duckTrail.material.color = trailMaterialColour.WithAlpha(trailMaterialColour.a * (1 - f));
        }, Co.Ease.Linear).Then(() =>
        {
            duckTrail.enabled = false;
        });
        CameraShaker.Shake();
        RumbleManager.Regular();
        bonkParticles.transform.position = hitPoint + Vector3.back * 0.5f;
        bonkParticles.Play();
        SFX.PlayClip(crash);
        duckAnimation.avatar.Hurt();
        hasEnded = true;
        // Unity physics take over: the duck keeps its last velocity, falls under gravity, stays in
        // the plane and can only spin around z.
        duckRb.velocity = duckVelocity;
        duckRb.useGravity = true;
        duckRb.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
        Co.Wait(2).Then(() =>
        {
            GameOver();
        });
    }

    #region Helper Methods

    /// <summary>
    /// Backward flight may reach -120 before backflip stage 2 and -180 after, letting the loop
    /// continue. Forward flight is limited to 90 minus distanceFromMaxAngleCurve at speed's
    /// fraction of maxSpeed, e.g. 60 if the curve gives 30.
    /// </summary>
    private float GetLimitAngle()
    {
        if (duckVelocity.x < 0)
        {
            if (backflipStage < 2) return -120;
            return 180 * Mathf.Sign(duckVelocity.x);
        }
        return 90 - (Mathf.Sign(duckVelocity.x) * distanceFromMaxAngleCurve.Evaluate(duckVelocity.magnitude.InverseLerp(0f, maxSpeed)));
    }
    
    #endregion
}
