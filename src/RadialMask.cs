/*
 * Drives a radial fill image and a hand that sweeps with it, and pops the object in with a scale
 * animation when it is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using Mivoza;
using Random = UnityEngine.Random;

public class RadialMask : MonoBehaviour
{
    public RectTransform moveHand;
    public Image backgroundFillImage;

    private void Start()
    {
        UpdateFill(0);
    }

    public void UpdateFill(float percentage)
    {
        percentage = Mathf.Clamp(percentage, 0, 1);
        backgroundFillImage.fillAmount = percentage;
        // The hand turns backwards as the fill grows; for example 0.25 gives 270 degrees and 1
        // gives 0.
        moveHand.eulerAngles = new Vector3(0, 0, 360 - (360 * percentage));
    }

    public void SetActive(bool value)
    {
        if(value)
        {
            Vector3 originalScale = gameObject.transform.localScale;
            void HandMoveAnimation(float f)
            {
                float x = f.Lerp(0, originalScale.x);
                float y = f.Lerp(0, originalScale.y);
                float z = f.Lerp(0, originalScale.z);
                gameObject.transform.localScale = new Vector3(x, y, z);
            }
            // Grows the scale from zero to its current value over 0.3 s with an elastic ease.
            Co.Animate(0.3f, HandMoveAnimation, Co.Ease.OutElastic);
        }
        gameObject.SetActive(value);
    }
}
