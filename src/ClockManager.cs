/*
 * Slides a clock panel between an on-screen anchored position and an off-screen one, and turns a
 * clock hand from a 0–1 time value. Show, Stay and Hide share the hidden, animating, toHide and
 * toStay flags. While animating is set, Hide only queues itself through toHide and Stay sets
 * toStay. Update runs a queued Hide once animating clears, as long as no Stay is pending. Every
 * scene load also calls Hide.
 */
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mivoza;

public class ClockManager : MonoBehaviour
{
    public RectTransform clockRectTransform;

    public GameObject day;
    public GameObject night;
    public GameObject textCenterPoint;

    /// <summary>
    /// Resting on-screen anchored position, read from the layout in Awake.
    /// </summary>
    private Vector2 position;
    private Vector2 offScreenPosition;
    private RectTransform rectTransform;
    private readonly float clockMoveSize = 500;
    bool hidden;
    bool animating;
    bool toHide;
    bool toStay;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        position = rectTransform.anchoredPosition;
        // Adds (position.x + 500, position.y - 500) to position, so x doubles plus 500 and y
        // doubles minus 500; position (100, 50) gives (700, -400).
        offScreenPosition = (position) + new Vector2(position.x + clockMoveSize, position.y - clockMoveSize);
        // Starts off screen so the first Show or Stay slides in, matching hidden = true below.
        rectTransform.anchoredPosition = offScreenPosition;

        hidden = true;

        SceneManager.sceneLoaded += (_, _) => { Hide(); }; 
    }

    private void Update()
    {
        if (animating)
        {
            return;
        }

        // Runs a Hide that was requested mid-animation, unless a later Stay cancelled it.
        if (!toStay && toHide)
        {
            Hide();
        }
    }

    public void UpdateTime(float value)
    {
        float from = -140;
        float to = 220;
        // Mathf.Lerp clamps value to 0–1, so 0 gives -140 degrees, 0.5 gives 40 and 1 gives 220, a
        // full 360 degree sweep.
        float rot = Mathf.Lerp(from, to, value);
        clockRectTransform.eulerAngles = new Vector3(0, 0, rot);
    }

    public void Show(bool isNight)
    {
        // Calls made while anything is animating are dropped, not queued.
        if (animating)
        {
            return;
        }

        animating = true;

        if (hidden)
        {
            // Hidden path: picks the day or night art, resets the text to zero scale and full
            // alpha, then the chained lambdas slide the panel in, grow the text from 0 to 1, and
            // slide it back out unless Stay arrived meanwhile.
            day.SetActive(!isNight);
            night.SetActive(isNight);

            textCenterPoint.transform.SetScaleXYZ(0);
            
            textCenterPoint.GetComponentsInChildren<Image>().ForEach(x => x.SetAlpha(1));

            Co.Animate(0.5f, f => rectTransform.anchoredPosition = f.Lerp(offScreenPosition, position), Co.Ease.Out)
                         .Animate(0.5f, f => textCenterPoint.transform.SetScaleXYZ(f.Lerp(0f, 1f)), Co.Ease.Out)
                         .Wait(2f)
                         .If(() =>
                         {
                             // When Stay is pending the slide-out is skipped and the panel stays
                             // on screen and is marked as shown.
                             if (!toStay)
                             {
                                 return true;
                             }

                             hidden = false;
                             toStay = false;
                             animating = false;
                             return false;
                         })
                         .Animate(0.3f, f => rectTransform.anchoredPosition = f.Lerp(position, offScreenPosition), Co.Ease.In)
                         .Then(() => animating = false);
            // Set right after the sequence is built, so after a normal run the panel counts as
            // hidden; only the Stay branch of the If lambda sets it false.
            hidden = true;
        }
        else
        {
            // Panel already on screen after Stay: it stays in place and only the text images fade
            // from alpha 0 to 1 and back to 0.
            print("Show Night text");
            day.SetActive(!isNight);
            night.SetActive(isNight);
            textCenterPoint.GetComponentsInChildren<Image>().ForEach(x => x.SetAlpha(0));
            Co
                .Animate(1, f => { textCenterPoint.GetComponentsInChildren<Image>().ForEach(x => x.SetAlpha(f)); }, Co.Ease.Linear)
                .Wait(1)
                .Animate(1, f => { textCenterPoint.GetComponentsInChildren<Image>().ForEach(x => x.SetAlpha(1 - f)); }, Co.Ease.Linear)
                .Then(() => animating = false);
        }
    }

    public void Stay()
    {
        // A Stay during an animation cancels a queued Hide and sets the flag that the Show
        // sequence checks before sliding out.
        if (animating)
        {
            toStay = true;
            toHide = false;
            return;
        }

        // A Stay while shown does nothing; from hidden it slides in with both day and night art
        // off and the text scaled to 1.2, then stays shown.
        if (!hidden)
        {
            return;
        }

        toHide = false;
        toStay = false;
        animating = true;
        hidden = false;

        day.SetActive(false);
        night.SetActive(false);
        
        Co.Animate(0.5f, f => rectTransform.anchoredPosition = f.Lerp(offScreenPosition, position), Co.Ease.Out)
                     .Animate(0.5f, f => textCenterPoint.transform.SetScaleXYZ(f.Lerp(0f, 1.2f)), Co.Ease.Out)
                     .Then(() => animating = false);
    }

    public void Hide()
    {
        if (animating)
        {
            toHide = true;
            return;
        }

        // Hiding an already hidden panel changes no flags.
        if (hidden)
        {
            return;
        }

        // Clears both pending requests so Update does not run Hide again after this slide-out.
        toStay = false;
        toHide = false;
        animating = true;
        hidden = true;

        Co.Animate(0.3f, f => rectTransform.anchoredPosition = f.Lerp(position, offScreenPosition), Co.Ease.In)
                     .Then(() => animating = false);
    }
}
