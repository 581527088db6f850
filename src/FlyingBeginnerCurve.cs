/*
 * Exposes its Curve through a static instance and converts the duck's nearest point on that curve
 * into arc length left to the end.
 */
using UnityEngine;

public class FlyingBeginnerCurve : MonoBehaviour
{
    public static FlyingBeginnerCurve instance;
    internal Curve curve;

    void Awake()
    {
        instance = this;
        curve = GetComponent<Curve>();
    }

    public float GetDistanceFromEnd()
    {
        var duckPos = FlyingBeginner.FlyingBeginnerMovement.instance.duckAvatar.transform.position;
        // One minus the closest normalised position is the fraction remaining; for example, 0.25
        // along a 200-unit curve gives 150.
        var distanceFromStart = 1-curve.GetClosestNormalisedDistance(duckPos, false);

        return distanceFromStart * curve.length;
    }
}
