/*
 * Moves an object back and forth along a list of waypoints at speed × speedMultiplier each physics
 * step, reversing at either end and pausing after sharp reversals. Init must run first, and until
 * then FixedUpdate does nothing. Kill turns the object into a falling, shrinking, spinning physics
 * body.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using static ClimbingPro.DuckControl;
using static Mivoza.ExtensionMethods;
using static Mivoza.CollisionHelper;

public class PathFollow : MonoBehaviour
{
    protected float speedMultiplier = 1;

    protected bool initialised;
    internal bool behind;
    
    protected List<Vector3> path;

    [FormerlySerializedAs("incrementer")] public int direction = 1;
    public float speed;
    private float adjustedSpeed => speedMultiplier * speed;
    
    protected int currentLocation = 0;
    protected int nextLocation = 1;
    
    protected bool fall = false;

    Vector3 offset;
    Vector3 position => transform.position + offset;

    Rigidbody rigidbody;
    
    public virtual void Init(List<Vector3> path, float speed)
    {
        rigidbody = GetComponent<Rigidbody>();
        initialised = true;
        this.path = path;
        this.speed = speed;

        currentLocation = 0;
        nextLocation = 1;

        // offset ties a reference point to path[0], and waypoint distances are measured from that
        // point, not from the transform.
        offset = path[0] - transform.position;

        // With more than two points the first target is random in 1..Count-2, for example 1 to 3
        // for five points.
        if (path.Count > 2) nextLocation = Random.Range(1, path.Count - 1);

        var z = transform.position.z;
        transform.position = path[currentLocation].WithZ(z) - offset;
    }

    protected Vector3 movement;

    public virtual void FixedUpdate()
    {
        if (!initialised || fall) return;

        print(nextLocation + " " + currentLocation + " " + path.Count);
        var normal = (path[nextLocation] - path[currentLocation]).normalized.WithZ(0);
        var dist1 = Vector3.Distance(path[currentLocation], path[nextLocation]);
        var dist2 = Vector3.Distance(position, path[currentLocation]);
        movement = normal * (Time.fixedDeltaTime * adjustedSpeed);

        // Passing a waypoint is detected as overshoot, when the distance from the current point
        // exceeds the segment length, e.g. 4.1 on a 4 unit segment.
        if (dist2 > dist1)
        {
            HitPoint();
            return;
        }

        transform.position += movement;
    }

    protected virtual void HitPoint()
    {
        Vector3 oldMovementDirection = default;
        if(this is not Spider) oldMovementDirection = (path[nextLocation] - path[currentLocation]).normalized.WithZ(0);
        currentLocation = nextLocation;

        // This is a ping-pong. With four points, reaching index 3 while moving forward sets
        // direction to -1, so the next target is 2.
        if (currentLocation + direction >= path.Count) direction = -1;
        if (currentLocation + direction < 0) direction = 1;

        nextLocation += direction;

        if (this is not Spider)
        {
            Vector3 newMovementDirection = (path[nextLocation] - path[currentLocation]).normalized.WithZ(0);

            // A near-reversal of 170° or more stops the object, and after 1 s speedMultiplier is
            // animated back over 0.5 s.
            if (Mathf.DeltaAngle(oldMovementDirection.ToAngle(), newMovementDirection.ToAngle()).Abs() >= 170)
            {
                speedMultiplier = 0;
                Mivoza.Co.Wait(1).Then(() => speedMultiplier = 0).Animate(0.5f, f => speedMultiplier = f);
            }
        }
        
        // Runs the step again on the new segment, so this physics tick still moves the object.
        FixedUpdate();
    }

    private void OnDrawGizmosSelected()
    {
        if (path == null || path.Count == 0) return;

        foreach (var point in path)
        {
            Gizmos.DrawWireSphere(point, 0.5f);
        }
    }

    public virtual void Kill()
    {
        initialised = true;
        fall = true;
        
        rigidbody.isKinematic = false;
        rigidbody.useGravity = true;
        // An impulse of 15 along forward, with the sign set by behind. fall makes FixedUpdate
        // ignore the path from now on.
        rigidbody.AddForce(transform.forward * 15f * (behind ? 1 : -1), ForceMode.Impulse);
        GetComponent<BoxCollider>().isTrigger = false;
        Mivoza.Co.Animate(1, f => transform.SetScaleXYZ(1 - f));
        
        var speed = Random.Range(350, 500);
        Mivoza.Co.Animate(1, f => transform.Rotate(Vector3.up, speed * Time.deltaTime));
    }
}
