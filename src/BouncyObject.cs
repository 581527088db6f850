/*
 * Makes a rigidbody float and bob on a water line, bounce off whatever it hits, and optionally
 * shrink away and be destroyed. Awake and Start give the object a random orientation and spin.
 * Update moves the water line with a sine wave, and FixedUpdate applies a buoyancy force against
 * that line. Drag switches between underwater and air values only when the body crosses the line.
 * The shrunk flag, which Shrink sets and the base class declares, makes later fixed steps zero the
 * vertical velocity instead of applying buoyancy.
 */
using System;
using Mivoza;
using UnityEngine;
using Co = Mivoza.Co;
using static Mivoza.Co;
using Random = UnityEngine.Random;

public class BouncyObject : WaterObject
{
    /// <summary>
    /// How long, in seconds, a launch from AddYVelocity blocks further launches.
    /// </summary>
    public float flyingSafetyLength;
    public float impactForce = 1f;
    public bool isGolden;
    public Material goldenGlow;

    [Header("Buoyancy")]
    public float underwaterDrag = 3f;
    public float underwaterAngularDrag = 1f;
    public float airDrag = 0f;
    public float airAngularDrag = 0.05f;
    public float floatingPower = 15f;
    public float waterHeight = 0f;
    public float bobbingFrequency = 3f;
    public float bobbingSize = 0.05f;
    internal bool underwater;

    /// <summary>
    /// Level captured from waterHeight in Awake; each frame Update overwrites waterHeight as this
    /// value plus the bobbing offset, so runtime edits to waterHeight do not last.
    /// </summary>
    float originalWaterLevel;
    [Header("Random Rotation Lock")]
    public bool lockX;
    public bool lockY, lockZ;
    /// <summary>
    /// Set by AddYVelocity and cleared in FixedUpdate once flyingSafetyTime counts down to zero.
    /// </summary>
    internal bool flyingSafety;
    float flyingSafetyTime;
    protected override void Awake()
    {
        base.Awake();
        flyingSafety = false;

        originalWaterLevel = waterHeight;

        // A locked axis keeps its authored angle and the others are randomised; with the integer
        // overload each axis gets a whole degree from -180 to 179.
        var startingRot = transform.eulerAngles;
        var rot = new Vector3(Random.Range(-180, 180), Random.Range(-180, 180), Random.Range(-180, 180));

        if (lockX) rot.x = startingRot.x;
        if (lockY) rot.y = startingRot.y;
        if (lockZ) rot.z = startingRot.z;

        if (isGolden) GetComponentInChildren<Renderer>().material = goldenGlow;
        transform.eulerAngles = rot;
    }
    protected override void Start()
    {
        base.Start();
        var startingRot = rigidbody.angularVelocity;
        // Integer Random.Range excludes its maximum, so each unlocked axis starts spinning at
        // either -1 or 0.
        var rot = new Vector3(Random.Range(-1, 1), Random.Range(-1, 1), Random.Range(-1, 1));

        if (lockX) rot.x = startingRot.x;
        if (lockY) rot.y = startingRot.y;
        if (lockZ) rot.z = startingRot.z;

        rigidbody.angularVelocity = rot;
    }

    private void Update()
    {
        // Adding the z position shifts the phase, so objects at different depths bob out of step;
        // with bobbingSize 0.05 the water line moves between 0.05 below and 0.05 above
        // originalWaterLevel.
        var bobbingAmount = Mathf.Sin((Time.time + rigidbody.transform.position.z) * bobbingFrequency) * bobbingSize;
        waterHeight = originalWaterLevel + bobbingAmount;
    }
    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        if (flyingSafety)
        {
            // Counts down in fixed steps, so the block on launches lasts flyingSafetyLength
            // seconds of physics time.
            flyingSafetyTime -= Time.fixedDeltaTime;
            if (flyingSafetyTime <= 0) flyingSafety = false;
        }

