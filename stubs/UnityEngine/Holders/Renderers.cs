// Stand-in for UnityEngine's renderers, TextMesh and Light (plain: keep what is set; a renderer starts with one Material).
namespace UnityEngine
{
    public partial class Renderer : Component
    {
        Material[] mats = { new Material() };

        public bool enabled { get; set; } = true;
        public Material material
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }
        /// <summary>
        /// material and sharedMaterial give the same object here; Unity's material getter first
        /// swaps in a copy owned by this renderer.
        /// </summary>
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get => mats; set => mats = value ?? new Material[0]; }
        public Material[] sharedMaterials { get => mats; set => mats = value ?? new Material[0]; }
        // Nothing is drawn: zero-sized bounds at the object's position, never visible.
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public bool isVisible => false;
    }

    public partial class MeshRenderer : Renderer { }
    public partial class SkinnedMeshRenderer : Renderer { }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; }
    }

    public partial class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, System.Math.Max(0, value));
        }
        public Color endColor { get; set; } = Color.white;
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < positions.Length) positions[index] = position; }
        public void SetPositions(Vector3[] newPositions)
        {
            System.Array.Copy(newPositions, positions, System.Math.Min(newPositions.Length, positions.Length));
        }
    }

    public partial class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
        /// <summary>
        /// Does nothing here; Unity removes the trail's points.
        /// </summary>
        public void Clear() { }
    }

    public partial class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public partial class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }
}
