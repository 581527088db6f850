/*
 * UI entry that shows an icon with a "+N" amount and can fade its text and image together.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryUIAdder : CanvasObject
{
    public TextMeshProUGUI text;
    public Image image;

    public void UpdateData(int xpAmount, Sprite icon)
    {
        // A zero amount shows blank text, and 5 shows "+5".
        if(xpAmount == 0)
        {
            text.text = "";
        }
        else
        {
            text.text = string.Format("+{0}", xpAmount);
        }
        image.sprite = icon;
    }

    public void SetTransparency(float value)
    {
        // Only the alpha channel is changed, so the colours stay the same.
        Color col = text.color;
        col.a = value;
        text.color = col;
        col = image.color;
        col.a = value;
        image.color = col;
    }
}
