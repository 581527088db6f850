/*
 * Plays a repeating shine sweep across an Image by moving the "_ShineWipeTex" offset on its
 * rendering material, and can also pulse the transform's scale. StartShine schedules one
 * wait-then-sweep routine that calls StartShine again when it ends. The loop continues until
 * StopShine or OnDestroy stops the stored routine.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.VisualScripting;
using Mivoza;

public class ShineWipe : MonoBehaviour
{
    public float duration = 0.5f;
    public float delayMin = 2, delayMax = 4;
    public float initialDelay;
    public bool useStart;
    public float scaleAmount = 1.1f;
    public bool scale;
    public Image image;
    Co.Routine routine;
    /// <summary>
    /// True only while the sweep animation itself runs, not during the wait before it.
    /// </summary>
    bool isRunning;

    void Start()
    {
        if (useStart) StartShine();
    }
    bool firstWipe = true;
    public void StartShine()
    {
        if (image.IsUnityNull()) return;
        // Parks the shine at offset 1 so nothing shows during the delay.
        image.materialForRendering.SetTextureOffset("_ShineWipeTex", Vector2.right * 1);
        isRunning = false;
        // The delay is a random value between delayMin and delayMax, plus initialDelay on the
        // first call only; firstWipe is cleared after the routine is scheduled.
        routine = Co.Wait(UnityEngine.Random.Range(delayMin, delayMax) + (firstWipe ? initialDelay : 0))
                    .Animate(duration, f =>
                {
                    isRunning = true;
                    if (image.IsUnityNull()) return;
                    image.materialForRendering.SetTextureOffset("_ShineWipeTex", Vector2.right * f.Lerp(1, -2));
                    if (scale)
                    {
                        // Doubling f runs the Hump curve over the first half of the sweep and
                        // holds its end value for the second half; at f = 0.25 the curve is read
                        // at 0.5.
                        var t = Co.GetCurve(Co.Ease.Hump).Evaluate((f * 2).Clamp(0, 1));
                        transform.SetScaleXY(t.Lerp(1, scaleAmount));
                    }
                }, Co.Ease.Linear)
                    .Then(() =>
                    {
                        isRunning = false;
                        StartShine();
                    });
        firstWipe = false;
    }
    public void StopShine()
    {
        if (!routine.IsUnityNull() && routine.running)
        {
            routine.Stop();
        }
    }
    public bool IsShineRunning()
    {
        // Reports true during the delay as well as the sweep, for as long as the routine runs.
        if (!routine.IsUnityNull() && routine.running) return true;
        return isRunning;
    }
    void OnDestroy()
    {
        if (!routine.IsUnityNull() && routine.running)
        {
            routine.Stop();
        }
    }
}
