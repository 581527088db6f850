/*
 * Calls the duck's SpeedBoost with speedMultiplier and a fixed 2.0 whenever a Player-tagged
 * collider enters this trigger.
 */
using UnityEngine;

namespace BalancingPro
{
    public class BalancingProSpeedBoost : MonoBehaviour
    {
        public float speedMultiplier = 2.0f;

        public void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("Player"))
            {
                BalancingProDuck.instance.SpeedBoost(speedMultiplier, 2.0f);
            }
        }
    }
}
