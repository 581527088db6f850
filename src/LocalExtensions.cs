/*
 * Maps a world-space direction to one of six camera-relative compass directions used by duck
 * animation, as an extension method on Vector3.
 */
using Mivoza;
using UnityEngine;
public static class LocalExtensions
{
    public static DuckAnimation.Direction GetDirection(this Vector3 direction, float northSouthBias = 2)
    {
        // Moves the vector into the main camera's frame and flattens it to the horizontal plane.
        // The original length is read before the assignment and reapplied, so only the heading
        // changes. A vertical-only input flattens to zero and falls through to SouthEast.
        direction = CameraFinder.main.transform.InverseTransformDirection(direction).WithY(0).normalized * direction.magnitude;
        // With the default bias of 2, z=3, x=1 gives North (3 > 2), while z=1, x=1 falls through
        // to NorthEast (1 > 0.1).
        if (direction.z > direction.x.Abs() * northSouthBias)
        {
            return DuckAnimation.Direction.North;
        }
        if (direction.z < direction.x.Abs() * -northSouthBias)
        {
            return DuckAnimation.Direction.South;
        }
        if (direction.z > 0.1f * direction.x.Abs())
        {
            if (direction.x >= 0f)
            {
                return DuckAnimation.Direction.NorthEast;
            }
            return DuckAnimation.Direction.NorthWest;
        }
        if (direction.x >= 0f)
        {
            return DuckAnimation.Direction.SouthEast;
        }
        return DuckAnimation.Direction.SouthWest;
    }
}
