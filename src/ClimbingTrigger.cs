/*
 * Marks a climbable stretch of race track with a bottom box trigger on this object and an upper
 * child trigger. RefreshChildren rebuilds the upper trigger, and the class runs in edit mode so
 * its gizmos draw in the editor. At runtime Start finds the upper trigger and subscribes
 * OnTopTriggerEnter. A RaceDuck entering the bottom trigger gets both points projected onto its
 * race track curve and shifted by its offset, then passed to ClimbToPoint; entering the top calls
 * PrepareToFinishClimbing.
 */
using System.Linq;
using UnityEngine;
using Mivoza;

[ExecuteInEditMode]
public class ClimbingTrigger : MonoBehaviour
{
    public bool transitionsToDifferentCurve;
    public Curve transitionCurve;
    public ParticleSystem rockParticles;
    public Color rockColour;
    public Transform topTrigger;
    public Vector3 topTriggerPosition;
    public bool snapToCurve = true;

    void RefreshChildren()
    {
        // DestroyImmediate works in edit mode; every child is removed, not only the previous upper
        // trigger.
        while (transform.childCount > 0)
            DestroyImmediate(transform.GetChild(0).gameObject);

        topTrigger = new GameObject("Climbing Trigger Upper").transform;
        topTrigger.parent = transform;
        topTrigger.transform.localPosition = topTriggerPosition;
        var collider = topTrigger.gameObject.AddComponent<BoxCollider>();
        // Only the size is copied from this object's box; the center stays at its default.
        collider.size = GetComponent<BoxCollider>().size;
        collider.isTrigger = true;
    }

    // Start is called before the first frame update
    void Start()
    {
        if (Application.isPlaying)
        {
            // The upper trigger is the first child BoxCollider not on this object; First throws if
            // there is none.
            topTrigger = GetComponentsInChildren<BoxCollider>().First(t=>t.gameObject != gameObject).transform;
            topTrigger.gameObject.OnTriggerEnter(OnTopTriggerEnter);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Keeps the curve whose closest point is nearest. closestPoint starts huge, so the first curve
    /// always replaces it. The curves array must be non-empty because of curves[0], and the
    /// transform ends up on that point with the curve's rotation there.
    /// </summary>
    void SnapToCurve(Curve[] curves, Transform transform, out Curve closestCurve)
    {
        Vector3 closestPoint = Vector3.one * float.MaxValue;
        Quaternion closestRotation = Quaternion.identity;
        closestCurve = curves[0];

        foreach (var curve in curves)
        {
            var point = curve.GetClosestPoint(transform.position);
            if (Vector3.Distance(transform.position, point) < Vector3.Distance(transform.position, closestPoint))
            {
                closestPoint = point;
                closestRotation = curve.EvaluateRotation(curve.GetClosestNormalisedDistance(closestPoint));
                closestCurve = curve;
            }
        }

        transform.position = closestPoint;
        transform.rotation = closestRotation;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;

        // Each box is drawn in its trigger's local space so it follows rotation and scale; the
        // matrix is reset before the world-space labels and lines.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(GetComponent<BoxCollider>().center, GetComponent<BoxCollider>().size);

        Gizmos.matrix = topTrigger.localToWorldMatrix;
        Gizmos.DrawWireCube(topTrigger.GetComponent<BoxCollider>().center, topTrigger.GetComponent<BoxCollider>().size);
        Gizmos.matrix = Matrix4x4.identity;
        GizmosExtensions.DrawLabel("Climbing point (bottom)", transform.position, 16, "white");
        GizmosExtensions.DrawLabel("Climbing point (top)", topTrigger.position, 16, "white");

        // Four lines at offsets ±0.5 and ±1.5 along each trigger's forward axis connect the bottom
        // to the top.
        DrawLine(-1.5f);
        DrawLine(-0.5f);
        DrawLine(0.5f);
        DrawLine(1.5f);
    }

    void DrawLine(float offset)
    {
        Gizmos.DrawLine(transform.position + transform.rotation * Vector3.forward * offset, topTrigger.position + topTrigger.rotation * Vector3.forward * offset);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.transform.GetComponentInParent<RaceDuck>(out RaceDuck raceDuck))
        {
            // The duck's own raceTrackCurve and offset are used, so each duck climbs along its own
            // sideways position.
            Vector3 bottomPosition = GetPosition(raceDuck.offset, raceDuck.raceTrackCurve, transform);
            Vector3 topPosition = GetPosition(raceDuck.offset, raceDuck.raceTrackCurve, topTrigger);
            raceDuck.ClimbToPoint(topPosition, bottomPosition, this);
        }
    }

    public void ReleaseRockParticles(Vector3 position)
    {
        rockParticles.GetComponent<Renderer>().material.SetColor("_Color", rockColour);
        rockParticles.transform.position = position;
        rockParticles.Play();
    }

    Vector3 GetPosition(float offset, Curve curve, Transform triggerTransform)
    {
        // Projects the trigger onto the curve, takes the point and rotation there, and moves along
        // the rotated forward axis by offset. For example, offset 0.5 puts the point half a unit
        // from the curve line.
        var normalisedDistance = curve.GetClosestNormalisedDistance(triggerTransform.position);
        var rotation = curve.EvaluateRotation(normalisedDistance);
        return curve.Evaluate(normalisedDistance) + rotation * Vector3.forward * offset;
    }

    void OnTopTriggerEnter(Collider other)
    {
        if (other.transform.GetComponentInParent<RaceDuck>(out RaceDuck raceDuck))
        {
            raceDuck.PrepareToFinishClimbing();
        }
    }
}
