/*
 * Animates the "tap to reveal" bubble by bobbing it above its start position and fading its images
 * and text. Start records the position and leaves bobbing off until FadeIn turns it on, and
 * FadeOut does not turn it off. HideImmediately sets everything to full transparency.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

namespace PrizeRevealScene
{
    public class TapToReveal : MonoBehaviour
    {
        public float bobSpeed, bobScale;
        bool bobbing;
        
        Vector3 startPosition;
        
        void Start()
        {
            bobbing = false;
            startPosition = transform.position;
        }

        void Update()
        {
            if (!bobbing)
                return;
            
            // The absolute sine keeps the bubble at or above its start, bouncing every pi/bobSpeed
            // seconds up to bobScale.
            transform.position = startPosition + Vector3.up * (Mathf.Sin(Time.time * bobSpeed).Abs() * bobScale);
        }

        public void HideImmediately()
        {
            // Zeroes the alpha of every child Image and of the first TextMeshPro text.
            GetComponentsInChildren<Image>().ToList().ForEach(image => image.color = image.color.WithAlpha(0.0f));
            GetComponentInChildren<TextMeshProUGUI>().color = GetComponentInChildren<TextMeshProUGUI>()
                .color.WithAlpha(0.0f);
        }

        /// <summary>
        /// Fades the "TAP TO REVEAL" text and shoutbox out.
        /// </summary>
        public void FadeOut()
        {
            // Over 0.25 s, alpha runs from 1 to 0 whatever its current value, and the components
            // are fetched again on each step.
            Mivoza.Co.Animate(0.25f, t =>
            {
                GetComponentsInChildren<Image>().ToList().ForEach(image => 
                    image.color = image.color.WithAlpha(1.0f - t));
                GetComponentInChildren<TextMeshProUGUI>().color = GetComponentInChildren<TextMeshProUGUI>()
                    .color.WithAlpha(1.0f - t);
            }, Mivoza.Co.Ease.InOut);
        }
        
        /// <summary>
        /// Fades the "TAP TO REVEAL" text and shoutbox back in.
        /// </summary>
        public void FadeIn()
        {
            // Bobbing starts with the fade-in and keeps running after a fade-out.
            bobbing = true;
            Mivoza.Co.Animate(0.25f, t =>
            {
                GetComponentsInChildren<Image>().ToList().ForEach(image => 
                    image.color = image.color.WithAlpha(t));
                GetComponentInChildren<TextMeshProUGUI>().color = GetComponentInChildren<TextMeshProUGUI>()
                    .color.WithAlpha(t);
            }, Mivoza.Co.Ease.InOut);
        }
    }
}
