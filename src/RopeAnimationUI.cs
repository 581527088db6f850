using Mivoza;
using UnityEngine;

/// <summary>
/// A UI panel hung on ropes. AnimateIn drops mainPanel from above its resting place and lets it
/// swing to a stop; AnimateOut pulls it back up out of view. Runs on unscaled time, so it also
/// moves while the game is paused.
/// </summary>
public class RopeAnimationUI : MonoBehaviour
{
    public Transform mainPanel;
    public float hiddenHeight = 800;
    public float swingAngle = 6;

    private Vector3 restPosition;
    private bool restPositionKnown;
    private Co.Routine routine;

    private void Awake() => RememberRestPosition();

    private void RememberRestPosition()
    {
        if (restPositionKnown) return;
        if (!mainPanel) mainPanel = transform;
        restPosition = mainPanel.localPosition;
        restPositionKnown = true;
    }

    /// <summary>
    /// Drops the panel in over duration seconds; it swings swings times, each smaller, before it rests.
    /// </summary>
    public void AnimateIn(float duration = 1, int swings = 3)
    {
        RememberRestPosition();
        routine?.Stop();
        Vector3 hidden = restPosition + Vector3.up * hiddenHeight;
        AnimationCurve drop = Co.GetCurve(Co.Ease.OutElastic);
        // The drop ends halfway through; the swings die away over the whole duration.
        routine = Co.Animate(duration, f =>
        {
            mainPanel.localPosition = Co.Lerp(drop.Evaluate(Mathf.Clamp01(f * 2)), hidden, restPosition);
            mainPanel.localEulerAngles = Vector3.forward * swingAngle * Mathf.Sin(f * swings * Mathf.PI) * (1 - f);
        }).Unscaled();
    }

    public void AnimateOut()
    {
        RememberRestPosition();
        routine?.Stop();
        Vector3 start = mainPanel.localPosition;
        Vector3 hidden = restPosition + Vector3.up * hiddenHeight;
        routine = Co.Animate(0.3f, f => mainPanel.localPosition = Co.Lerp(f, start, hidden), Co.Ease.In).Unscaled();
    }

    /// <summary>
    /// Puts the panel straight at rest, as if AnimateIn had finished.
    /// </summary>
    public void MoveToAnimationEndPosition()
    {
        RememberRestPosition();
        routine?.Stop();
        mainPanel.localPosition = restPosition;
        mainPanel.localEulerAngles = Vector3.zero;
    }
}
