/*
 * Tints a confetti particle burst by prize rarity and then fires it. Start caches the
 * ParticleSystem on this GameObject, so PlayWithRarity only works after Start has run; it swaps
 * the start-colour gradient for the given tier and then plays.
 */
using UnityEngine;

namespace PrizeRevealScene
{
    public class ConfettiCannon : MonoBehaviour
    {
        /// <summary>
        /// Each rarity tier has its own HDR gradient, and PlayWithRarity copies one of them into
        /// the particles' start colour.
        /// </summary>
        [GradientUsage(true)]
        public Gradient commonColorGradient;
        [GradientUsage(true)]
        public Gradient uncommonColorGradient;
        [GradientUsage(true)]
        public Gradient rareColorGradient;
        [GradientUsage(true)]
        public Gradient superRareColorGradient;

        private ParticleSystem confetti;

        void Start()
        {
            confetti = GetComponent<ParticleSystem>();
        }

        public void PlayWithRarity(PrizeRevealManager.PrizeRarity rarity)
        {
            // MainModule is a struct, but its setters write through to the live particle system,
            // so assigning through this local copy changes the effect.
            var confettiMain = confetti.main;
            
            // A rarity with no case here keeps whichever gradient was set last.
            switch (rarity)
            {
                case PrizeRevealManager.PrizeRarity.Common:
                    confettiMain.startColor = commonColorGradient;
                    break;
                case PrizeRevealManager.PrizeRarity.Uncommon:
                    confettiMain.startColor = uncommonColorGradient;
                    break;
                case PrizeRevealManager.PrizeRarity.Rare:
                    confettiMain.startColor = rareColorGradient;
                    break;
                case PrizeRevealManager.PrizeRarity.SuperRare:
                    confettiMain.startColor = superRareColorGradient;
                    break;
            }

            confetti.Play();
        }
    }
}
