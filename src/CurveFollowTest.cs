/*
 * Places this object on the curve at normalised position i every frame.
 */
using UnityEngine;

public class CurveFollowTest : MonoBehaviour
{
    public Curve curve;

    [Range(0,1)]
    public float i;

    void Start()
    {
        
    }

    void Update()
    {
        transform.position = curve.Evaluate(i);
    }
}
