using UnityEngine;

namespace Highlighters
{
    /// <summary>
    /// Controls the Highlight's on/off state when reaches a trigger
    /// </summary>
    public class SimpleActivation : TriggerWrapper
    {

        // Start is called before the first frame update
        void Start()
        {
            // The highlight stays off until triggering begins.
            DisableHighlighter();
        }

        /// <summary>
        /// The highlight is on only while the trigger reports an active triggering state.
        /// </summary>
        protected override void TriggeringStarted()
        {
            EnableHighlighter();
        }

        protected override void TriggeringEnded()
        {
            DisableHighlighter();
        }

        private void EnableHighlighter()
        {
            if (!highlighter.enabled)
            {
                highlighter.enabled = true;
            }

        }


        private void DisableHighlighter()
        {
            highlighter.enabled = false;
        }

    }
}
