/*
 * Base for objects floating in the swimming game. It registers with SwimmingBeginner in Start if
 * active, and on each physics step it eases its z velocity toward a river speed set by difficulty
 * unless a subclass handles that. It asks to be removed once less than 30 units ahead of the
 * camera and destroys itself once more than 10 units behind. OnDestroy reports removal again while
 * the game is playing, and RemoveObject ignores the repeats.
 */
using SwimmingBeginnerTraining;
using UnityEngine;
using Mivoza;

public class WaterObject : MonoBehaviour
{
    internal bool shrunk;
    internal bool chucked;
    protected float waterSpeed;
    protected Transform duckTransform;
    internal Rigidbody rigidbody;
    private Vector3 riverSpeedSmooth;

    public bool vitalPosition;

    protected virtual bool handleOwnRiverSpeed => false;

    protected virtual void Awake()
    {
        rigidbody = gameObject.GetComponent<Rigidbody>();
    }

    protected virtual void Start()
    {
        duckTransform = DuckControl.instance.rigidbody.transform;

        if (gameObject.activeSelf)
        {
            SwimmingBeginner.instance.AddObject(this);
        }
    }

    public void AddForce(Vector3 force, Vector3 contactPoint)
    {
        rigidbody.AddForceAtPosition(force, contactPoint, ForceMode.VelocityChange);
    }

    protected virtual void FixedUpdate()
    {
        // A scaledDifficulty of 0 gives -10 along z, and 1 gives -50.
        waterSpeed = SwimmingBeginner.instance.scaledDifficulty.Lerp(-10, -50);

        if (!handleOwnRiverSpeed)
        {
            var originalVelocity = rigidbody.velocity;
            var newVelocity = originalVelocity.WithZ(waterSpeed);

            // Smooth time 1 and max speed 999 ease z toward the river speed over about a second
            // while keeping x and y; riverSpeedSmooth carries the damping state between steps.
            var smoothedVelocity = Vector3.SmoothDamp(originalVelocity, newVelocity, ref riverSpeedSmooth, 1,
                999, Time.fixedDeltaTime);

            // The smoothed velocity is computed every step but only applied while game speed is
            // on.
            if (SwimmingBeginner.instance.useGameSpeed)
            {
                rigidbody.velocity = smoothedVelocity;
            }
        }

        // A positive difference above -30 means the object is less than 30 units ahead of the
        // camera, so it no longer counts toward the current group.
        if (CameraFinder.main.transform.position.z - transform.position.z > -30)
        {
            SwimmingBeginner.instance.RemoveObject(this);
        }

        if (CameraFinder.main.transform.position.z - transform.position.z > 10)
        {
            Destroy(gameObject);
        }
    }

    public void OnDestroy()
    {
        if (SwimmingBeginner.instance && SwimmingBeginner.instance.playing)
        {
            SwimmingBeginner.instance.RemoveObject(this);
        }
    }
}
