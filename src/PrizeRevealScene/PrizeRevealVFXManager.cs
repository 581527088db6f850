/*
 * Tints the scene's lights, light rays, chest interior and particle effects with the colour for
 * the chest's rarity, then shows more effects the rarer the chest is. Start hides the effects that
 * appear only on opening. SetRarity stores the rarity and pushes its plain colour to Light
 * components, LightRay objects and the smoke, and its HDR colour to the in-chest effects, chest
 * material and sparkle gradients. OnChestOpen replaces the in-chest rays with sparkles, starts the
 * smoke and confetti, and enables the extra effects by rarity tier.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.VFX;

namespace PrizeRevealScene
{
    public class PrizeRevealVFXManager : MonoBehaviour
    {
        public Color commonLightColor;
        public Color uncommonLightColor;
        public Color rareLightColor;
        public Color superRareLightColor;
        /// <summary>
        /// The HDR colours go to the VFX graphs and the chest material, where values above 1 can
        /// glow; the plain colours go to lights and the smoke.
        /// </summary>
        [ColorUsage(true, true)]
        public Color commonLightColorHdr;
        [ColorUsage(true, true)]
        public Color uncommonLightColorHdr;
        [ColorUsage(true, true)]
        public Color rareLightColorHdr;
        [ColorUsage(true, true)]
        public Color superRareLightColorHdr;

        [Header("Common VFX")]
        public ParticleSystem backgroundSmoke;
        public List<ConfettiCannon> confettiCannons;
        public VisualEffect[] inChestLightRays;
        public VisualEffect[] inChestSparkles;
        public MeshRenderer chestColour;

        [Header("Uncommon VFX")]
        public GameObject lightRays;

        [Header("Rare VFX")]
        public VisualEffect fallingSparkles;
        
        [Header("Super Rare VFX")]
        public FireworkEmitter fireworkEmitter;

        /// <summary>
        /// Multiplies only the chest's inner HDR colour.
        /// </summary>
        public float intensity = 1f;

        PrizeRevealManager.PrizeRarity rarity;

        void Start()
        {
            // The in-chest light rays are not hidden here; they show before opening and are turned
            // off by OnChestOpen.
            lightRays.SetActive(false);
            
            backgroundSmoke.gameObject.SetActive(false);
            foreach (var lightRay in inChestSparkles)
                lightRay.gameObject.SetActive(false);
            fallingSparkles.gameObject.SetActive(false);
        }
        
        public void SetRarity(PrizeRevealManager.PrizeRarity rarity)
        {
            this.rarity = rarity;

            var color = GetColorForRarity();
            var hdrColor = GetHdrColorForRarity();

            // Set color for all cone lights and ray type VFX.
            FindObjectsOfType<Light>().ToList().ForEach(l => l.color = color);
            // Passing true includes inactive children, which is needed because lightRays is hidden
            // until a chest of Uncommon or higher opens.
            lightRays.GetComponentsInChildren<LightRay>(true).ToList().ForEach(ray => ray.SetInitialColor(color));

            // Color the chest's sparkles and light rays VFX.
            foreach (var ray in inChestLightRays)
                ray.SetVector4("LightColor", hdrColor);
            // Set the chest's inner colour.
            chestColour.materials[2].SetColor("_Base_Colour", hdrColor * intensity);
            
            foreach (var sparkles in inChestSparkles)
            {
                // Each sparkle keeps the rarity colour throughout, with alpha rising from 0.5 to
                // 1.
                var gradient = new Gradient()
                {
                    colorKeys = new []
                    {
                        new GradientColorKey(hdrColor, 0f), 
                        new GradientColorKey(hdrColor, 1f)
                    },
                    alphaKeys = new []
                    {
                        new GradientAlphaKey(0.5f, 0f), 
                        new GradientAlphaKey(1f, 1f)
                    }
                };
                sparkles.SetGradient("ColorGradient", gradient);
            }

            // The falling sparkles shift from white to the rarity colour and stay fully opaque.
            var gradient2 = new Gradient()
            {
                colorKeys = new[]
                {
                    new GradientColorKey(Color.white, 0f),
                    new GradientColorKey(hdrColor, 1f)
                },
                alphaKeys = new []
                {
                    new GradientAlphaKey(1f, 0f), 
                    new GradientAlphaKey(1f, 1f)
                }
            };
            fallingSparkles.SetGradient("ColorGradient", gradient2);
                
            
            // Color the background smoke.
            var gradient3 = new Gradient();
            // The smoke keeps a single colour while its alpha fades from 0.5 to 0 over each
            // particle's life.
            gradient3.SetKeys(new []{new GradientColorKey(color, 0f)},
                new []{new GradientAlphaKey(0.5f, 0f), new GradientAlphaKey(0f, 1f)});
            var colorOverLifetime = backgroundSmoke.colorOverLifetime;
            colorOverLifetime.color = gradient3;
        }

        public void OnChestOpen()
        { 
            // Opening swaps the glowing rays inside the chest for sparkles.
            foreach (var sparkle in inChestSparkles)
                sparkle.gameObject.SetActive(true);
            foreach (var ray in inChestLightRays)
                ray.gameObject.SetActive(false);
            
            backgroundSmoke.gameObject.SetActive(true);
            backgroundSmoke.Play();
            
            confettiCannons.ForEach(confetti => confetti.PlayWithRarity(rarity));
            
            // Tiers: Common gets only smoke, confetti and sparkles; Uncommon adds light rays; Rare
            // adds falling sparkles; SuperRare also launches fireworks.
            if(rarity >= PrizeRevealManager.PrizeRarity.Uncommon)
                lightRays.SetActive(true);
            if(rarity >= PrizeRevealManager.PrizeRarity.Rare)
                fallingSparkles.gameObject.SetActive(true);
            if(rarity == PrizeRevealManager.PrizeRarity.SuperRare)
                fireworkEmitter.Activate();
        }

        Color GetColorForRarity()
        {
            switch (rarity)
            {
                case PrizeRevealManager.PrizeRarity.Common: return commonLightColor;
                case PrizeRevealManager.PrizeRarity.Uncommon: return uncommonLightColor;
                case PrizeRevealManager.PrizeRarity.Rare: return rareLightColor;
                case PrizeRevealManager.PrizeRarity.SuperRare: return superRareLightColor;
                // Values outside the four rarities give a transparent colour.
                default: return Color.clear;
            }
        }

        Color GetHdrColorForRarity()
        {
            switch (rarity)
            {
                case PrizeRevealManager.PrizeRarity.Common: return commonLightColorHdr;
                case PrizeRevealManager.PrizeRarity.Uncommon: return uncommonLightColorHdr;
                case PrizeRevealManager.PrizeRarity.Rare: return rareLightColorHdr;
                case PrizeRevealManager.PrizeRarity.SuperRare: return superRareLightColorHdr;
                default: return Color.clear;
            }
        }

    }
}
