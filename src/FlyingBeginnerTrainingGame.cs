/*
 * Moves this object after the duck during a flying training level and runs the level-complete and
 * crash sequences. FixedUpdate trails the duck at a speed-dependent distance and blends toward the
 * cannon as the curve's end nears. While inCannon is set, it tracks the cannon instead.
 * CompleteLevel sets inCannon, freezes the duck's body and chains Co tweens that load, recoil and
 * fire the cannon, then a Transition spawns a new level and clears inCannon. EndGame works only
 * while playing: it spins the duck away from the contact point and calls GameOver after one
 * second.
 */
using System;
using UnityEngine;
using Mivoza;
using Random = UnityEngine.Random;

public class FlyingBeginnerTrainingGame : TrainingGame
{
    private void FixedUpdate()
    {
        // Aim point one unit above the cannon; the cannon branch and the later blend both use it.
        Vector3 cannonLocation = FlyingBeginnerArrow.instance.cannonLocation + Vector3.up;

        if (inCannon)
        {
            // Follows the cannon in x and y only; WithZ on both the target and the result keeps z
            // fixed, so the Z tweens in CompleteLevel are not fought. The return skips the duck
            // tracking below.
            transform.position = Vector3.SmoothDamp(transform.position, cannonLocation.WithZ(transform.position.z), ref camVelocity, 0.2f, 9999f, Time.fixedDeltaTime).WithZ(transform.position.z);
            return;
        }

        // Maps the distance from the curve's end, from 50 down to 10, onto 0 to 1. For example, a
        // distance of 30 gives 0.5.
        float moveT = FlyingBeginnerCurve.instance.GetDistanceFromEnd().InverseLerp(50f, 10f);

        // Duck speeds from 2 to 20 map to a back offset from 25 (33 at gameLevel 4) up to 40, plus
        // up to 10 near the end. For example, speed 11 at level 1 gives 32.5, plus 0.5 × 10 =
        // 37.5.
        float distanceFromDuck = duckRb.velocity.magnitude.Remap(2f, 20f, TrainingGame.instance.gameLevel == 4 ? 33 : 25, 40f) + moveT * 10f;

        Vector3 duckLocation = duckTransform.position + Vector3.back * distanceFromDuck;

        // Direction from this object's xy position toward the arrow target; shifting 4 units along
        // it leads the view toward the target.
        Vector3 dir = (FlyingBeginnerArrow.instance.targetPosition - transform.position.WithZ(0f)).normalized;

        duckLocation += dir * 4f;

        // z is saved because the blend would pull it toward the cannon's value. The cannon weight
        // is moveT/2, so at moveT 1 the point is halfway between the duck offset and the cannon.
        float tempZ = duckLocation.z;

        duckLocation = duckLocation * (1f - moveT / 2f) + cannonLocation.WithZ(tempZ) * moveT / 2;

        duckLocation.z = tempZ;

        // Outside play, the target is 20 units behind the avatar, with none of the offsets above.
        if (playing == false)
        {
            duckLocation = duckAvatar.transform.position + Vector3.back * 20f;
        }

        // Smooth time 0.2 and a 9999 speed cap (effectively none), stepped with the fixed delta
        // because this runs in FixedUpdate.
        transform.position = Vector3.SmoothDamp(transform.position, duckLocation, ref camVelocity, 0.2f, 9999f, Time.fixedDeltaTime);
    }

    public Rigidbody2D duckRb;

    /// <summary>
    /// One velocity is shared by both SmoothDamp calls, so switching in or out of the cannon mode
    /// keeps motion continuous.
    /// </summary>
    private Vector3 camVelocity;

    public Animator duckAnimator;

    public Transform duckTransform;

    public Avatar duckAvatar;

    public AudioClip hitSound;

    public static FlyingBeginnerTrainingGame childInstance;

    public AudioClip cannonSound;

    /// <summary>
    /// Set by CompleteLevel and cleared in its transition callback; it switches the tracking in
    /// FixedUpdate and the rotation override in LateUpdate.
    /// </summary>
    public bool inCannon;

    public ParticleSystem bonkParticles;

    /// <summary>
    /// The first instance claims childInstance; later ones remove only this component, not their
    /// GameObject.
    /// </summary>
    private void Awake()
    {
        base.Awake();

        if (childInstance == null)
        {
            childInstance = this;
        }

        if (childInstance != this)
        {
            Destroy(this);
        }

        Transition.targetScene = "FlyingBeginner";
    }

