/*
 * Pauses by setting the time scale to zero and queues a pause popup whose buttons restore the time
 * scale to 1 and then leave for a given scene, reload the current one or just resume. Both entry
 * points do nothing when a popup is already showing or the time scale is below 0.5, so the menu
 * cannot open a second time while paused.
 */
using UnityEngine;

using Mivoza;

public class PauseMenu : MonoBehaviour
{
    public static void Open(string message, string scene)
    {
        // An empty action means Exit only restores time and changes scene.
        OpenWithExitAction(message, scene, () => {});
    }

    public static void OpenWithExitAction(string message, string scene, System.Action action)
    {
        if (PopupManager.popupShowing || Time.timeScale < 0.5f)
        {
            return;
        }
        Time.timeScale = 0;
        PopupManager.AddToQueue(new TwoButtonTitle{
            title = "Paused",
            message = message,
            leftButtonLabel = "Exit",
            leftButtonAction = () =>
            {
                // The caller's action runs before the transition starts, and time is restored only
                // after both.
                action();
                Transition.ToScene(scene);
                Time.timeScale = 1;
            },
            rightButtonLabel = "Cancel",
            rightButtonAction = () => Time.timeScale = 1
        });
    }

    public static void OpenWithRetryButton(string message, string scene)
    {
        if (PopupManager.popupShowing || Time.timeScale < 0.5f)
        {
            return;
        }
        Time.timeScale = 0;
        PopupManager.AddToQueue(new ThreeButtonTitle
        {
            title = "Paused",
            message = message,
            leftButtonLabel = "Exit",
            leftButtonAction = () => {
                Time.timeScale = 1;
                Transition.ToScene(scene);
            },
            middleButtonLabel = "Retry",
            middleButtonAction = () => {
                Time.timeScale = 1;
                // Retry reloads Game.sceneName, not the scene argument that Exit uses.
                Transition.ToScene(Game.sceneName);
            },
            rightButtonLabel = "Cancel",
            rightButtonAction = () => Time.timeScale = 1
        });
    }
}
