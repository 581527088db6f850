/*
 * Makes the choose button pulse while it is focused or hovered, and clears all egg highlights when
 * the pointer moves onto it. IntroEggSelectionManager can attach click handlers and explicit
 * left/right navigation to it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using Unity.VisualScripting;
using Mivoza;

namespace Introducktion
{
    public class IntroEggSelectionChooseButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Button button;
        private bool isMouseOver;
        void Start()
        {
            button = GetComponent<Button>();
            isMouseOver = false;
        }

        void Update()
        {
            if (!IsSelected())
            {
                // This resets to normal size every frame the button is not selected.
                this.transform.SetScaleXYZ(1.0f);
            }
            else
            {
                // Scale swings between 0.95 and 1.05 and repeats about every 1.26 s (2π / 5).
                this.transform.SetScaleXYZ(Mathf.Sin(Time.time * 5f).Remap(-1, 1, 0.95f, 1.05f));
            }
        }

        public void AddOnClickListener(System.Action listener)
        {
            // This fetches the button here in case it is called before Start has run.
            if (button.IsUnityNull())
            {
                button = GetComponent<Button>();
            }
            button.onClick.AddListener(() => { listener.Invoke(); });
        }

        public void UpdateNavigationAndSelect(Selectable onLeft, Selectable onRight)
        {
            button.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = onLeft,
                selectOnRight = onRight
            };
            button.Select();
        }

        private bool IsSelected()
        {
            if (isMouseOver)
            {
                return true;
            }

            if (EventSystem.current.IsUnityNull())
            {
                return false;
            }

            GameObject currentlySelected = EventSystem.current.currentSelectedGameObject;
            // The match is by object name, so any selected object with this button's name also
            // counts.
            return !currentlySelected.IsUnityNull() && currentlySelected.name == this.name;
        }

        public void OnPointerEnter(PointerEventData ed)
        {
            isMouseOver = true;
            button.Select();
            // The egg highlights are cleared so only the button looks active. Alpha 0 also stops
            // the eggs' shake check.
            FindObjectsOfType<IntroEggSelectionEgg>().ToList().ForEach(egg =>
            {
                egg.highlightedImage.SetAlpha(0f);
                egg.transform.localScale = Vector3.one;
                egg.highlighted = false;
            });
        }

        public void OnPointerExit(PointerEventData ed)
        {
            isMouseOver = false;
        }
    }
}