    /// <summary>
    /// XP example: a curve length of 20 gives (20+5)/5 = 5, plus a difficulty of 2 gives 7.
    /// gameLevel 2 remaps 0–4 onto 0.4–1, giving 0.7, so 4.9 XP.
    /// </summary>
    public void CompleteLevel(Transform cannonTransform, Quaternion initialCannonRotation, ParticleSystem[] cannonParticles)
    {
        inCannon = true;

        float xp = (FlyingBeginnerCurve.instance.curve.length + 5f) / 5f + (int)FlyingBeginner.LevelLoader.instance.currentLevelDifficulty;

        xp *= gameLevel.Remap(0f, 4f, 0.4f, 1f);

        AddXp(xp, duckTransform.position);

        // Clearing playing makes EndGame return early. Zero gravity and velocities let the tweens
        // alone move the duck.
        playing = false;

        duckRb.gravityScale = 0f;

        duckRb.velocity = Vector2.zero;

        duckRb.angularVelocity = 0f;

        duckAnimator.Play("IdleBob");

        duckAnimator.speed = 0f;

        FlyingBeginner.FlyingBeginnerMovement.instance.ToggleMovement(false);

        if (gameLevel >= 4)
        {
            FlyingBeginner.FlyingBeginnerMovement.instance.frontFootRocketBootsParticles.Stop();

            FlyingBeginner.FlyingBeginnerMovement.instance.backFootRocketBootsParticles.Stop();
        }

        // Start values are captured before the tweens run, because the lambdas read them on every
        // frame.
        var duckStartPosition = duckTransform.position;

        var duckStartRotation = duckTransform.rotation;

        var cannonStartRotation = cannonTransform.rotation;

        var cannonStartScale = cannonTransform.localScale;

        // Runs in parallel with the position chain, turning the duck to the cannon's rotation plus
        // 180° on z.
        Co.Animate(0.3f, f => duckTransform.rotation = f.Lerp(duckStartRotation, Quaternion.Euler(cannonTransform.rotation.eulerAngles.x, cannonTransform.rotation.eulerAngles.y, cannonTransform.rotation.eulerAngles.z + 180f)), Co.Ease.InOut);

        // The duck slides 3 units out along the cannon's up in 0.5 s, snaps to the cannon's
        // rotation, then moves to 4 units in 0.2 s.
        Co.Animate(0.5f, f => duckTransform.position = f.Lerp(duckStartPosition, cannonTransform.position + cannonTransform.up * 3f), Co.Ease.InOut).Then(() =>
        {
            duckTransform.rotation = cannonTransform.rotation;

            FlyingBeginnerArrow.instance.Hide();
        }).Animate(0.2f, f => duckTransform.position = f.Lerp(cannonTransform.position + cannonTransform.up * 3f, cannonTransform.position + cannonTransform.up * 4f), Co.Ease.Linear).Then(() =>
        {
            duckAvatar.Happy(2f);

            // Pulls this object's z to -20 over 1.5 s while the chain continues.
            float camStartZ = transform.position.z;

            Co.Animate(1.5f, f => transform.SetPosZ(f.Lerp(camStartZ, -20f)), Co.Ease.InOut);

            if (FlyingBeginner.CannonBarrel.instance.inGameTrainer.gameObject.activeInHierarchy)
            {
                FlyingBeginner.CannonBarrel.instance.inGameTrainer.ShowBubble();
            }
        }).Wait(0.5f).Animate(0.5f, f =>
        {
            // The cannon and the duck rotate back to the initial rotation together. The duck is
            // re-pinned 4 units along the cannon's up on every step so it rides the turn.
            cannonTransform.rotation = f.Lerp(cannonStartRotation, initialCannonRotation);
            duckTransform.rotation = f.Lerp(cannonStartRotation, initialCannonRotation);
            duckTransform.position = cannonTransform.position + cannonTransform.up * 4f;
        }, Co.Ease.InOut).Animate(0.5f, f =>
        {
            // The target itself grows with f, so at f = 1 the scale is x+0.2 and y-0.2. The later
            // recoil tween starts from exactly that value. The duck sinks from 4 to 3 units.
            cannonTransform.localScale = Vector3.Lerp(cannonStartScale, new Vector3(cannonStartScale.x + f / 5f, cannonStartScale.y - f / 5f, cannonStartScale.z), f);
            duckTransform.position = Vector3.Lerp(cannonTransform.position + cannonTransform.up * 4f, cannonTransform.position + cannonTransform.up * 3f, f);
        }, Co.Ease.InOut).Then(() =>
        {
            // The Wait length that follows is evaluated when the chain is built in CompleteLevel,
            // not after this callback runs.
            if (FlyingBeginner.CannonBarrel.instance.prizeChest.gameObject.activeInHierarchy)
            {
                FlyingBeginner.CannonBarrel.instance.prizeChest.Open();
            }
            else
            {
                FlyingBeginner.CannonBarrel.instance.prizeChest.prizeBubbleContainer.SetScaleXYZ(0f);
            }
        }).Wait(FlyingBeginner.CannonBarrel.instance.prizeChest.gameObject.activeInHierarchy ? 2f : 0.2f).Then(() =>
        {
            // Firing step: the duck is launched 50 units along the cannon's up in 0.5 s while z
            // moves from -20 to -30 with an elastic ease.
            foreach (var cannonParticle in cannonParticles)
            {
                cannonParticle.Play();
            }

            RumbleManager.LoudFast();

            SFX.PlayClip(cannonSound);

            duckAnimator.Play("FlyBeginner");

            duckAnimator.speed = 2f;

            Co.Animate(0.5f, f => duckTransform.position = Vector3.Lerp(cannonTransform.position + cannonTransform.up * 3f, cannonTransform.position + cannonTransform.up * 50f, f), Co.Ease.Linear);

            Co.Animate(0.5f, f => transform.SetPosZ(f.Lerp(-20f, -30f)), Co.Ease.OutElastic);
        }).Animate(0.3f, f => cannonTransform.localScale = Vector3.Lerp(new Vector3(cannonStartScale.x + 0.2f, cannonStartScale.y - 0.2f, cannonStartScale.z), new Vector3(cannonStartScale.x - 0.125f, cannonStartScale.y + 0.125f, cannonStartScale.z), f), Co.Ease.InOut)
            .Animate(0.5f, f => cannonTransform.localScale = Vector3.Lerp(new Vector3(cannonStartScale.x - 0.125f, cannonStartScale.y + 0.125f, cannonStartScale.z), cannonStartScale, f), Co.Ease.Linear).Then(() =>
            {
                // Reached after the recoil (+0.2/-0.2 to -0.125/+0.125) and the return to the
                // start scale. The callback restores inCannon, playing, the animator speed and
                // movement for the new level.
                Transition.midpointDuration = 0.5f;

                Transition.ToAction(() =>
                {
                    inCannon = false;

                    FlyingBeginner.LevelLoader.instance.ResetAndSpawnNewLevel();

                    playing = true;

                    duckAnimator.speed = 1f;

                    FlyingBeginner.FlyingBeginnerMovement.instance.ToggleMovement(true);
                });
            });
    }

