/*
 * A popup with a title, a message and two labelled buttons, each running an optional action and
 * then closing the popup. Asterisks in the message mark highlighted spans.
 */
using UnityEngine;
using UnityEngine.UI;
using Mivoza;
using TMPro;
using static Mivoza.PopupManager;

public class TwoButtonTitle : Popup
{
    public string title;
    public string message;
    public string leftButtonLabel = "Cancel";
    public string rightButtonLabel = "Okay";
    public Color highlightColour = "E36A6A".HexToColor();
    public System.Action leftButtonAction;
    public System.Action rightButtonAction;

    public override void Show()
    {
        prefabName = "TwoButtonTitle";
        base.Show();

        // Text components are named in the order message, title, left, right, and the buttons in
        // the order left, then right.
        window.GetComponentsInChildren<TextMeshProUGUI>().Extract(out TextMeshProUGUI messageText, out TextMeshProUGUI titleText, out TextMeshProUGUI leftButtonText, out TextMeshProUGUI rightButtonText);
        window.GetComponentsInChildren<Button>().Extract(out Button leftButton, out Button rightButton);

        leftButton.onClick.AddListener(() =>
        {
            leftButtonAction?.Invoke();
            Close(false);
        });
        rightButton.onClick.AddListener(() =>
        {
            rightButtonAction?.Invoke();
            Close(false);
        });

        // ParseHighlights turns each pair of asterisks into a colour tag using highlightColour, so
        // in "a *b* c" only b is wrapped.
        messageText.text = SingleButtonNoTitle.ParseHighlights(message, highlightColour);
        titleText.text = title;
        leftButtonText.text = leftButtonLabel;
        rightButtonText.text = rightButtonLabel;
    }
}
