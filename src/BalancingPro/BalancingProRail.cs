/*
 * Builds one grind path from all child rail pieces and puts the duck on this rail when any piece's
 * colliders are touched. Start merges each piece's points into world space, lowers them by 0.1 and
 * sorts them by x. GetGrindDirection aims the duck 0.7 above the first point ahead of it in x, and
 * returns zero once the duck is past the last point, which UpdateOnRail treats as the end of the
 * rail.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;

namespace BalancingPro
{
    public class BalancingProRail : MonoBehaviour
    {
        List<Vector3> path;

        private void Start()
        {
            path = new List<Vector3>();

            GetComponentsInChildren<BalancingProRailPiece>().ForEach(piece =>
            {
                // Only the piece's position is added; its rotation and scale do not move the
                // points.
                path.AddRange(piece.localPath.Select(point => point + piece.transform.position));
                piece.Initialise(OnRailEnter);
            });


            path = path.Select(point => point - Vector3.up * 0.1f).OrderBy(point => point.x).ToList();
        }

        public Vector3 GetGrindDirection()
        {
            // Past or level with the last point in x, zero tells the duck to leave.
            if (path[path.Count - 1].x <= BalancingProDuck.instance.duckRb.position.x)
                return Vector3.zero;

            // The check above guarantees that at least one point lies ahead, so the index is
            // found.
            int pointIndex = path.FindIndex(point => point.x > BalancingProDuck.instance.duckRb.position.x);
            Vector3 direction = (path[pointIndex] + Vector3.up * 0.7f - BalancingProDuck.instance.duckRb.position).normalized;

            return direction;
        }

        void OnRailEnter()
        {
            BalancingProDuck.instance.MoveOntoRail(this);
        }
    }
}
