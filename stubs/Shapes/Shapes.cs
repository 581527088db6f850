// Stand-in for the Shapes drawing library (plain: keeps what is set, draws nothing).
using System;
using UnityEngine;

namespace Shapes
{
    public enum LineGeometry { Volumetric3D }
    public enum ThicknessSpace { Meters }

    public partial class DrawCommand : IDisposable
    {
        public void Dispose() { }
    }

    public static partial class Draw
    {
        public static LineGeometry LineGeometry { get; set; }
        public static ThicknessSpace ThicknessSpace { get; set; }
        public static float Thickness { get; set; }
        public static Matrix4x4 Matrix { get; set; }
        /// <summary>
        /// Nothing is drawn here; in Shapes, a Draw.Line call inside a Draw.Command block adds the
        /// line to that camera's render.
        /// </summary>
        public static void Line(Vector3 start, Vector3 end, Color color) { }
        public static DrawCommand Command(Camera cam) => new DrawCommand();
    }

    public partial class ShapeRenderer : MonoBehaviour
    {
        public Color Color { get; set; } = Color.white;
    }

    public partial class Line : ShapeRenderer
    {
        public Vector3 Start { get; set; }
        public Vector3 End { get; set; }
        public float Thickness { get; set; }
        public LineGeometry Geometry { get; set; }
    }

    public partial class Disc : ShapeRenderer
    {
        public float AngRadiansStart { get; set; }
    }

    public partial class ImmediateModeShapeDrawer : MonoBehaviour
    {
        public virtual void DrawShapes(Camera cam) { }
    }
}