        HandleYVelocity();
    }

    public void AddImpactForce(Vector3 force, Vector3 contactPoint)
    {
        // The impulse grows with the game's camera speed; at cameraSpeed 3 it is applied unscaled.
        rigidbody.AddForceAtPosition(force * SwimmingBeginner.instance.cameraSpeed / 3, contactPoint, ForceMode.Impulse);
    }
    public void AddYVelocity(float force)
    {
        // Ignores repeat launches until the previous one's timer has run out.
        if (flyingSafety) return;

        flyingSafetyTime = flyingSafetyLength;
        flyingSafety = true;
        rigidbody.AddForceAtPosition(Vector3.up * force, transform.position, ForceMode.VelocityChange);
    }
    [Header("SFX")]
    public AudioClip audioClip;
    public virtual void OnCollisionEnter(Collision collision)
    {
        // Only the first contact point is used for the normal and for where the force is applied.
        Vector3 normal = collision.GetContact(0).normal;
        
        if (audioClip)PlayClip(audioClip, gameObject);
        if (collision.gameObject.CompareTag("Player"))
        {
            // The duck is pushed opposite the contact normal, scaled by impactForce, while this
            // object gets the unscaled normal.
            SwimmingBeginnerTraining.DuckControl.instance.AddImpactForce(-normal * impactForce);
            AddImpactForce(normal, collision.GetContact(0).point);
        }
        else if (collision.rigidbody)
        {
            AddImpactForce(normal * rigidbody.mass.Min(1), collision.GetContact(0).point);
        }
        else AddImpactForce(normal, collision.GetContact(0).point);
    }

    void HandleYVelocity()
    {
        if (shrunk)
        {
            rigidbody.velocity = rigidbody.velocity.WithY(0);
            return;
        }
        // Negative depth means the body is below the water line, and the upward force grows
        // linearly with how far: at depth -0.2 and floatingPower 15 the force is 3.
        var depth = rigidbody.position.y - waterHeight;
        if (depth < 0)
        {
            var force = Vector3.up * (floatingPower * depth.Abs());
            rigidbody.AddForceAtPosition(force, rigidbody.transform.position, ForceMode.Force);

            // The underwater flag keeps the drag values from being rewritten on every fixed step;
            // they change only on a crossing.
            if (!underwater)
            {
                underwater = true;
                SwitchState(underwater);
            }
        }
        else if (underwater)
        {
            underwater = false;
            SwitchState(underwater);
        }

    }
    void SwitchState(bool isUnderwater)
    {
        rigidbody.drag = isUnderwater ? underwaterDrag : airDrag;
        rigidbody.angularDrag = isUnderwater ? underwaterAngularDrag : airAngularDrag;
    }
    public void Shrink()
    {
        if (shrunk) return;
        shrunk = true;

        // Clears only the Y position freeze, so the object can sink while other constraints stay
        // as they are.
        rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionY;

        var originalScale = transform.localScale;

        // Over 1.5 seconds the scale is interpolated toward zero and the height toward -0.5, then
        // the GameObject is destroyed.
        Co.AnimateFixed(1.5f, (f) =>
        {
            var x = Lerp(f, originalScale.x, 0);
            var y = Lerp(f, originalScale.y, 0);
            var z = Lerp(f, originalScale.z, 0);
            transform.localScale = new Vector3(x, y, z);

            var pos = transform.position;
            transform.position = Lerp(f, pos, new Vector3(pos.x, -0.5f, pos.z));
        }, Co.Ease.InSoft).Then(() => Destroy(gameObject));
    }

    public static void PlayClip(AudioClip clip, GameObject gameObject, float maxVolume = 1f)
    {
        // Volume fades with distance from the camera centre between 23 and 5 units, up to
        // maxVolume, pitch varies by up to 10 percent, and the viewport x position (0 to 1) is
        // mapped to a stereo pan from -1 to 1.
        SFX.PlayClip(new SFX.Clip()
        {
            clip = clip,
            volume = SFX.DistanceToCameraCentre(gameObject).InverseLerp(23, 5).Lerp(0, maxVolume),
            pitch = Random.Range(0.9f, 1.1f),
            pan = (CameraFinder.main.WorldToViewportPoint(gameObject.transform.position).x).Lerp(-1, 1)
        });
    }
}
