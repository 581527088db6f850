/*
 * A path follower that turns to face each segment and waits before moving on. At each waypoint it
 * halts path motion, slows its animation, and eases its rotation over a wait that grows with the
 * turn angle and shrinks with training difficulty. It then resumes with a speed ramp. Kill adds a
 * sound and particles.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;
using static Mivoza.ExtensionMethods;
using static Mivoza.RandomExtended;
using static ClimbingPro.DuckControl;
using static Mivoza.SFX;
using static TrainingGame;
using static Mivoza.CollisionHelper;

public class Spider : PathFollow
{
    public ParticleSystem bonkParticles;
    Animator animator;
    public float animationSpeed;
    public AudioClip killSound;

    void Awake()
    {
        animator = GetComponentInChildren<Animator>();
    }

    public override void Init(List<Vector3> path, float speed)
    {
        base.Init(path, speed);

        print(currentLocation + " " + nextLocation);
        
        transform.eulerAngles = Vector3.forward * (Mivoza.ExtensionMethods.ToAngle(path[nextLocation] - path[currentLocation]) - 90); 

        // Random x mirroring, a random animation start and a ramp-in of up to 0.5 s keep spiders
        // from moving in step.
        transform.localScale = transform.localScale.WithX(RandomBool() ? 1 : -1);

        animator.playbackTime = Random.Range(0f, 1f);
        speedMultiplier = 0;
        Mivoza.Co.Animate(Random.Range(0f, 0.5f), f => speedMultiplier = f);
    }
    protected override void HitPoint()
    {
        // Read before base.HitPoint advances the indices, so this is the direction of the segment
        // just finished.
        var oldMovementDirection = (path[nextLocation] - path[currentLocation]).normalized.WithZ(0);

        transform.eulerAngles = Vector3.forward * (ExtensionMethods.ToAngle(path[nextLocation] - path[currentLocation]) - 90); 

        base.HitPoint();
        
        var newMovementDirection = (path[nextLocation] - path[currentLocation]).normalized.WithZ(0);

        var angleDifference = Mathf.DeltaAngle(oldMovementDirection.ToAngle(), newMovementDirection.ToAngle()).Abs();

        // The wait is turn/180 × Lerp(1.5, 0.75, difficulty), so a 90° turn waits 0.75 s at
        // difficulty 0. A straight waypoint waits 0 and returns.
        var waitTime = angleDifference.InverseLerp(0, 180) * GetInstance<ClimbingProTraining>().difficulty.Lerp(1.5f, 0.75f);
        
        if (waitTime == 0) return;
        
        // Clearing initialised halts FixedUpdate until the wait ends. Both callbacks stop if the
        // spider is gone or falling.
        initialised = false;
        Mivoza.Co.Routine speedRoutine = null;
        speedRoutine = Mivoza.Co.Wait(waitTime).Then(() =>
        {
            if (!gameObject || fall)
            {
                if(speedRoutine != null) speedRoutine.Stop();
                return;
            }
            animator.speed = animationSpeed;
            initialised = true;
            speedMultiplier = 0;
        }).Animate(0.5f,f => speedMultiplier = f);

        float oldAngle = transform.eulerAngles.z;
        float newAngle = newMovementDirection.ToAngle() - 90;
        // For near-reversals the target is set past the old angle, so the turn goes in the
        // positive direction rather than the shortest way.
        if (angleDifference >= 170)
        {
            newAngle = oldAngle + angleDifference;
        }

        animator.speed = animationSpeed * 0.4f;
        Mivoza.Co.Routine turnRoutine = null;
        turnRoutine = Mivoza.Co.Animate(waitTime, f =>
        {
            if (!gameObject || fall)
            {
                if(turnRoutine != null) turnRoutine.Stop();
                return;
            }
            
            float angleDifference = Mathf.DeltaAngle(oldAngle, newAngle);
            transform.eulerAngles = transform.eulerAngles.WithZ(f.Lerp(oldAngle, oldAngle + angleDifference));
        }, Mivoza.Co.Ease.InOut);
    }

    public override void Kill()
    {
        base.Kill();
        
        PlayClip(killSound, transform.position);
        
        bonkParticles.Play();
    }
}
