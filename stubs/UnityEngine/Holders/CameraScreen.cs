// Stand-in for UnityEngine's Camera, Canvas, CanvasGroup, Screen, Cursor, Gizmos, GUI and quality/render settings (plain: keep what is set).
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }
    public enum CursorLockMode { None, Locked }
    public enum TextAnchor { LowerRight }

    public partial class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Render draws nothing, so targetTexture keeps its contents, whereas Unity renders the
        /// camera's view into it.
        /// </summary>
        public void Render() { }

        // The first enabled camera (of an active object) tagged "MainCamera", else null.
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();

        // Pass-through projections: world and screen space are the same (x, y in pixels, z kept);
        // viewport is screen divided by Screen.width/height; a screen ray starts at the point and looks along +z.
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToViewportPoint(Vector3 position) => ScreenToViewportPoint(position);
        public Vector3 ViewportToWorldPoint(Vector3 position) => ViewportToScreenPoint(position);
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        public Ray ScreenPointToRay(Vector3 position) => new Ray(position, Vector3.forward);
    }

    public partial class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public RenderMode renderMode { get; set; }
        public static void ForceUpdateCanvases() { }
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public partial struct RefreshRate
    {
        public double value { get; set; }
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
    }

    // A 1920x1080 full-screen display at 60 Hz offering that one resolution.
    public static partial class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Rect safeArea => new Rect(0, 0, width, height);
        /// <summary>
        /// SetResolution does not change this value. After SetResolution(1280, 720, false), width
        /// reads 1280, but currentResolution.width and the single entry in resolutions still read
        /// 1920.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRateRatio = new RefreshRate { value = 60 } };
        public static Resolution[] resolutions => new[] { currentResolution };
        /// <summary>
        /// The new size takes effect at once. Unity applies a resolution switch only when the
        /// current frame finishes.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static partial class QualitySettings
    {
        public static int vSyncCount { get; set; }
        public static int antiAliasing { get; set; }
    }

    public static partial class RenderSettings
    {
        public static bool fog { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color fogColor { get; set; }
    }

    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawMesh(Mesh mesh) { }
        public static void DrawWireMesh(Mesh mesh) { }
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
    }

    public partial class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public partial class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static partial class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static partial class GUIUtility
    {
        /// <summary>
        /// The text is kept only in this property and never reaches the operating system's
        /// clipboard, which Unity reads and writes. It starts as an empty string.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
