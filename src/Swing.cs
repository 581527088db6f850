/*
 * Swinging pendulum hammer that turns about Z on every physics step, reverses when it passes its
 * height limits and knocks the duck out on contact. Start picks the swing direction and highlight
 * from the object's Z position. Update watches the angle, and RotationLimitHit tweens the speed
 * down and back up the other way, optionally slamming with a pause and a camera shake.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Mivoza;

public class Swing : MonoBehaviour
{
    public float minHeight;

    public float maxHeight;

    public float maxSpeed;

    [HideInInspector]
    public float speed;
    public bool slamLeft;
    public bool slamRight;

    private bool rotationSpeedAdjust;

    public Transform shadow;

    public UnityEvent<float> setSpeeds;
    private bool hit;
    public AudioClip hitSound;
    public AudioClip swingSound;
    private bool readyToPlaySwingSound;
    private void Start()
    {
        // Alternates every 6 units of Z: at z = 8, 8 > 6, so it swings at +maxSpeed with highlight
        // 1; at z = 4 it swings at −maxSpeed with highlight 0.
        bool right = transform.position.z % 12 > 6;
        speed = right ? maxSpeed : -maxSpeed;
        GetComponent<DrawHighlight>().id = right ? 1 : 0;
        GetComponent<DrawHighlight>().enabled = true;
        setSpeeds?.Invoke(Mathf.Abs(speed));
    }

    private void OnCollisionEnter(Collision other)
    {
        if(hit == false && other.gameObject.CompareTag("Player"))
        {
            // The hit flag lets each swing object knock out the duck only once.
            hit = true;
            var distance = Vector3.Distance(RunningBeginnerTraining.DuckControl.instance.rigidbody.position,
                transform.position);
            if (distance < 10)
            {
                // The shake falls off linearly: 4 units away gives power 0.6, and there is none at
                // 10 or more.
                var power = (10 - distance) / 10;
                CameraShaker.Shake().SetPower(power).SetRotationPower(0).SetDuration(.1f);
                RumbleManager.Regular();
            }
            var contactPoints = new UnityEngine.ContactPoint[other.contactCount];
            other.GetContacts(contactPoints);
            var direction = new Vector3(8, 0, 0);
            // DieDelay gets a direction of 8 sideways toward the swing's travel and 7.5 up, with a
            // half-second delay.
            if(speed < 0) direction.x *= -1;
            direction.y = 7.5f;
            RunningBeginnerTraining.DuckControl.instance.DieDelay(.5f, direction);
            SFX.PlayClip(hitSound, false);
        }
    }

    private void FixedUpdate()
    {
        transform.eulerAngles += new Vector3(0, 0, 1) * (speed * Time.fixedDeltaTime);
        shadow.eulerAngles = Vector3.right * 90;
        // Euler Z lies in 0–360, so this fires near the bottom of the arc, once per swing, after
        // RotationLimitHit re-arms the flag.
        if (transform.eulerAngles.z.Abs() < 15 && readyToPlaySwingSound)
        {
            var clip = SFX.PlayClipOnObject(swingSound, gameObject, 20);
            clip.pitch = UnityEngine.Random.Range(.9f, 1.1f);
            readyToPlaySwingSound = false;
        }
    }

    private void Update()
    {
        HandleSpeedChange();
    }

    private void HandleSpeedChange()
    {
        float zAngle = gameObject.transform.rotation.eulerAngles.z;
        // Euler Z lies in 0–360, so a negative minHeight is compared as 360 + minHeight; the flag
        // stops the limit handling from restarting until the angle drops back below maxHeight.
        if (zAngle > maxHeight && zAngle < 360 + minHeight && !rotationSpeedAdjust)
        {
            RotationLimitHit(zAngle);
        }
        else if (zAngle < maxHeight)
        {
            rotationSpeedAdjust = false;
            if ((speed > 1 && slamLeft) || (speed < 1 && slamRight))
            {
                speed += maxSpeed * 2.5f * Time.deltaTime * Mathf.Sign(speed);
            }
        }
    }

    private void RotationLimitHit(float zAngle)
    {
        rotationSpeedAdjust = true;
        readyToPlaySwingSound = true;
        float targetSpeed = zAngle < 180 ? -maxSpeed : maxSpeed;
        float currentSpeed = speed;
        // Both phases last 70 / maxSpeed seconds, so 0.5 s each at a maxSpeed of 140.
        float reachedZero = 70 / maxSpeed;
        float reachedMaxSpeed = 70 / maxSpeed;
        float wait = 0;
        if (zAngle < 180 && slamLeft || zAngle >= 180 && slamRight)
        {
            // A slam stops almost at once (0.01 s) and holds for 0.5 s before swinging back.
            Slam();
            reachedZero = .01f;
            wait = .5f;
        }
        
        Co.Animate(reachedZero, f => { speed = f.Lerp(currentSpeed, 0); }, Co.Ease.In).
            Wait(wait).
            Animate(reachedMaxSpeed, f => { speed = f.Lerp(0, targetSpeed); }, Co.Ease.Out);
    }

    private void Slam()
    {
        var distance = Vector3.Distance(
            DuckMovementRunningBeginner.instance.rigidbody.transform.position, gameObject.transform.position + gameObject.transform.up * 3);
        if (distance < 10)
        {
            // The shake scales with closeness to a point 3 units along the swing's up axis: 4
            // units away gives strength 0.6, power 0.3, intensity 0.12 and a length of 0.6 s.
            var strength = 1 - distance / 10;
            var power = .5f * strength;
            var shakeIntensity = .2f * strength;
            var length = 1f * strength;
            CameraShaker.Shake().SetSettings(false, shakeIntensity, 20, power, length);
        }
    }
}
