/*
 * Runs the hatching sequence that follows egg selection, then lets the player name the new duck,
 * reroll its look or accept it. Start caches the controls and hides everything, including this
 * object, so nothing shows until TriggerHatchAnimation is called. That method rolls an appearance,
 * renders it to a texture and plays one long chained timeline of fades, shakes and effect layers
 * that ends by enabling the controls. The retry and accept handlers reuse the stored appearance.
 * Accepting builds the protagonist duck from it and from the grades held by
 * IntroEggSelectionManager.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using Duck_Systems;
using Mivoza;
using System.Linq;
using GameAnalyticsSDK;

namespace Introducktion
{
    public class HatchAnimationManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so it is only set once this component has started.
        /// </summary>
        public static HatchAnimationManager instance;

        public AnimationCurve popInAnimationCurve;
        public AnimationCurve eggPieceFlyOutAnimationCurve;
        public Animator unbrokenEggAnimator;

        public GameObject duckAvatarWithAttachedCamera;
        public Image fadeInPanel;
        public GameObject animationAssets;
        public GameObject layer1Effect;
        public GameObject layer2Effect;
        public GameObject layer3Effect;
        public GameObject layer4Effect;
        public RawImage duckSilhouette;
        public List<GameObject> eggPieces;
        public TextMeshProUGUI titleText;
        public CanvasGroup controls;

        public ParticleSystem crystalDuckParticles;

        /// <summary>
        /// Offset of each egg piece from the unbroken egg, taken in Start and indexed in step with
        /// eggPieces. The fly-out scales these offsets.
        /// </summary>
        List<Vector3> initialEggPieceDisplacements;

        private Duck.Appearance duckAppearance;
        private string hatchingText;

        public TMP_InputField nicknameInputField;
        private Button rerollNicknameButton;
        private Button retryButton;
        private Button acceptButton;

        /// <summary>
        /// False until the first roll, so the rare crystal variant can only come from a retry,
        /// never from the first hatch.
        /// </summary>
        private bool isReroll;

        public VoiceClip waitItsHatching;
        public AudioClip hatchMusic;
        public AudioClip retryMusic;
        public AudioClip bazingaloo;

        void Start()
        {
            instance = this;
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Duck Creation");

            // Keeps the second '|'-separated segment of the text asset, so the asset needs at
            // least one '|'.
            hatchingText = ResourcesCache.LoadTextAsset("Introducktion/IntroEggSelectionAdditionalText").text.Split('|')[1];

            fadeInPanel.color = Color.black.WithAlpha(0f);
            animationAssets.SetActive(false);
            layer1Effect.SetActive(false);
            layer2Effect.SetActive(false);
            layer3Effect.SetActive(false);
            layer4Effect.SetActive(false);
            duckSilhouette.gameObject.SetActive(false);

            eggPieces.ForEach(piece => piece.SetActive(false));
            // Recorded while the pieces sit where they were placed in the scene, before any
            // animation moves them.
            initialEggPieceDisplacements = eggPieces.Select(piece => piece.transform.position - unbrokenEggAnimator.transform.position).ToList();

            nicknameInputField = controls.GetComponentInChildren<TMP_InputField>();
            // The three lookups depend on button order in the controls hierarchy. The first button
            // found is reroll, the second is retry and the third is accept.
            rerollNicknameButton = controls.GetComponentInChildren<Button>();
            retryButton = controls.GetComponentsInChildren<Button>()[1];
            acceptButton = controls.GetComponentsInChildren<Button>()[2];
            rerollNicknameButton.onClick.AddListener(OnRerollNicknameButtonClick);
            retryButton.onClick.AddListener(OnRetryButtonClick);
            acceptButton.onClick.AddListener(LeaveScreen);

            titleText.gameObject.SetActive(false);
            controls.alpha = 0;
            controls.interactable = false;

            // Deactivating here hides the screen until TriggerHatchAnimation reactivates it. Start
            // has already hooked up the listeners by then.
            gameObject.SetActive(false);
        }

        public void TriggerHatchAnimation()
        {
            gameObject.SetActive(true);
            // Input stays off for the whole timeline and is switched back on just before the
            // controls fade in.
            FindObjectOfType<EventSystem>().enabled = false;

            // The duck is rolled and rendered up front so the silhouette texture is ready when the
            // egg breaks.
            GenerateDuckAvatarImage();

            // Runs alongside the main chain, so music is ducked over five seconds as the screen
            // fades to black.
            Co.Animate(5f, (float f) =>
            {
                Music.Dip(f.Lerp(1f, 0f));
            }, Co.Ease.Linear);

            Co.Animate(2f, (float f) =>
            {
                fadeInPanel.color = Color.black.WithAlpha(f);
            }, Co.Ease.Linear)
            .Wait(1.5f)
            .Then(() =>
            {
                waitItsHatching.Play();
                Dialogue.SetName("");
                Dialogue.SetTextStyle(Dialogue.TextStyle.Big);
                Dialogue.script = null;
                // Width is 80% of the screen, e.g. 1536 px on a 1920 px wide display.
                Dialogue.ShowSimple(hatchingText, Vector2.zero, Screen.width * 0.8f, null, Dialogue.TextStyle.Normal);
            })
            .WaitUntil(() => Dialogue.IsTextScrolling())
            .WaitUntil(() => !Dialogue.IsTextScrolling())
            .Wait(1f)
            .Then(() =>
            {
                Dialogue.EndImmediately();
            })
            .Wait(1f)
            .Then(() =>
            {
                animationAssets.SetActive(true);
                SFX.PlayClip(hatchMusic, false);
            })
            .Animate(1f, (float f) =>
            {
                fadeInPanel.color = Color.black.WithAlpha(1 - f);
            }, Co.Ease.Linear)
            .Wait(0.5f)
            .Then(() =>
            {
                unbrokenEggAnimator.Play("Shake1");
            })
            .Wait(0.6f)
            .Then(() =>
            {
                PopIn(layer1Effect, 0.5f);
                FadeIn(layer1Effect.GetComponent<Image>(), 0.5f);
            })
            .Wait(0.4f)
            .Then(() =>
            {
                unbrokenEggAnimator.Play("Shake2");
            })
            .Wait(2f)
            .Then(() =>
            {
                PopIn(layer2Effect, 0.5f);
                FadeIn(layer2Effect.GetComponent<Image>(), 0.5f);
            })
            .Wait(1f)
            .Then(() =>
            {
                FadeIn(layer3Effect.GetComponent<Image>(), 2f);
                unbrokenEggAnimator.Play("Shake3");
            })
            .Wait(2f)
            .Then(() =>
            {
                // The intact egg is hidden but its transform still serves as the origin for the
                // flying pieces below.
                unbrokenEggAnimator.gameObject.SetActive(false);
                eggPieces.ForEach(piece => piece.SetActive(true));
                duckSilhouette.gameObject.SetActive(true);
                PopIn(layer4Effect, 0.5f);
                PopIn(titleText.gameObject, 0.5f);
                FadeIn(layer4Effect.GetComponent<Image>(), 0.5f);
            })
            .Animate(2f, (float f) =>
            {
                for (int i = 0; i < eggPieces.Count; i++)
                {
                    GameObject piece = eggPieces[i];
                    // The curve value scales each piece's offset from the egg. A value of 2, for
                    // example, puts a piece twice as far out as it started.
                    Vector3 displacement = initialEggPieceDisplacements[i] * eggPieceFlyOutAnimationCurve.Evaluate(f);
                    piece.transform.position = unbrokenEggAnimator.transform.position + displacement;
                    // Pieces stay opaque for the first half and then fade linearly. At f = 0.75
                    // alpha is 0.5, and it reaches 0 at f = 1.
                    float alpha = f > 0.5 ? 2 * (1 - f) : 1;
                    piece.GetComponent<Image>().color = Color.white.WithAlpha(alpha);
                }
            }, Co.Ease.Linear)
            .Wait(0.5f)
            .Animate(1f, (float f) =>
            {
                Image duckImage = duckSilhouette.GetComponentInChildren<Image>();
                // Fading this child image out reveals the duck render beneath it in the
                // silhouette.
                duckImage.color = duckImage.color.WithAlpha(1 - f);
            }, Co.Ease.In)
            .Then(() =>
            {
                FindObjectOfType<EventSystem>().enabled = true;
                titleText.gameObject.SetActive(true);
                // A name is filled in before the controls fade in, so accept works at once.
                nicknameInputField.text = DuckNameGenerator.GetRandomDuckName();
            })
            .Wait(0.5f)
            .Animate(0.3f, (float f) =>
            {
                controls.alpha = f;
            }, Co.Ease.Linear)
            .Then(() =>
            {
                controls.interactable = true;
                // Focus goes to accept so keyboard or gamepad users can confirm straight away.
                acceptButton.Select();
            });
        }

        void PopIn(GameObject target, float time = 0.5f)
        {
            // Scale is zeroed before activation so the target never shows a frame at full size.
            target.GetComponent<RectTransform>().SetScaleXYZ(0f);
            target.SetActive(true);
            Co.Animate(time, (float f) =>
            {
                // Scale follows popInAnimationCurve, so a curve that overshoots 1 gives a bounce.
                target.GetComponent<RectTransform>().SetScaleXYZ(f);
            }, popInAnimationCurve);
        }

        void FadeIn(Image image, float time = 0.5f)
        {
            // The alpha is cleared before activation so the image starts invisible. The colour's
            // RGB is kept.
            image.color = image.color.WithAlpha(0);
            image.gameObject.SetActive(true);
            Co.Animate(time, (float f) =>
            {
                image.color = image.color.WithAlpha(f);
            }, Co.Ease.In);
        }

        void GenerateDuckAvatarImage()
        {
            RollForDuck();

            // The avatar is posed facing south-east with its water line far below, then a single
            // frame is rendered into a texture.
            Avatar duckAvatar = duckAvatarWithAttachedCamera.GetComponent<Avatar>();
            duckAvatar.SetAppearance(duckAppearance);
            duckAvatar.SetWaterLine(-99f);
            duckAvatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.RandomIdleType());

            Camera camera = duckAvatarWithAttachedCamera.GetComponentInChildren<Camera>(true);
            camera.gameObject.SetActive(true);
            camera.enabled = true;
            // This is a 512×512 texture with a 16-bit depth buffer. Clamp stops edge pixels
            // wrapping onto the opposite side.
            RenderTexture rt = new RenderTexture(512, 512, 16) { wrapMode = TextureWrapMode.Clamp };
            camera.targetTexture = rt;
            // Only this one frame is rendered here. Later appearance changes in OnRetryButtonClick
            // are applied to the avatar itself.
            camera.Render();
            duckSilhouette.texture = rt;
            // The texture is released once the silhouette image has been destroyed, which ties its
            // lifetime to the screen.
            Co.WaitUntil(() => duckSilhouette == null)
                .Then(() =>
                {
                    rt.Release();
                });
        }

        private void RollForDuck()
        {
            duckAppearance = Duck.Appearance.RandomAppearance();

            // A single roll in 0–99 drives both features. Values 50–99 give tufts, which is half
            // the outcomes. Only 0, and only on a reroll, gives the crystal variant.
            int random = UnityEngine.Random.Range(0, 100);

            // Crystal pupils and the tattoo are cleared on every roll so a random appearance
            // cannot carry them outside the rare case.
            duckAppearance.crystalPupils = false;
            duckAppearance.tufts = random >= 50;
            duckAppearance.tattooId = 0;
            if (random == 0 && isReroll)
            {
                duckAppearance.crystalPupils = true;
                duckAppearance.tattooId = 14;
                duckAppearance.tattooColour = ColourPalette.GetColour(ColourPalette.Palette.BodyColours, UnityEngine.Random.Range(0, ColourPalette.GetPaletteSize(ColourPalette.Palette.BodyColours)));
                // Redraws until the tattoo colour differs from the body colour. This needs the
                // body palette to hold at least one other colour.
                while (duckAppearance.tattooColour == duckAppearance.bodyColour)
                {
                    duckAppearance.tattooColour = ColourPalette.GetColour(ColourPalette.Palette.BodyColours, UnityEngine.Random.Range(0, ColourPalette.GetPaletteSize(ColourPalette.Palette.BodyColours)));
                }
            }
            isReroll = true;
        }

        void Update()
        {
            titleText.transform.Float();
        }

        private void OnRerollNicknameButtonClick()
        {
            nicknameInputField.text = DuckNameGenerator.GetRandomDuckNameDifferentFrom(nicknameInputField.text);
        }

        private void OnRetryButtonClick()
        {
            RollForDuck();
            Avatar duckAvatar = duckAvatarWithAttachedCamera.GetComponent<Avatar>();
            Animator duckAnimator = duckAvatarWithAttachedCamera.GetComponent<Animator>();
            SFX.PlayClip(retryMusic, false);
            // The controls are dimmed and locked until the new look has faded back in, which
            // blocks a second retry or an accept mid-swap.
            controls.interactable = false;
            controls.alpha = 0.5f;
            duckAvatar.Upset();
            // The sad expression's callback returns the duck to a random idle pose.
            duckAvatar.duckAnimation.ExpressionSad(DuckAnimation.Direction.SouthEast,()=> duckAvatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.RandomIdleType()));
            Co.Wait(1f)
                .Animate(0.6f, (f) =>
                {
                    duckSilhouette.SetAlpha(1f - f);
                }, Co.Ease.Linear)
                .Then(() =>
                {
                    // The new appearance is applied while the silhouette is fully transparent, so
                    // the swap is hidden.
                    duckAvatar.SetAppearance(duckAppearance);
                    duckAvatar.ResetExpression();
                    nicknameInputField.text = "";
                })
                .Wait(1.2f)
                .Animate(1f, (f) =>
                {
                    duckSilhouette.SetAlpha(f);
                }, Co.Ease.In)
                .Then(() =>
                {
                    nicknameInputField.text = DuckNameGenerator.GetRandomDuckName();
                    controls.interactable = true;
                    controls.alpha = 1f;
                })
                .If(() => duckAppearance.crystalPupils)
                .Then(crystalDuckParticles.Play);
        }

        private void LeaveScreen()
        {
            // Spaces are stripped before the check, so a name such as "   " counts as empty. The
            // field then pulses twice, up to 115% scale, instead of proceeding.
            if (nicknameInputField.text.Replace(" ", "") == "")
            {
                Co.Animate(0.3f, (f) =>
                {
                    nicknameInputField.transform.localScale = (1 + f * 0.15f) * Vector3.one;
                }, Co.Ease.Hump)
                .Animate(0.3f, (f) =>
                {
                    nicknameInputField.transform.localScale = (1 + f * 0.15f) * Vector3.one;
                }, Co.Ease.Hump);
                return;
            }

            // The protagonist gets id 0, full attribute meters and the appearance currently on
            // screen.
            Duck protagonist = new Duck()
            {
                id = 0,
                stats = new Duck.Stats(),
                appearance = duckAppearance,
                name = nicknameInputField.text,
                attributes = new Duck.Attributes()
                {
                    happiness = 1f,
                    hunger = 1f,
                    sleepiness = 1f,
                    toilet = 1f
                }
            };
            // The seven grades are read by position from IntroEggSelectionManager.duckGrades, so
            // that array needs at least seven entries in this order.
            protagonist.stats.running.grade = IntroEggSelectionManager.duckGrades[0];
            protagonist.stats.swimming.grade = IntroEggSelectionManager.duckGrades[1];
            protagonist.stats.flying.grade = IntroEggSelectionManager.duckGrades[2];
            protagonist.stats.climbing.grade = IntroEggSelectionManager.duckGrades[3];
            protagonist.stats.jumping.grade = IntroEggSelectionManager.duckGrades[4];

            protagonist.stats.balancing.grade = IntroEggSelectionManager.duckGrades[5];
            protagonist.stats.energy.grade = IntroEggSelectionManager.duckGrades[6];

            SaveData.profile.flockDucks.Add(protagonist);
            SaveData.profile.mainDuck = protagonist;
            // The controls are locked straight away so accept cannot add the duck a second time
            // during the 1.2 s before the scene transition.
            controls.interactable = false;
            controls.alpha = 0.5f;
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Duck Creation");
            Co.Wait(1.2f).Then(() => DnnTransition.ToScene("Intro News Studio", true));
            Avatar duckAvatar = duckAvatarWithAttachedCamera.GetComponent<Avatar>();
            Animator duckAnimator = duckAvatarWithAttachedCamera.GetComponent<Animator>();
            duckAvatar.Happy();
            duckAnimator.Play("ExpressionHappy");
            SFX.PlayClip(bazingaloo, false);
        }
    }
}
