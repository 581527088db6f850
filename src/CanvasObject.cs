/*
 * Base for screen-space popups that track a world point and destroy themselves when their
 * animation ends. ShowSpeakBubble scales the popup along a size curve while fadeObject receives
 * fade-curve values. ShowItem moves it along X and Y curves scaled by a random 0.5 to 1.5 factor,
 * then shrinks it to nothing over the last 0.1 s. Update reprojects the tracked point plus offset
 * every frame, and a tracked transform takes precedence over the stored position while it exists.
 */
using System;
using UnityEngine;
using Mivoza;

public class CanvasObject : MonoBehaviour
{
    private Vector3 trackingPosition;
    private Transform trackingTransform;
    private RectTransform rectTransform;
    public Vector3 offset;
    
    public void ShowSpeakBubble(AnimationCurve sizeCurve, float thoughtShowTime, Transform inTrackingTransform, AnimationCurve fadeCurve, Action<float> fadeObject, Vector3 newOffset = new Vector3())
    {
        // The transform is kept so the popup follows it as it moves; the position passed on is
        // only the fallback once the transform is gone.
        this.trackingTransform = inTrackingTransform;
        ShowSpeakBubble(sizeCurve, thoughtShowTime, inTrackingTransform.position, fadeCurve, fadeObject,  newOffset);
    }

    public void ShowSpeakBubble(AnimationCurve sizeCurve, float thoughtShowTime, Vector3 inTrackingPosition, AnimationCurve fadeCurve, Action<float> fadeObject, Vector3 newOffset = new Vector3())
    {
        transform.SetScaleXYZ(0);
        trackingPosition = inTrackingPosition;
        gameObject.SetActive(true);
        offset = newOffset;
        
        Co.Animate(thoughtShowTime, f=> transform.SetScaleXYZ(f), sizeCurve).Then(() =>
        {
            Destroy(gameObject);
        });
        Co.Animate(thoughtShowTime, fadeObject, fadeCurve);
    }

    public Vector3 ShowItem(AnimationCurve itemX, AnimationCurve itemY, float thoughtShowTime, Vector3 inTrackingPosition, bool flipAnimation)
    {
        trackingPosition = inTrackingPosition;

        transform.SetScaleXYZ(1);
        float randomRange =UnityEngine.Random.Range(.5f, 1.5f);
        // This local is the flight's end point: each curve is evaluated at 1, X is mirrored when
        // flipped, and both are multiplied by the random factor. It is returned so a follow-up
        // popup can appear there.
        Vector3 offset = new Vector3
        {
            x = flipAnimation ? -itemX.Evaluate(1f) : itemX.Evaluate(1f),
            y = itemY.Evaluate(1f)
        } * randomRange;

        UpdatePosition();
        
        gameObject.SetActive(true);
        float startDelay = 0.1f;
        Co.Animate(thoughtShowTime - startDelay, f =>
        {
            this.offset.x = flipAnimation ? -f : f;
            this.offset.x *= randomRange;
        }, itemX);
        Co.Animate(thoughtShowTime - startDelay,  f =>
        {
            this.offset.y = f *randomRange;
        }, itemY).Animate(startDelay ,f =>
        {
            transform.SetScaleXYZ(f.Lerp(1,0));
        }, Co.Ease.Linear).Then(() =>
        {
            Destroy(gameObject);
        });
        return offset;
    }

    protected virtual void Awake()
    {
        // The popup stays hidden with zero offset until a Show method activates it.
        gameObject.SetActive(false);
        offset = Vector3.zero;
    }
    private void Update()
    {
        if(!transform) return;
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        var position =
            CameraFinder.main.WorldToScreenPoint((trackingTransform ? trackingTransform.position : trackingPosition) + offset);
        transform.position = position;
    }
}
