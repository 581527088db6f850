/*
 * Launches the duck when a Player-tagged collider enters this trigger; bigJump wins over
 * smallJump, and with neither set a regular jump runs.
 */
using UnityEngine;

namespace BalancingPro
{
    public class BalancingProJumpTrigger : MonoBehaviour
    {
        public bool bigJump;
        public bool smallJump;

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("Player"))
            {
                if (bigJump)
                    BalancingProDuck.instance.BigJump();
                else if (smallJump)
                    BalancingProDuck.instance.SmallJump();
                else
                    BalancingProDuck.instance.RegularJump();
            }
        }
    }
}