    /// <summary>
    /// Returns unless playing, so collisions during the cannon sequence or after a crash do
    /// nothing.
    /// </summary>
    public void EndGame(Collision2D collision2D)
    {
        if (playing == false)
        {
            return;
        }

        SFX.PlayClip(hitSound);

        FlyingBeginner.FlyingBeginnerMovement.instance.ToggleMovement(false);

        FlyingBeginner.FlyingBeginnerMovement.instance.enabled = false;

        RumbleManager.Regular();

        CameraShaker.Shake();

        print(1);

        duckAvatar.Hurt(3f);

        duckAnimator.speed = 0f;

        // Only the first contact is used.
        var point = (Vector3)collision2D.GetContact(0).point;

        // Zero angular drag stops the crash spin from decaying.
        duckRb.angularDrag = 0f;

        // The integer Random.Range excludes its max, giving 250–499.
        var numberToUse = Random.Range(250, 500);

        // The spin sign depends on the impact direction and on whether the contact is above the
        // body. For example, relativeVelocity.x 3 with the contact above gives a positive spin.
        if (collision2D.relativeVelocity.x > 0f)
        {
            duckRb.angularVelocity = point.y > duckRb.position.y ? numberToUse : -numberToUse;
        }
        else
        {
            duckRb.angularVelocity = point.y > duckRb.position.y ? -numberToUse : numberToUse;
        }

        // Offset half a unit along -z so the particles sit in front of the contact point.
        bonkParticles.transform.position = point + Vector3.back * 0.5f;
        bonkParticles.Play();

        FlyingBeginnerArrow.instance.Hide();

        Co.Wait(1f).Then(() =>
        {
            FlyingBeginner.FlyingBeginnerMovement.instance.ToggleMovement(true);

            GameOver(false);
        });
    }

    private float avatarRotation;

    private float avatarRotationVelocity;

    /// <summary>
    /// SmoothDampAngle handles wraparound at 360°. In the cannon, the exact rigidbody rotation
    /// replaces the lagged value.
    /// </summary>
    private void LateUpdate()
    {
        avatarRotation = Mathf.SmoothDampAngle(avatarRotation, duckRb.rotation, ref avatarRotationVelocity, 0.05f);

        duckAvatar.transform.SetRotation(avatarRotation);

        if (inCannon)
        {
            duckAvatar.transform.SetRotation(duckRb.rotation);
        }

        FlyingBeginner.FlyingBeginnerMovement.instance.UpdateHead();
    }
}
