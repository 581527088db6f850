/*
 * Slides a sign vertically toward -25 when ShowSign is true and toward -270 otherwise; the base
 * ShowSign always returns false, so only an override can show it.
 */
using UnityEngine;
using UnityEngine.UI;
using static Mivoza.Co;
using static Mivoza.ExtensionMethods;

public class SignUI : MonoBehaviour
{
    public RectTransform rectTransform;
    private float y;
    private float yVelocity;

    void Start()
    {
    }

    void Update()
    {
        // Uses unscaled delta time when timeScale is 0.5 or less, so the sign keeps moving while
        // the game is paused or slowed.
        y = Mathf.SmoothDamp(y, ShowSign() ? -25 : -270, ref yVelocity, 0.1f, 9999f, Time.timeScale > 0.5f ? Time.deltaTime : Time.unscaledDeltaTime);
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y);
    }

    public virtual bool ShowSign()
    {
        return false;
    }
}
