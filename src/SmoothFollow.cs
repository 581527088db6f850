/*
 * Moves this object smoothly toward the average position of several targets plus a fixed offset,
 * at a fixed rotation; SetCamera records the current framing as that offset and angle, and
 * MoveCamera snaps to it without smoothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SmoothFollow : MonoBehaviour
{
    public List<Transform> targetPositions;
    public Vector3 offset;
    public Vector3 eulerAngle;
    public float smoothDampSpeed = 0.5f;

    Vector3 smooth;

    // Update is called once per frame
    void Update()
    {
        transform.position = Vector3.SmoothDamp(transform.position, CalculateMidPoint(targetPositions) + offset, ref smooth, smoothDampSpeed);
        transform.eulerAngles = eulerAngle;
    }

    Vector3 CalculateMidPoint(List<Transform> positions)
    {
        // Sums the target positions and divides by their count, giving their centroid.
        return positions.Aggregate(new Vector3(), (current, position) => current + position.position) / positions.Count;
    }
    public void MoveCamera()
    {
        transform.position = CalculateMidPoint(targetPositions) + offset;
        transform.eulerAngles = eulerAngle;
    }
    public void SetCamera()
    {
        Vector3 midPoint = CalculateMidPoint(targetPositions);
        // Storing the offset from the current midpoint lets Update and MoveCamera reproduce this
        // exact framing later.
        offset = transform.position - midPoint;
        eulerAngle = transform.eulerAngles;
    }


}
