/*
 * Reports an obstacle hit at the first contact point when the player collides with it.
 */
using UnityEngine;
using Mivoza;

namespace BalancingPro
{
    public class BalancingProObstacle : MonoBehaviour
    {
        public void OnCollisionEnter(Collision other)
        {
            if(other.gameObject.CompareTag("Player"))
                Co.WaitOneFrame().Then(() => {
                    if(!GetComponentInParent<BalancingProRailPiece>() || !BalancingProDuck.instance.OnRail())
                        BalancingProTrainingGame.childInstance.ObstacleHit(other.GetContact(0).point);
                });
        }
    }
}
