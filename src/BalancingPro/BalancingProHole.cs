/*
 * Ends the run through the game's hole handler when a Player-tagged collider enters this trigger.
 */
using UnityEngine;
using Mivoza;

namespace BalancingPro
{
    public class BalancingProHole : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("Player"))
                BalancingProTrainingGame.childInstance.FallIntoHole();
        }
    }
}
