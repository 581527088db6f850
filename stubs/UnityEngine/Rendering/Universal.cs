// Stand-in for UnityEngine.Rendering.Universal (URP): decal projector, colour adjustments, renderer features, camera data (plain: keep what is set).
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, FastApproximateAntialiasing }

    public partial class DecalProjector : MonoBehaviour
    {
        public float fadeFactor { get; set; } = 1f;
        public float fadeScale { get; set; } = 0.9f;
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 pivot { get; set; }
    }

    public partial class ColorAdjustments : VolumeComponent
    {
        public VolumeParameter<float> postExposure = new VolumeParameter<float>();
    }

    public partial class ScriptableRendererFeature : ScriptableObject { }

    public partial class ScriptableRendererData : ScriptableObject
    {
        public List<ScriptableRendererFeature> rendererFeatures { get; } = new List<ScriptableRendererFeature>();
        /// <summary>
        /// This does nothing, whereas URP's SetDirty marks the data so its renderer is rebuilt with
        /// the changed features.
        /// </summary>
        public void SetDirty() { }
    }

    public partial class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing { get; set; }
    }
}

namespace UnityEngine
{
    // Declared in UnityEngine: the caller (SettingsManager) reaches it without importing the URP namespace.
    public static partial class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }
}
