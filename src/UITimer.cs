/*
 * Updates a countdown display: the text, a radial fill that drains as time passes, and a
 * background sprite sized to fit the text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public class UITimer : MonoBehaviour
{
    public TextMeshProUGUI timerText;
    public Image radialMask;
    public SpriteRenderer background;
    Color originalColour;
    RectTransform rectTransform;

    private void Awake()
    {
        originalColour = timerText.faceColor;
        rectTransform = timerText.GetComponent<RectTransform>();
    }
    public void UpdateTimer(string value, float percentageDone)
    {
        timerText.text = value;
        // The fill drains as progress rises: 0.25 done leaves 0.75 filled.
        radialMask.fillAmount = 1 - percentageDone;
        // Width is the text's width plus 0.75, and height stays fixed at 0.63.
        background.size = new Vector2(rectTransform.sizeDelta.x + .75f, .63f);
    }
}
