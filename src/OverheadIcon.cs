/*
 * Floats an icon over a world point. Show instantiates the cached canvas prefab and Init pops it
 * in with an elastic scale and fade. LateUpdate converts the fixed world position to canvas space
 * every frame and makes the first child float. Hide shrinks and fades it, then destroys the
 * object.
 */
using Mivoza;
using UnityEngine;
using UnityEngine.UI;

public class OverheadIcon : MonoBehaviour
{
    public Transform container;
    public CanvasGroup canvasGroup;
    public Image icon;

    Vector3 worldPosition;

    void LateUpdate()
    {
        container.localPosition = ((Vector3)GetComponent<Canvas>().WorldToCanvasPosition(worldPosition));
        // Passing GetHashCode gives each icon its own value for the float call.
        container.GetChild(0).Float(Vector3.zero, 10, 2, GetHashCode(), true);
    }

    public static OverheadIcon Show(Vector3 worldPosition, Sprite iconSprite)
    {
        var overheadIconCanvas = ResourcesCache.Instantiate("Overhead Icon Canvas").GetComponent<OverheadIcon>();
        overheadIconCanvas.Init(worldPosition, iconSprite);
        return overheadIconCanvas;
    }

    /// <summary>
    /// A multiplier read inside the animation callbacks, so setting it right after Show still
    /// affects the pop-in.
    /// </summary>
    internal float scale = 1f;
    void Init(Vector3 worldPosition, Sprite iconSprite)
    {
        this.worldPosition = worldPosition;
        container.SetScaleXYZ(0);
        icon.sprite = iconSprite;
        canvasGroup.alpha = 0;

        Co.Animate(0.5f, f =>
        {
            container.SetScaleXYZ(f * scale);
            canvasGroup.alpha = f;
        }, Co.Ease.OutElastic);
    }

    public void Hide()
    {
        Co.Animate(0.3f, f =>
          {
              container.SetScaleXYZ((1 - f) * scale);
              canvasGroup.alpha = 1 - f;
          }, Co.Ease.In).Then(() => Destroy(gameObject)).Unscaled();
    }
}
