// Stand-in for UnityEngine.UI's graphics, canvas helpers and layout (plain: keep what is set, draw nothing).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Graphic : UIBehaviour
    {
        static Material s_DefaultMaterial;
        Material m_Material;
        Color m_Color = Color.white;

        public virtual Color color { get => m_Color; set => m_Color = value; }

        public virtual Material material
        {
            get
            {
                if (m_Material != null) return m_Material;
                if (s_DefaultMaterial == null) s_DefaultMaterial = new Material(Shader.Find("UI/Default"));
                return s_DefaultMaterial;
            }
            set => m_Material = value;
        }

        public virtual Material materialForRendering => material;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public virtual bool raycastTarget { get; set; } = true;
        /// <summary>
        /// Image inherits this empty body here, unlike Unity, where Image resizes itself to its
        /// sprite's native size.
        /// </summary>
        public virtual void SetNativeSize() { }
    }

    public partial class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic
    {
        float m_FillAmount = 1f, m_PixelsPerUnitMultiplier = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = System.Math.Clamp(value, 0f, 1f); }
        public float pixelsPerUnitMultiplier { get => m_PixelsPerUnitMultiplier; set => m_PixelsPerUnitMultiplier = System.Math.Max(0.01f, value); }
    }

    public partial class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class Mask : UIBehaviour { }

    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
    }

    public partial class GraphicRaycaster : BaseRaycaster { }

    [RequireComponent(typeof(RectTransform))]
    public partial class LayoutGroup : UIBehaviour { }

    public partial class GridLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// Children are never placed in this stub; Unity's GridLayoutGroup lays them out in cells
        /// of this size.
        /// </summary>
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
    }
}
