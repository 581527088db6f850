// Stand-in for the Highlighters outline asset and its URP renderer feature (plain: settings and renderers kept, nothing drawn).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Highlighters
{
    public enum DepthMask { OutlineAndBody }

    public partial class HighlighterSettings
    {
        public DepthMask DepthMask { get; set; }
        public bool UseMeshOutline { get; set; }
        public float MeshOutlineThickness { get; set; }
        public bool UseOuterGlow { get; set; }
        public float BoxBlurSize { get; set; }
        public float BlurRenderScale { get; set; }
        public float BlurIterations { get; set; }
        public float BlurIntensity { get; set; }
        public float BlurIntensityMultiplier { get; set; }
        public float BlurAdaptiveThickness { get; set; }
        public float CameraDistanceMultiplier { get; set; }
    }

    public partial class HighlighterRenderer
    {
        readonly int submeshCount;
        public Renderer renderer;
        public bool overrideMeshThickness;
        public float meshThickness;
        public Color colour;

        public HighlighterRenderer(Renderer renderer, int submeshCount)
        {
            this.renderer = renderer;
            this.submeshCount = submeshCount;
        }
    }

    public partial class Highlighter : MonoBehaviour
    {
        static int s_NextId;
        int m_Id = ++s_NextId;

        public int ID => m_Id;
        public int priority { get; set; }
        public HighlighterSettings Settings { get; set; } = new HighlighterSettings();
        public List<HighlighterRenderer> Renderers { get; set; } = new List<HighlighterRenderer>();

        public void Setup() { }
        public static void HighlightersNeedReset() { }
        public static void HighlighterValidate(int id) { }
    }

    public partial class HighlighterTrigger : MonoBehaviour
    {
        bool triggeringState;
        public void ChangeTriggeringState(bool state) => triggeringState = state;
        public void TriggerHit() { }
    }

    public partial class TriggerWrapper : MonoBehaviour
    {
        public Highlighter highlighter;
        protected virtual void TriggeringStarted() { }
        protected virtual void TriggeringEnded() { }
    }

    public partial class SimpleHit : MonoBehaviour
    {
        protected virtual void Start() { }
        protected virtual void HitTrigger() { }
    }
}

namespace Highlighters_URP
{
    public partial class HighlightsManagerURP : ScriptableRendererFeature
    {
        public enum RenderEvent { BeforeTransparents, AfterTransparents }

        static HighlightsManagerURP s_Instance;

        // No render pipeline asset creates the feature here, so the first use makes one.
        public static HighlightsManagerURP instance
        {
            get
            {
                if (s_Instance == null) s_Instance = new HighlightsManagerURP();
                return s_Instance;
            }
        }

        /// <summary>
        /// Both methods are empty here, so no highlighter is registered or drawn; in Highlighters
        /// the feature keeps the added highlighters and renders their outlines.
        /// </summary>
        public void AddHighlighter(Highlighters.Highlighter highlighter) { }
        public void UpdateRenderers(Highlighters.Highlighter highlighter) { }
    }
}
