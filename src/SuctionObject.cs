/*
 * Pulls anything inside its trigger toward its center on the horizontal plane and swirls it
 * sideways. Two curves, sampled by closeness, set the pull and swirl strength. The player is
 * pushed through DuckControl, and BouncyObject components get a velocity change at their
 * rigidbody. Once an object is within centerSize of the radius, the subclass's HitCenter runs on
 * every physics step it stays there.
 */
using SwimmingBeginnerTraining;
using UnityEngine;
using Mivoza;

public abstract class SuctionObject : WaterObject
{
    public AnimationCurve suctionPowerCurve;
    public AnimationCurve rotationPowerCurve;
    
    [Header("Duck")]
    public float duckSuctionForce;
    public float duckRotationForceMultiplier;
    
    [Header("Water Object")]
    public float objectSuctionForce;
    public float objectRotationMultiplier;
    
    [Tooltip("Percent into the suction zone where we move into the center")]
    public float centerSize = 0.3f;
    
    private float maxDistance;

    protected abstract void HitCenter(Collider other);

    protected override void Awake()
    {
        base.Awake();
        
        // The capsule radius counts as 100% distance, so Awake requires a CapsuleCollider on this
        // object.
        maxDistance = GetComponent<CapsuleCollider>().radius;
    }

    protected void OnTriggerStay(Collider other)
    {
        var distance = Vector3.Distance(other.gameObject.transform.position.WithY(0), transform.position.WithY(0));
        // Fraction of the radius, 0 at the center; it can exceed 1 when the other object's
        // position lies beyond the radius.
        var distancePercent = distance / maxDistance;

        // Curves are sampled with closeness (1 - percent), so an object at 25% of the radius reads
        // them at 0.75.
        var distancePower = suctionPowerCurve.Evaluate(1 - distancePercent);
        var rotationPower = rotationPowerCurve.Evaluate(1 - distancePercent);

        var towardsDirection = (transform.position.WithY(0) - other.gameObject.transform.position.WithY(0));
        // Perpendicular to the pull in the XZ plane, built by mapping (x, z) to (-z, x); a pull of
        // (1, 0, 0) gives (0, 0, 1).
        var clockwiseDirection = new Vector3(-towardsDirection.z, 0, towardsDirection.x);
        
        Vector3 force;
        if (other.gameObject.CompareTag("Player"))
        {
            force = towardsDirection.normalized * duckSuctionForce * distancePower + clockwiseDirection.normalized * duckRotationForceMultiplier * rotationPower;
        }
        else
        {
            force = towardsDirection.normalized * objectSuctionForce * distancePower + clockwiseDirection.normalized * objectRotationMultiplier * rotationPower;
        }

        force.y = 0;

        if (other.gameObject.CompareTag("Player"))
        {
            // distancePower is applied a second time here, so the pull term scales by its square;
            // a curve value of 0.5 quarters the pull.
            DuckControl.instance.AddForce(force * distancePower);
        }
        else if(other.TryGetComponent(out BouncyObject waterObject))
        {
            waterObject.AddForce(force * distancePower, waterObject.rigidbody.transform.position);
        }

        if (distancePercent < centerSize)
        {
            HitCenter(other);
        }
    }
}
