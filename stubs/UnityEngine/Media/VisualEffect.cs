// Stand-in for UnityEngine.VFX's VisualEffect (plain: nothing plays).
namespace UnityEngine.VFX
{
    public partial class VisualEffect : Behaviour
    {
        /// <summary>
        /// Unlike Unity's, this plays nothing.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        public void SetFloat(string name, float f) { }
        public void SetInt(string name, int i) { }
        public void SetGradient(string name, Gradient g) { }
        public void SetVector4(string name, Vector4 v) { }
    }
}
