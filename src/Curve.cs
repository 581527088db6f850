/*
 * Stores a path as a list of Bezier segments whose points are relative to this object's position,
 * and samples the path by distance. A normalised value from 0 to 1 is scaled by the summed segment
 * lengths, and the segments are walked until that distance falls inside one of them.
 * GetClosestNormalisedDistance inverts this with a coarse-to-fine search over Evaluate, and
 * GetClosestPoint feeds its result back through Evaluate. The remaining methods edit the segment
 * list, derive rotations from tangents or build an offset copy; ProcessUpdate re-links each
 * segment's start to the previous segment's end after edits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;
using Mivoza;
using Debug = UnityEngine.Debug;


public class Curve : MonoBehaviour
{
    public CurveContainer curveContainer;

    public string dataString;

    [Serializable]
    public class CurveContainer
    {
        public List<BezierCurve> bezierCurves = new List<BezierCurve>()
        {
            new BezierCurve(Vector3.zero, Vector3.right, (Vector3) Vector2.one / 2)
        };
    }

    public float length => curveContainer.bezierCurves.Sum(b => b.length);

    /// <summary>
    /// Segments are copied first, so shifting them leaves this curve's own segments untouched. Each
    /// point moves along the forward axis of its rotation, and the middle point uses the halfway
    /// blend of both rotations. With distance 2 and identity rotations, every point shifts 2 along
    /// z.
    /// </summary>
    public CurveContainer GetOffsetCurveContainer(float distance)
    {
        List<BezierCurve> newCurves = new List<BezierCurve>();

        foreach (var curve in curveContainer.bezierCurves)
        {
            newCurves.Add(new BezierCurve(curve.startPosition, curve.endPosition, curve.anchorPosition)
            {
                startRotation = curve.startRotation,
                endRotation = curve.endRotation,
            });
        }

        var newContainer = new CurveContainer()
        {
            bezierCurves = newCurves,
        };
        
        foreach (var curve in newContainer.bezierCurves)
        {
            curve.startPosition += curve.startRotation * Vector3.forward * distance;
            curve.anchorPosition += Quaternion.Lerp(curve.startRotation, curve.endRotation, 0.5f) * Vector3.forward * distance;
            curve.endPosition += curve.endRotation * Vector3.forward * distance;
        }

        return newContainer;
    }

    public bool initialised = false;

    internal bool editingRotation;

    internal BezierCurve selectedCurve;

    public Vector3 GetClosestPoint(Vector3 point, CurveContainer curveContainer)
    {
        return Evaluate(GetClosestNormalisedDistance(point, curveContainer));
    }

    public Vector3 GetClosestPoint(Vector3 point)
    {
        return GetClosestPoint(point, curveContainer);
    }

    public float GetClosestNormalisedDistance(Vector3 point, bool ignoreVertical = false)
    {
        return GetClosestNormalisedDistance(point, curveContainer, ignoreVertical);
    }

    public float GetClosestNormalisedDistance(Vector3 point, CurveContainer curveContainer, bool ignoreVertical = false)
    {
        // The search runs in three passes. First it takes 20 samples at steps of 0.05 across 0 to
        // 1. Then it searches ±0.025 around the best sample at steps of 0.0025, and finally
        // ±0.00125 at steps of 0.000125. That is roughly 60 Evaluate calls, and each call re-sums
        // every segment length.
        float step = 0.05f;

        float closestI = 0;
        float closestDist = float.MaxValue;

        for (float i = 0; i < 1; i += step)
        {
            var sample = Evaluate(i,curveContainer);

            if (ignoreVertical)
            {
                // With ignoreVertical set, each sample takes the point's height, so only
                // horizontal distance is compared.
                sample.y = point.y;
            }

            var dist = (sample - point).sqrMagnitude;

            if (dist < closestDist)
            {
                closestI = i;
                closestDist = dist;
            }
        }

        closestDist = float.MaxValue;

        float min = (closestI - step / 2f).Max(0);
        float max = (closestI + step / 2f).Min(1);

        for (float i = min; i < max; i += step * step)
        {
            var sample = Evaluate(i,curveContainer);

            if (ignoreVertical)
            {
                sample.y = point.y;
            }

            var dist = (sample - point).sqrMagnitude;

            if (dist < closestDist)
            {
                closestI = i;
                closestDist = dist;
            }
        }

        min = (closestI - step * step / 2f).Max(0);
        max = (closestI + step * step / 2f).Min(1);

        for (float i = min; i < max; i += step * step * step)
        {
            var sample = Evaluate(i,curveContainer);

            if (ignoreVertical)
            {
                sample.y = point.y;
            }

            var dist = (sample - point).sqrMagnitude;

            if (dist < closestDist)
            {
                closestI = i;
                closestDist = dist;
            }
        }

        return closestI;
    }

    public Vector3 Evaluate(float i)
    {
        return Evaluate(i, curveContainer);
    }

    public Vector3 Evaluate(float i, CurveContainer curveContainer)
    {
        // With segments of length 3 and 5, i = 0.5 gives distance 4, which lands 1 unit into the
        // second segment.
        var length = curveContainer.bezierCurves.Sum(c => c.length);

        return EvaluateDistance(i * length, curveContainer);
    }

    public Vector3 EvaluateDistance(float distance)
    {
        return EvaluateDistance(distance, curveContainer);
    }

    public Vector3 EvaluateDistance(float distance, CurveContainer curveContainer)
    {
        // Negative distances clamp to the start. A distance exactly at a segment's end stays in
        // that segment because the test is strictly greater, and a distance past the total returns
        // the last endpoint. An empty list throws from Last.
        distance = distance.Max(0);
        float progress = 0;

        foreach (var c in curveContainer.bezierCurves)
        {
            if (distance > progress + c.length)
            {
                progress += c.length;
                continue;
            }

            // Only the object's position is added; its rotation and scale do not affect sampled
            // points.
            return transform.position + c.EvaluateDistance(distance - progress);
        }

        return transform.position + curveContainer.bezierCurves.Last().Evaluate(1);
    }

    public Quaternion EvaluateRotationAtDistance(float distance)
    {
        return EvaluateRotationAtDistance(distance, curveContainer);
    }

    public enum Type
    {
        Curve2D,
        Curve3D
    }

    public Type type;

    public Quaternion EvaluateRotation(float i)
    {
        return EvaluateRotationAtDistance(i * length, curveContainer);
    }

    public Quaternion EvaluateRotationAtDistance(float distance, CurveContainer curveContainer)
    {
        distance = distance.Max(0);
        float progress = 0;

        foreach (var c in curveContainer.bezierCurves)
        {
            var length = c.length;

            if (distance > progress + length)
            {
                progress += length;
                continue;
            }

            // Rotations come straight from the segments and ignore this object's transform.
            return c.EvaluateRotationAtDistance(distance - progress);
        }

        return curveContainer.bezierCurves.Last().EvaluateRotationAtDistance(curveContainer.bezierCurves.Last().length);
    }

    public void OnDrawGizmos()
    {
        foreach (var c in curveContainer.bezierCurves)
        {
            // Draws ten straight pieces per segment, split by each segment's own parameter rather
            // than by distance.
            int steps = 10;

            for (float i = 0; i < steps; i++)
            {
                var curveOffset = transform.position;

                var p1 = curveOffset + c.Evaluate(i / steps);
                var p2 = curveOffset + c.Evaluate((i + 1) / steps);

                Gizmos.DrawLine(p1, p2);
            }
        }
    }

    public void ResetYPosToZero()
    {
        foreach (var curve in curveContainer.bezierCurves)
        {
            curve.startPosition.y = 0;
            curve.endPosition.y = 0;
            curve.anchorPosition.y = 0;
        }
    }

    public void ZeroZValues()
    {
        foreach (var curve in curveContainer.bezierCurves)
        {
            curve.startPosition.z = 0;
            curve.endPosition.z = 0;
            curve.anchorPosition.z = 0;
        }
    }

    public void AddSegment()
    {
        // Throws on an empty list, because Last needs at least one segment.
        var lastStartPosition = curveContainer.bezierCurves.Last().startPosition;
        var lastEndPosition = curveContainer.bezierCurves.Last().endPosition;
        var lastAnchor = curveContainer.bezierCurves.Last().anchorPosition;
        
        if (type == Type.Curve3D)
        {
            var anchor = lastEndPosition + (lastEndPosition - lastStartPosition);
            var end = lastEndPosition + (lastEndPosition - lastAnchor);
            
            curveContainer.bezierCurves.Add(new BezierCurve(lastEndPosition, anchor, end));
        }
        else
        {
            // In 2D the new segment starts at the old end and ends one unit to its right. Its
            // anchor mirrors the old anchor through the joint so the tangent carries on: an old
            // end of (1,0) and an old anchor of (0.5,0.5) give an anchor of (1.5,-0.5).
            curveContainer.bezierCurves.Add(new BezierCurve(lastEndPosition, lastEndPosition+Vector3.right, lastEndPosition + lastEndPosition - lastAnchor));
        }
        
    }

    public void DeleteSegment()
    {
        // On an empty list, RemoveAt(-1) throws.
        curveContainer.bezierCurves.RemoveAt(curveContainer.bezierCurves.Count - 1);
    }

    public void AutomaticRotations()
    {
        for (int index = 0; index < curveContainer.bezierCurves.Count; index++)
        {
            if (index == 0)
            {
                var direction = curveContainer.bezierCurves[index].Evaluate(0.01f) -
                                curveContainer.bezierCurves[index].Evaluate(0);
                // Crossing the tangent with up gives the horizontal side direction, and the
                // rotation faces that way; a tangent along +x yields +z.
                direction = Vector3.Cross(direction, Vector3.up);
                curveContainer.bezierCurves[index].startRotation = Quaternion.LookRotation(direction);
            }
            else
            {
                // Each later segment takes the previous segment's end rotation, so rotations match
                // at the joints.
                curveContainer.bezierCurves[index].startRotation = curveContainer.bezierCurves[index - 1].endRotation;
            }

            var direction2 = curveContainer.bezierCurves[index].Evaluate(1) -
                            curveContainer.bezierCurves[index].Evaluate(0.99f);
            direction2 = Vector3.Cross(direction2, Vector3.up);
            curveContainer.bezierCurves[index].endRotation = Quaternion.LookRotation(direction2);
        }
    }

    public void ProcessUpdate()
    {
        // The loop reads only the previous segment's end values, which it never changes, so a
        // single pass in index order links the whole chain. The first segment is left as it is.
        for (int index = 0; index < curveContainer.bezierCurves.Count; index++)
        {
            var c = curveContainer.bezierCurves[index];

            if (index > 0)
            {
                c.startPosition = curveContainer.bezierCurves[index - 1].endPosition;
                c.startRotation = curveContainer.bezierCurves[index - 1].endRotation;
            }
        }
    }
}
