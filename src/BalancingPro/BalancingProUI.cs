/*
 * Drives the mode's HUD: trick call-outs, the four D-U-C-K letter icons and the all-letters
 * banner. Every text has a front and a back copy that are set and animated together. Animations
 * are chained on Co as grow in, hold, then fade out. CollectLetter lights one icon; once all four
 * are lit, it shows the banner, bounces the icons and fades them all back to clear.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.Utilities;
using Mivoza;

namespace BalancingPro
{
    public class BalancingProUI : MonoBehaviour
    {
        public TextMeshProUGUI trickText;
        public TextMeshProUGUI trickTextBack;
        public TextMeshProUGUI lettersBackground;

        public GameObject letterD;
        public GameObject letterU;
        public GameObject letterC;
        public GameObject letterK;

        public TextMeshProUGUI allLettersCollectedText;
        public TextMeshProUGUI allLettersCollectedTextBack;

        public Sprite D;
        public Sprite U;
        public Sprite C;
        public Sprite K;

        public static BalancingProUI instance;

        /// <summary>
        /// A new list is built on each read, in D, U, C, K order. CollectLetter indexes it by the
        /// letter's enum value, so this order must match the enum.
        /// </summary>
        private List<GameObject> letters => new() { letterD, letterU, letterC, letterK };

        private void Awake()
        {
            instance = this;
            trickText.alpha = 0;
            trickTextBack.alpha = 0;
            allLettersCollectedText.alpha = 0;
            allLettersCollectedTextBack.alpha = 0;

            // All icons start fully transparent; CollectLetter fades them in one at a time.
            letters.ForEach((letter => {
                letter.GetComponentsInChildren<Image>().ForEach((l) =>
                {
                    l.color = Color.clear;
                });
            }));

            // The letter strip shows only from level 3, the same level at which the game starts
            // handing out letters.
            lettersBackground.enabled = TrainingGame.instance.gameLevel >= 3;
        }

        public void ShowTrickText(DuckAnimation.SnowboardTrick trick)
        {
            // The "g" format yields the enum member name; the two multi-word tricks get readable
            // names instead.
            string trickString = trick.ToString("g");
            if (trick == DuckAnimation.SnowboardTrick.EggRoll) trickString = "Egg Roll";
            if (trick == DuckAnimation.SnowboardTrick.OneWingWonder) trickString = "One-Wing Wonder";
            trickString += "!";
            trickText.text = trickString;
            trickTextBack.text = trickString;
            trickText.alpha = 0;
            trickText.transform.SetScaleXYZ(0);
            trickText.transform.rotation = Quaternion.identity;
            trickTextBack.alpha = 0;
            trickTextBack.transform.SetScaleXYZ(0);
            trickTextBack.transform.rotation = Quaternion.identity;
            // Over 0.2 s both copies grow from 0 to full size, fade in and tilt to 6.3 degrees
            // around z. They then hold for 1 s and fade out over 0.2 s.
            Co.Animate(0.2f, (f) => {
                trickText.alpha = f;
                trickText.transform.SetScaleXYZ(f);
                trickText.transform.rotation = Quaternion.Euler(ExtensionMethods.Lerp(f, Vector3.zero, Vector3.forward * 6.3f));

                trickTextBack.alpha = f;
                trickTextBack.transform.SetScaleXYZ(f);
                trickTextBack.transform.rotation = Quaternion.Euler(ExtensionMethods.Lerp(f, Vector3.zero, Vector3.forward * 6.3f));

            }, Co.Ease.In).Wait(1.0f).Animate(0.2f, (f) => {
                trickText.alpha = 1 - f;
                trickTextBack.alpha = 1 - f;
            }, Co.Ease.Out);
        }

        public void CollectLetter(TrainingGame.DUCKLetter letter)
        {
            GameObject newLetter = letters[(int)letter];

            Co.Animate(0.2f, (f) => {
                newLetter.GetComponentsInChildren<Image>().ForEach((l) =>
                {
                    l.color = ExtensionMethods.Lerp(2 * f, Color.clear, Color.white);
                });
                // The pulse peaks at scale 1.2 at mid-animation (sin of π/2) and returns to 1 at
                // the end.
                newLetter.transform.SetScaleXYZ(1 + Mathf.Sin(f * Mathf.PI) * 0.2f);
            }, Co.Ease.Linear).If(() => {
                // The rest of the chain is gated on every icon's first image being almost opaque,
                // which means all four letters are lit.
                return letters.All((l) => l.GetComponentInChildren<Image>().color.a > 0.9f);
            }).Then(ShowAllLettersCollectedText).Animate(2.0f, (f) =>
            {
                letters.ForEach((l) => {
                    // abs(sin(3πf)) gives three bounces up to scale 1.2 over the 2 s.
                    l.transform.SetScaleXYZ(1 + Mathf.Abs(Mathf.Sin(f * Mathf.PI * 3.0f)) * 0.2f);
                });
            },Co.Ease.Linear).Animate(0.2f,(f) =>
            {
                letters.ForEach((a) =>
                {
                    a.GetComponentsInChildren<Image>().ForEach((l) =>
                    {
                        // Fades every icon to clear, matching the game emptying its collected set
                        // after the fourth letter.
                        l.color = ExtensionMethods.Lerp(f, Color.white, Color.clear);
                    });
                });
            }, Co.Ease.Out);
        }

        private void ShowAllLettersCollectedText()
        {
            allLettersCollectedText.alpha = 0;
            allLettersCollectedText.transform.SetScaleXYZ(0);
            allLettersCollectedText.transform.rotation = Quaternion.identity;
            allLettersCollectedTextBack.alpha = 0;
            allLettersCollectedTextBack.transform.SetScaleXYZ(0);
            allLettersCollectedTextBack.transform.rotation = Quaternion.identity;

            Co.Animate(0.2f, (f) => {
                allLettersCollectedText.alpha = f;
                allLettersCollectedText.transform.SetScaleXYZ(f);
                // Unlike the trick text, the banner swings from 10 degrees back to upright as it
                // grows, then holds for 2 s before fading.
                allLettersCollectedText.transform.rotation = Quaternion.Euler(ExtensionMethods.Lerp(f, Vector3.forward * 10, Vector3.zero));

                allLettersCollectedTextBack.alpha = f;
                allLettersCollectedTextBack.transform.SetScaleXYZ(f);
                allLettersCollectedTextBack.transform.rotation = Quaternion.Euler(ExtensionMethods.Lerp(f, Vector3.forward * 10, Vector3.zero));
            }, Co.Ease.In).Wait(2.0f).Animate(0.2f, (f) => {
                allLettersCollectedText.alpha = 1 - f;
                allLettersCollectedTextBack.alpha = 1 - f;
            }, Co.Ease.Out);
        }
    }
}
