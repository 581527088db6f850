using UnityEngine;

namespace Highlighters
{
    /// <summary>
    /// Handles the interaction between the Player and the trigger
    /// </summary>
    public class PlayerTriggerEvent : MonoBehaviour
    {

        // Trigger Element that this is going to interact on
        public HighlighterTrigger highlighterTrigger = null;

        [SerializeField]
        private LayerMask volumeLayerMask;

        private void OnTriggerEnter(Collider other)
        {
            // Tests whether the other object's layer bit is set in the mask. For example, layer 8
            // gives 1 << 8 = 256.
            if ((volumeLayerMask & (1 << other.gameObject.layer)) != 0)
            {
                highlighterTrigger.ChangeTriggeringState(true);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // The first matching object to leave turns the trigger off, even if another matching
            // object is still inside.
            if ((volumeLayerMask & (1 << other.gameObject.layer)) != 0)
            {
                highlighterTrigger.ChangeTriggeringState(false);
            }
        }

    }
}
