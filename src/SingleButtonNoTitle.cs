using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mivoza;
using static Mivoza.PopupManager;

public class SingleButtonNoTitle : Popup
{
    public string message;
    public string buttonLabel;
    public System.Action buttonAction;
    public Color highlightColour = "E36A6A".HexToColor();

    public override void Show()
    {
        prefabName = "SingleButtonNoTitle";
        base.Show();

        Button singleButton = window.GetComponentInChildren<Button>();
        window.GetComponentsInChildren<TextMeshProUGUI>().Extract(out TextMeshProUGUI labelText, out TextMeshProUGUI buttonText);

        singleButton.onClick.AddListener(() =>
        {
            buttonAction?.Invoke();
            Close(false);
        });

        // Asterisks toggle the highlight colour, so "*x*" shows x coloured.
        labelText.text = ParseHighlights(message, highlightColour);
        buttonText.text = buttonLabel;

        //The width of a message card should change based on the amount of words in your message.
        //The reason for this ridiculously specific logic is because an autosize text box cannot have its height changed.
        //Since an autosize text box's height is determined by the size of the text within it, we need to instead derive this size based off the text.
        if (labelText.text.Length > 100)
            labelText.transform.parent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 850);
        // Runs after the 100-character check, so long texts end up at 1200 width instead of 850.
        if (labelText.text.Length > 190)
            labelText.transform.parent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1200);
    }

    public static string ParseHighlights(string input, Color highlightColour)
    {
        bool open = false;
        string output = "";
        for (int i = 0; i < input.Length; i++)
        {
            if (input[i] == '*')
            {
                // An unmatched asterisk leaves a colour tag open until the end of the text.
                output += open ? "</color>" : "<color=#" + highlightColour.ColorToHex() + ">";
                open = !open;
            }
            else output += input[i];
        }
        return output;
    }
}
