// Stand-in for UnityEngine's Canvas: like the engine, a Canvas gives its object a RectTransform (real).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas { }
}
