/*
 * A popup with a title, a message and three labelled buttons. Each button runs its optional action
 * and then closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Mivoza;
using TMPro;
using static Mivoza.PopupManager;

public class ThreeButtonTitle : Popup
{
    public string title;
    public string message;
    public string leftButtonLabel = "Cancel";
    public string middleButtonLabel = "Retry";
    public string rightButtonLabel = "Okay";
    public System.Action leftButtonAction;
    public System.Action middleButtonAction;
    public System.Action rightButtonAction;

    public override void Show()
    {
        prefabName = "ThreeButtonTitle";
        base.Show();

        // The out variables name the text components in the order message, title, left, middle,
        // right, which the prefab's hierarchy has to follow.
        window.GetComponentsInChildren<TextMeshProUGUI>().Extract(out TextMeshProUGUI msgText, out TextMeshProUGUI titleText, out TextMeshProUGUI leftButtonText, out TextMeshProUGUI middleButtonText, out TextMeshProUGUI rightButtonText);
        window.GetComponentsInChildren<Button>().Extract(out Button leftButton, out Button middleButton, out Button rightButton);
        
        leftButton.onClick.AddListener(() =>
        {
            // A null action is skipped and the popup still closes.
            leftButtonAction?.Invoke();
            Close(false);
        });
        middleButton.onClick.AddListener(() =>
        {
            middleButtonAction?.Invoke();
            Close(false);
        });
        rightButton.onClick.AddListener(() =>
        {
            rightButtonAction?.Invoke();
            Close(false);
        });

        // The message is used as given, without the asterisk highlighting that TwoButtonTitle
        // applies.
        msgText.text = message;
        titleText.text = title;
        leftButtonText.text = leftButtonLabel;
        middleButtonText.text = middleButtonLabel;
        rightButtonText.text = rightButtonLabel;
    }
}
