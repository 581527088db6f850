/*
 * Lets code attach callbacks to a UI Button's pointer and selection events without writing its own
 * component. Each extension method finds or adds a single ButtonDetector on the button's
 * GameObject and stores the delegate in that event's field. The event system then calls the
 * detector's handler methods, and each one forwards the event data to the stored delegate if there
 * is one. A new registration replaces the earlier callback for that event instead of adding to it,
 * and passing null clears it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mivoza
{
    public static class ButtonHelper
    {
        /// <summary>
        /// Reuses an existing detector so every registration on one button shares the same
        /// component; a detector is added only on the first call.
        /// </summary>
        private static ButtonDetector GetButtonDetector(GameObject gameObject)
        {
            if (!gameObject.GetComponent<ButtonDetector>())
            {
                return gameObject.AddComponent<ButtonDetector>();
            }
            else
            {
                return gameObject.GetComponent<ButtonDetector>();
            }
        }

        /// <summary>
        /// Plain assignment, so calling this twice keeps only the second action.
        /// </summary>
        public static void OnPointerClick(this Button button, Action<PointerEventData> action)
        {
            GetButtonDetector(button.gameObject).clickAction = action;
        }

        public static void OnPointerDown(this Button button, Action<PointerEventData> action)
        {
            GetButtonDetector(button.gameObject).downAction = action;
        }

        public static void OnPointerEnter(this Button button, Action<PointerEventData> action)
        {
            GetButtonDetector(button.gameObject).enterAction = action;
        }

        public static void OnPointerExit(this Button button, Action<PointerEventData> action)
        {
            GetButtonDetector(button.gameObject).exitAction = action;
        }
        
        public static void OnPointerMove(this Button button, Action<PointerEventData> action)
        {
            GetButtonDetector(button.gameObject).moveAction = action;
        }
        
        public static void OnPointerUp(this Button button, Action<PointerEventData> action)
        {
            GetButtonDetector(button.gameObject).upAction = action;
        }
        
        /// <summary>
        /// Select and deselect are not pointer events, so these callbacks get BaseEventData rather
        /// than PointerEventData.
        /// </summary>
        public static void OnSelect(this Button button, Action<BaseEventData> action)
        {
            GetButtonDetector(button.gameObject).selectAction = action;
        }
        
        public static void OnDeselect(this Button button, Action<BaseEventData> action)
        {
            GetButtonDetector(button.gameObject).deselectAction = action;
        }

        /// <summary>
        /// Implementing the handler interfaces makes the event system deliver these events to this
        /// component; an event whose field is null is ignored because of the null-conditional
        /// invoke.
        /// </summary>
        public class ButtonDetector : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerEnterHandler,
            IPointerExitHandler, IPointerMoveHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
        {
            public Action<PointerEventData> clickAction;
            public Action<PointerEventData> downAction;
            public Action<PointerEventData> enterAction;
            public Action<PointerEventData> exitAction;
            public Action<PointerEventData> moveAction;
            public Action<PointerEventData> upAction;
            public Action<BaseEventData> selectAction;
            public Action<BaseEventData> deselectAction;

            public void OnPointerClick(PointerEventData eventData)
            {
                clickAction?.Invoke(eventData);
            }

            public void OnPointerDown(PointerEventData eventData)
            {
                downAction?.Invoke(eventData);
            }

            public void OnPointerEnter(PointerEventData eventData)
            {
                enterAction?.Invoke(eventData);
            }

            public void OnPointerExit(PointerEventData eventData)
            {
                exitAction?.Invoke(eventData);
            }

            public void OnPointerMove(PointerEventData eventData)
            {
                moveAction?.Invoke(eventData);
            }

            public void OnPointerUp(PointerEventData eventData)
            {
                upAction?.Invoke(eventData);
            }

            public void OnSelect(BaseEventData eventData)
            {
                selectAction?.Invoke(eventData);
            }

            public void OnDeselect(BaseEventData eventData)
            {
                deselectAction?.Invoke(eventData);
            }
        }
    }
}
