/*
 * Sends a race duck that enters this trigger flying to a landing spot chosen by its flying skill
 * points. The points are scaled to a 0–1 stat. That stat picks a route (one pair of landing-point
 * children, or two pairs when multipleRoutes is set) and a position between the pair's points. The
 * position is then projected onto the route's curve and pushed along the curve's forward direction
 * by the duck's offset. Editor gizmos draw the trigger box, the landing points and fans of rays
 * toward the possible landing spots.
 */
using UnityEngine;
using Mivoza;
using UnityEngine.Events;
using System.Linq;

[ExecuteInEditMode]
public class FlyTrigger : MonoBehaviour
{
    public bool snapToCurve;
    public bool multipleRoutes;

    [HideInInspector]
    public Transform landingPointLower;
    [HideInInspector]
    public Transform landingPointMidLower;
    [HideInInspector]
    public Transform landingPointMidUpper;
    [HideInInspector]
    public Transform landingPointUpper;

    public Curve curve;
    public Curve upperLandingCurve;

    /// <summary>
    /// Destroys every child, including any other object parented here, then creates fresh landing
    /// points at the trigger's origin; the two mid points are only recreated when multipleRoutes is
    /// set.
    /// </summary>
    void RefreshChildren()
    {
        while (transform.childCount > 0)
        {
            // Index 0 each time because each immediate destroy shifts the remaining children down
            // and lowers childCount, which lets the loop end.
            DestroyImmediate(transform.GetChild(0).gameObject);
        }
        landingPointLower = new GameObject("Landing point lower").transform;
        landingPointLower.parent = transform;
        landingPointLower.transform.localPosition = Vector3.zero;

        if (multipleRoutes)
        {
            landingPointMidLower = new GameObject("Landing point mid lower").transform;
            landingPointMidLower.parent = transform;
            landingPointMidLower.transform.localPosition = Vector3.zero;

            landingPointMidUpper = new GameObject("Landing point mid upper").transform;
            landingPointMidUpper.parent = transform;
            landingPointMidUpper.transform.localPosition = Vector3.zero;
        }

        landingPointUpper = new GameObject("Landing point upper").transform;
        landingPointUpper.parent = transform;
        landingPointUpper.transform.localPosition = Vector3.zero;
    }

    void Update()
    {
    }

    /// <summary>
    /// Ratio of drop to horizontal distance from the trigger to the point, positive when the point
    /// is lower; e.g. a point 3 below and 2 away horizontally gives 1.5.
    /// </summary>
    float GetSteepness(Transform landingPoint)
    {
        var relativePoint = landingPoint.position - transform.position;
        var horizontalMag = relativePoint.WithY(0).magnitude;
        return -relativePoint.y / horizontalMag;
    }

    public Vector3 GetLandingPosition(float flyingSkillPoints, float offset)
    {
        // 1000 or more skill points map to 1; e.g. 300 points gives 0.3.
        var flyingStat = Mathf.Min(flyingSkillPoints / 1000f, 1);

        if (multipleRoutes)
        {
            // The lower half of the stat is stretched over the lower route and the upper half over
            // the upper route; e.g. 0.7 becomes 0.4 between the mid upper and upper points on
            // upperLandingCurve.
            if (flyingStat < 0.5f)
            {
                return GetLandingPosition(offset, flyingStat * 2, landingPointLower, landingPointMidLower, curve);
            }
            else
            {
                return GetLandingPosition(offset, flyingStat * 2 - 1, landingPointMidUpper, landingPointUpper, upperLandingCurve);
            }
        }
        else
        {
            return GetLandingPosition(offset, flyingStat, landingPointLower, landingPointUpper, curve);
        }
    }

    Vector3 GetLandingPosition(float offset, float i, Transform lower, Transform upper, Curve curve)
    {
        // i runs from the lower point at 0 to the upper point at 1.
        var landingPoint = ExtensionMethods.Lerp(i, lower.position, upper.position);
        var normalisedDist = curve.GetClosestNormalisedDistance(landingPoint);
        var landingRot = curve.EvaluateRotation(normalisedDist);
        // The offset follows the curve's forward at the nearest point, not the direction toward
        // the landing point.
        return curve.Evaluate(normalisedDist) + landingRot * Vector3.forward * offset;
    }

