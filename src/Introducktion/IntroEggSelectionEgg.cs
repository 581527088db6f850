/*
 * Handles each selectable egg. Hovering or selecting it highlights and enlarges it, clears the
 * highlight on the other eggs and asks IntroEggSelectionManager to show its stats. A highlighted
 * egg shakes in a loop, and clicking it forwards to the manager's choose action. The highlight
 * image's alpha is the shared state: fully opaque means highlighted and shaking, and 1/255 means
 * idle.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mivoza;
using System.Linq;

namespace Introducktion
{
    public class IntroEggSelectionEgg : MonoBehaviour
    {
        public int index;
        public float shakeSpeed;
        public float shakeStrength;
        public AnimationCurve shakeAnimation;

        [HideInInspector]
        public Image highlightedImage;
        [HideInInspector]
        public bool highlighted;
        [HideInInspector]
        public bool interactable;

        private bool keyboardControls => IntroEggSelectionManager.instance.keyboardControls;
        /// <summary>
        /// Shaking is keyed to the highlight alpha. At 1 the egg shakes, and at 1/255 or 0 it does
        /// not.
        /// </summary>
        private bool isShaking => highlightedImage.color.a > 0.5f;

        private Quaternion initialRotation;
        private float timeInShakeAnimation;

        /// <summary>
        /// Records a hover that arrived while the egg was not interactable, so Update can retry it
        /// each frame until the egg becomes interactable.
        /// </summary>
        private bool hovered;

        void Start()
        {
            highlightedImage = GetComponent<Image>();
            initialRotation = transform.rotation;

            highlighted = false;
            interactable = true;

            OnHoverExit();
        }

        void Update()
        {
            if (hovered)
            {
                OnHoverEnter();
            }

            if (!isShaking)
            {
                return;
            }
            
            float angle = shakeStrength * shakeAnimation.Evaluate(timeInShakeAnimation);
            // Only the z rotation is offset, by the curve value times shakeStrength, from the
            // egg's starting rotation.
            transform.rotation = Quaternion.Euler(initialRotation.eulerAngles.x, initialRotation.eulerAngles.y, initialRotation.eulerAngles.z + angle);
            timeInShakeAnimation += Time.deltaTime * shakeSpeed;
            // This keeps the phase in [0, 1). For example, 1.3 becomes 0.3, so the curve loops.
            timeInShakeAnimation -= Mathf.Floor(timeInShakeAnimation);
        }

        public void Select()
        {
            // The hover is deferred by one frame before it runs.
            Co.WaitOneFrame()
                .Then(OnHoverEnter);
        }

        public void OnHoverEnter()
        {
            if (IntroEggSelectionManager.instance.eggChosen)
            {
                return;
            }

            if (highlighted)
            {
                return;
            }

            // Only one egg may hold a pending hover, so the others are cleared first.
            foreach (var t in FindObjectsOfType<IntroEggSelectionEgg>())
            {
                t.hovered = false;
            }
            hovered = true;

            if (!interactable)
            {
                return;
            }
            hovered = false;

            highlightedImage.color = Color.white.WithAlpha(1);
            GetComponent<Selectable>().Select();
            
            // Every egg, this one included, is reset. This egg is then highlighted again just
            // below.
            FindObjectsOfType<IntroEggSelectionEgg>().ToList().ForEach(egg =>
            {
                egg.highlightedImage.color = Color.white.WithAlpha(1f/255f);
                egg.transform.localScale = Vector3.one;
                egg.highlighted = false;
            });

            highlightedImage.color = Color.white.WithAlpha(1);
            highlighted = true;
            Co.Animate(0.1f, (float f) =>
            {
                transform.SetScaleXYZ(1 + f * 0.2f);
            }, Co.Ease.In);

            // The egg's x position is passed so the stats popup can line up with it.
            IntroEggSelectionManager.instance.ShowEggStatsPopupForEgg(index, transform.position.x);
        }

        public void OnHoverExit()
        {
            // A highlighted egg keeps its highlight and shake when the pointer leaves. It only
            // changes when another egg takes over.
            if (highlighted)
            {
                return;
            }
            highlightedImage.color = Color.white.WithAlpha(1f / 255f);
            timeInShakeAnimation = 0;
            transform.rotation = initialRotation;
        }

        public void OnClick()
        {
            if (highlighted)
            {
                IntroEggSelectionManager.instance.OnChooseButtonClick();
            }
        }
    }
}
