/*
 * Holds a rail piece's path points as offsets from its position and draws them as green spheres
 * joined by lines. Initialise, called from the rail's Start, hooks each listed collider object so
 * that Player contact calls the given callback.
 */
using System.Collections.Generic;
using Sirenix.Utilities;
using UnityEngine;
using Mivoza;

namespace BalancingPro
{
    public class BalancingProRailPiece : MonoBehaviour
    {
        public List<Vector3> localPath;
        public List<GameObject> railColliders;

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            for (int i = 0; i < localPath.Count; i++)
            {
                Gizmos.DrawWireSphere(localPath[i] + transform.position, 0.1f);

                if (i > 0)
                    Gizmos.DrawLine(localPath[i - 1] + transform.position, localPath[i] + transform.position);
            }
        }

        public void Initialise(System.Action onRailEnter)
        {
            railColliders.ForEach(piece =>
            {
                // Both collision and trigger contact are hooked, so one touch may call the
                // callback more than once; MoveOntoRail keeps the first rail while on one.
                piece.OnCollisionEnter(other =>
                {
                    if (other.gameObject.CompareTag("Player"))
                        onRailEnter();
                });

                piece.OnTriggerEnter(other =>
                {
                    if (other.gameObject.CompareTag("Player"))
                        onRailEnter();
                });
            });
        }
    }
}