    /// <summary>
    /// Moves the given transform to the nearest point found across all curves and takes that
    /// curve's rotation there; the first curve is the result unless a later one is closer.
    /// </summary>
    void SnapToCurve(Curve[] curves, Transform transform, out Curve closestCurve)
    {
        // Starts at float.MaxValue so the first curve checked replaces it.
        var closestPoint = Vector3.one * float.MaxValue;
        var newRot = Quaternion.identity;

        closestCurve = curves[0];

        foreach (var curve in curves)
        {
            var point = curve.GetClosestPoint(transform.position);
            if (Vector3.Distance(transform.position, point) < Vector3.Distance(transform.position, closestPoint))
            {
                closestPoint = point;
                newRot = curve.EvaluateRotation(curve.GetClosestNormalisedDistance(closestPoint));
                closestCurve = curve;
            }
        }
        transform.position = closestPoint;
        transform.rotation = newRot;
    }

    void DrawLandingPointGizmos(Transform landingPoint, float idealSteepness)
    {
        // Solid sphere when the point's steepness is within tolerance of the ideal, wire
        // otherwise; ideals below 0.5 get 0.1 and steeper ones 0.2, so ideal 1.5 with steepness
        // 1.6 draws solid.
        if ((GetSteepness(landingPoint) - idealSteepness).Abs() < (idealSteepness < 0.5f ? 0.1f : 0.2f))
        {
            Gizmos.DrawSphere(landingPoint.position, 0.5f);
        }
        else
        {
            Gizmos.DrawWireSphere(landingPoint.position, 0.5f);
        }

        Gizmos.DrawLine(transform.position, landingPoint.position);
    }

    void DrawRayFan(Transform start, Transform end, int segments)
    {
        for (int i = 0; i < segments; i++)
        {
            // i stops at segments minus one, so the fan never reaches the end point; 10 segments
            // draw at 0, 0.1 up to 0.9.
            var p = ExtensionMethods.Lerp(((float)i) / segments, start.position, end.position);
            Gizmos.DrawLine(transform.position, p);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;

        // The box is drawn in local space so it follows the collider's rotation and scale; the
        // matrix is reset before the world-space landing gizmos.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(GetComponent<BoxCollider>().center, GetComponent<BoxCollider>().size);
        GizmosExtensions.DrawLabel("Fly Point", transform.position, 16, "white");

        Gizmos.matrix = Matrix4x4.identity;

        DrawLandingPointGizmos(landingPointLower, 1.5f);
        DrawLandingPointGizmos(landingPointUpper, 0.33f);

        if (multipleRoutes)
        {
            DrawLandingPointGizmos(landingPointMidLower, 0.9f);
            DrawLandingPointGizmos(landingPointMidUpper, 0.9f);

            DrawRayFan(landingPointLower, landingPointMidLower, 10);
            DrawRayFan(landingPointMidUpper, landingPointUpper, 10);
        }
        else
        {
            DrawRayFan(landingPointLower, landingPointUpper, 20);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.transform.GetComponentInParent<RaceDuck>(out var raceDuck))
        {
            var jumpStats = raceDuck.duck.stats.flying.skillPoints;
            // In an intro race a duck with no flying points does not fly.
            if (raceDuck.duck.stats.flying.skillPoints <= 0 && Race.instance.raceSettings.introRace) return;

            // Both calls clamp the same skill points, so the landing position and target curve
            // come from the same route.
            raceDuck.FlyToPoint(GetLandingPosition(jumpStats, raceDuck.offset), GetTargetCurve(jumpStats));

            // Uses the same flying stat and 0.5 split that chose the upper route for the
            // landing.
            if (Tournament.inQualifiers && raceDuck == Race.instance.playerDuck && jumpStats / 1000f >= 0.5f && multipleRoutes)
            {
                Fruitflop.instance.flyingOntoShortcut = true;
                // The flag is cleared once the duck leaves the Flying state.
                Co.WaitUntil(() => raceDuck.state != RaceDuck.State.Flying).Then(() => Fruitflop.instance.flyingOntoShortcut = false);
            }
        }
    }

    Curve GetTargetCurve(float skillPoints)
    {
        // Same clamp and 0.5 split as GetLandingPosition, so the curve matches the chosen landing
        // route.
        var flyingStat = Mathf.Min(skillPoints / 1000f, 1);
        if (multipleRoutes)
        {
            return flyingStat < 0.5f ? curve : upperLandingCurve;
        }
        return curve;
    }
}
