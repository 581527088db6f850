using System.Linq;
using Highlighters_URP;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Looks after two features of the URP renderer: where the Highlighters outlines are drawn
/// (behind or in front of transparent objects), and the blur behind popups and the HUD.
/// Created on first use and kept across scene loads.
/// </summary>
public class OutlineHelper : MonoBehaviour
{
    private static OutlineHelper _instance;

    public static OutlineHelper instance
    {
        get
        {
            if (!_instance)
            {
                GameObject go = new GameObject("Outline Helper");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<OutlineHelper>();
            }

            return _instance;
        }
    }

    public ScriptableRendererData urpRenderer;

    private void Awake()
    {
        // No renderer asset is assigned to an object made in code, so it gets one holding the two features.
        if (urpRenderer) return;
        urpRenderer = ScriptableObject.CreateInstance<ScriptableRendererData>();
        urpRenderer.rendererFeatures.Add(HighlightsManagerURP.instance);
        urpRenderer.rendererFeatures.Add(ScriptableObject.CreateInstance<UniversalBlurFeature>());
    }

    private HighlightsManagerURP highlights => urpRenderer.rendererFeatures.OfType<HighlightsManagerURP>().First();

    public static HighlightsManagerURP.RenderEvent GetRenderEvent() => instance.highlights.renderEvent;

    public static void RenderBehindTransparents() => SetRenderEvent(HighlightsManagerURP.RenderEvent.BeforeTransparents);

    public static void RenderInFrontOfTransparents() => SetRenderEvent(HighlightsManagerURP.RenderEvent.AfterTransparents);

    private static void SetRenderEvent(HighlightsManagerURP.RenderEvent renderEvent)
    {
        instance.highlights.renderEvent = renderEvent;
        instance.urpRenderer.SetDirty();
    }

    /// <summary>
    /// Puts the blur feature back on the renderer if it is missing and gives it at least one iteration.
    /// </summary>
    public static void MakeSureBlurIsWorking()
    {
        UniversalBlurFeature blur = instance.urpRenderer.rendererFeatures.OfType<UniversalBlurFeature>().FirstOrDefault();
        if (!blur)
        {
            blur = ScriptableObject.CreateInstance<UniversalBlurFeature>();
            instance.urpRenderer.rendererFeatures.Add(blur);
        }

        blur.iterations = Mathf.Max(blur.iterations, 1);
        instance.urpRenderer.SetDirty();
    }
}
