/*
 * Drives a piranha that turns toward the duck each fixed step, swims toward it, opens its mouth as
 * it gets close and bites on a reload timer. Collisions with the player skip the DangerousObject
 * handling, so only a bite within biteDistance can kill the duck. A bite on a duck that is not
 * diving kills it; once time scale recovers, the duck's avatar is thrown away from the piranha.
 */
using UnityEngine;

using Sirenix.Utilities;
using SwimmingBeginnerTraining;
using System;
using Mivoza;

public class Piranha : DangerousObject
{
    [Header("Extra")]
    public float homingSpeed;
    public float mouthOpenDistance;
    public float biteDistance;
    public Animator mouthAnimator;
    public Animator jumpAnimator;
    float biteReloadTimer;
    float biteReload;
    protected override bool handleOwnRiverSpeed => true;
    protected override void Awake()
    {
        base.Awake();
        // A random cycle offset keeps neighbouring piranhas from jumping in step.
        jumpAnimator.SetFloat("CycleOffset", UnityEngine.Random.Range(0, 1f));
        biteReloadTimer = 1;
        // Starting the reload full lets the first bite happen at once.
        biteReload = biteReloadTimer;
    }
    void CalculateRotation()
    {
        var eulerAngles = transform.eulerAngles;
        var targetPos = duckTransform.position;
        transform.LookAt(targetPos);
        // Only the yaw from LookAt is kept, so the fish turns toward the duck without pitching or
        // rolling.
        transform.eulerAngles = eulerAngles.WithY(transform.eulerAngles.y);
    }
    public override void OnCollisionEnter(UnityEngine.Collision collision)
    {
        if (collision.gameObject.CompareTag("Player")) return;
        base.OnCollisionEnter(collision);
    }
    Vector3 swimmingTargetSpeed;

    public AudioClip chomp;
    public Transform bitePosition;

    protected override void FixedUpdate()
    {
        CalculateRotation();
        base.FixedUpdate();
        if (shrunk) return;
        Vector3 startVelocity = rigidbody.velocity;
        // The clamp zeroes vertical velocity and keeps z at or below zero, so the piranha never
        // moves in the +z direction; the extra x term exaggerates sideways steering.
        Vector3 targetVelocity = (transform.forward * homingSpeed + new Vector3(transform.forward.x * 3, 0, waterSpeed)).Clamp(new Vector3(-999, 0, -999), new Vector3(999, 0, 0));
        if (SwimmingBeginner.instance.useGameSpeed)
        {
            rigidbody.velocity = Vector3.SmoothDamp(startVelocity, targetVelocity, ref swimmingTargetSpeed, 1f, 999, Time.deltaTime);
        }


        var distance = Vector3.Distance(DuckControl.instance.rigidbody.transform.position, bitePosition.position);
        // The mouth weight is 0 at mouthOpenDistance and 1 at 0.4 units: with mouthOpenDistance 2,
        // a distance of 1.2 gives 0.5.
        var newScaleAmount = Mathf.InverseLerp(mouthOpenDistance, 0.4f, distance);
        mouthAnimator.SetLayerWeight(1, newScaleAmount);
        mouthAnimator.SetBool("NearPlayer", distance < mouthOpenDistance);

        if (SwimmingBeginner.instance.duckDead) return;
        if (distance < biteDistance && biteReload >= biteReloadTimer)
        {
            mouthAnimator.SetTrigger("Bite");
            biteReload = 0;
            if (chomp) SFX.PlayClip(chomp, transform.position).pitch = UnityEngine.Random.Range(0.9f, 1.1f);
            if (SwimmingBeginnerTraining.DuckControl.instance.diving == false)
            {
                SwimmingBeginner.instance.DuckKilled(bitePosition.position);
                // The throw waits until time scale is above 0.5, then turns the duck kinematic and
                // moves its avatar 10 units away from the piranha and 5 up over half a second.
                Co.WaitUntil(() => Time.timeScale > 0.5f).Then(() =>
                {
                    var duck = SwimmingBeginnerTraining.DuckControl.instance;
                    duck.enabled = false;
                    var force = (duck.rigidbody.position - transform.position).normalized * 10 + Vector3.up * 5;
                    Debug.Log($"Duck velocity has been set to: {force}");
                    var duckStartPos = duck.avatar.transform.position;
                    var duckEndPos = duck.avatar.transform.position + force;
                    duck.rigidbody.isKinematic = true;
                    Co.Animate(0.5f, f =>
                    {
                        duck.avatar.transform.position = f.Lerp(duckStartPos, duckEndPos);
                        print("Moving duck from " + duckStartPos + " to " + duckEndPos);
                    }, Co.Ease.Linear);
                });
            }

        }
        // Reload time accumulates but is capped at biteReloadTimer plus 5, so it stays bounded
        // while no bite happens.
        biteReload = Mathf.Min(Time.deltaTime + biteReload, biteReloadTimer + 5);
    }
    public void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(bitePosition.position, biteDistance);
    }
}
