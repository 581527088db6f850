/*
 * Shows a single notification, either as a timed slide-in popup or as a row in a full list, and
 * handles its buttons. PopupWithData positions the object, fills the text and runs a one-way
 * animation that turns the object off again when it ends. PopulateWithData fills the same fields
 * for list use and rewires the action and info buttons for the current scene. The animating flag
 * makes a popup request fail while one is already running. Update pulses the unread marker and
 * lets the Select control press whichever button is shown.
 */
using TMPro;
using UI.OnScreenMenu;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mivoza;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace UI.Notifications
{
    public class Notification : MonoBehaviour {

        [HideInInspector]
        public NotificationData data;
        
        public AnimationCurve popupEntryAnimationCurve;
        public AnimationCurve popupExitAnimationCurve;
        public TextMeshProUGUI timeAgoText;
        public TextMeshProUGUI notificationText;
        public Button notificationActionButton;
        public Button notificationInfoButton;
        public GameObject newlyViewedNotifier;

        // runtime
        private Vector3 popupStartPosition;
        private Vector3 popupTargetPosition;
        private Co.Routine popupAnimation;
        private int newlyViewedNotifierAnimationOffset;
        private bool animating;
        
        /// <summary>
        /// The scale swings between 0.9 and 1.1, and the per-row offset shifts the phase so that
        /// list rows pulse out of step.
        /// </summary>
        private void Update() {
            // animate notifier
            newlyViewedNotifier.transform.SetScaleXYZ(1 + Mathf.Sin(Time.realtimeSinceStartup * 5 - newlyViewedNotifierAnimationOffset) * 0.1f);

            // This only fires on key release, and only while the first Button under this
            // notification is the selected UI object. The action button takes priority whenever it
            // is active.
            if (EventSystem.current.currentSelectedGameObject == GetComponentInChildren<Button>().gameObject && GameInputManager.GetKeyUp(GameInputManager.Control.Select)) {
                if (notificationActionButton.isActiveAndEnabled) {
                    notificationActionButton.onClick.Invoke();
                } else {
                    notificationInfoButton.onClick.Invoke();
                }
            }
        }

        /// <summary>
        /// Returns false without changing anything while an earlier popup is still animating, so
        /// the caller can keep the data and try again.
        /// </summary>
        public bool PopupWithData(NotificationData notificationData) {
            if (animating) return false;
            InitialiseForPopup();
            data = notificationData;
            if (timeAgoText != null) timeAgoText.text = GetTimeAgoTextFromPushTime(notificationData.pushTime);
            notificationText.text = notificationData.text;
            newlyViewedNotifier.SetActive(!notificationData.viewed);
            // A popup has no sibling rows, so its marker pulse needs no phase offset.
            newlyViewedNotifierAnimationOffset = 0;

            Popup();
            return true;
        }

        private void InitialiseForPopup() {
            // The positions are cached on the first call: the current spot becomes the target, and
            // the start is half a screen height below it. For example, y = 500 on a 1080-pixel
            // screen gives a start y of -40. The zero check stops later calls from overwriting the
            // cached values.
            if (popupStartPosition.IsUnityNull() || popupStartPosition == Vector3.zero) popupStartPosition = transform.position - Vector3.up * (Screen.height * 0.5f);
            if (popupTargetPosition.IsUnityNull() || popupTargetPosition == Vector3.zero) popupTargetPosition = transform.position;
            transform.position = popupStartPosition;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// indexInFullView defaults to -1, which Max(0) turns into a phase offset of 0.
        /// </summary>
        public void PopulateWithData(NotificationData notificationData, int indexInFullView = -1) {
            data = notificationData;
            if (timeAgoText != null) timeAgoText.text = GetTimeAgoTextFromPushTime(notificationData.pushTime);
            notificationText.text = notificationData.text;
            newlyViewedNotifier.SetActive(!notificationData.viewed);
            newlyViewedNotifierAnimationOffset = indexInFullView.Max(0);

            // action
            bool isInAction = SceneManager.GetActiveScene().name == "The Flock";
            // Inside "The Flock" only the info button is shown. In any other scene only the action
            // button is shown, and it travels there.
            notificationActionButton.gameObject.SetActive(!isInAction);
            notificationInfoButton.gameObject.SetActive(isInAction);
            // Listeners are cleared before adding so that a reused row does not stack handlers
            // from earlier data.
            notificationActionButton.onClick.RemoveAllListeners();
            notificationActionButton.onClick.AddListener(() => {
                PopupManager.Close(false);
                Transition.ToScene("The Flock", Transition.Type.curtains);
            });
            notificationInfoButton.onClick.RemoveAllListeners();
            notificationInfoButton.onClick.AddListener(() => {
                // The handler reads the data field when clicked, not when wired, so it shows the
                // detail text of whatever data was populated last.
                PopupManager.AddToQueue(new SingleButtonNoTitle {
                    message = data.detailText,
                    buttonLabel = "Okay",
                    buttonAction = () => {
                        // Pressing Okay queues the notifications window again before closing the
                        // message, which returns the player to the list.
                        PopupManager.AddToQueue(new NotificationsWindow());
                        PopupManager.Close(false);
                    },
                });
                // The current popup closes after the message is queued, so the message takes its
                // place.
                PopupManager.Close(false);
            });
        }

        private void Popup() {
            Debug.Log("popping up...");
            // Both buttons are hidden, which makes a popup display-only, so the Select handling in
            // Update has nothing visible to press.
            notificationActionButton.gameObject.SetActive(false);
            notificationInfoButton.gameObject.SetActive(false);
            animating = true;
            // The sequence runs 1 s in, holds for 3 s, takes 1 s out and waits 1 s more. About 6 s
            // after the call, the manager is told notifications are active, the flag clears and
            // the object is turned off.
            Co.Animate(1, f => {
                transform.position = f.Lerp(popupStartPosition, popupTargetPosition);
            }, popupEntryAnimationCurve).Wait(3)
                .Animate(1, f => {
                    transform.position = f.Lerp(popupTargetPosition, popupStartPosition);
                }, popupExitAnimationCurve).Wait(1)
                .Then(() => {
                    NotificationsManager.instance.SetNotificationsActive(true);
                    animating = false;
                    gameObject.SetActive(false);
                });
        }

        public void StopPopupAnimation() {
        }

        private string GetTimeAgoTextFromPushTime(float pushTime) {
            // Both times are in the profile's game time. Any delta under 1, including a negative
            // one, shows "0s".
            float deltaTime = SaveData.profile.gameTime - pushTime;
            if (deltaTime < 1f) return "0s";
            if (deltaTime < 60f) return $"{Mathf.Floor(deltaTime)}s";
            if (deltaTime < 60f * 60f) return $"{Mathf.Floor(deltaTime / 60f)}m";
            if (deltaTime < 60f * 60f * 24f) return $"{Mathf.Floor(deltaTime / (60f * 60f))}h";
            // Months count as 30 days and years as 12 such months (360 days). For example, a delta
            // of 3700 is under 86400, so it shows floor(3700/3600) = "1h".
            if (deltaTime < 60f * 60f * 24f * 30f) return $"{Mathf.Floor(deltaTime / (60f * 60f * 24f))}d";
            if (deltaTime < 60f * 60f * 24f * 30f * 12f) return $"{Mathf.Floor(deltaTime / (60f * 60f * 24f * 30f))}mo";
            return $"{Mathf.Floor(deltaTime / (60f * 60f * 24f * 30f * 12f))}y";
        }
    }
}
