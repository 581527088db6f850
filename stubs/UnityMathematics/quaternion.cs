// Stand-in for Unity.Mathematics' quaternion (real: identity, Euler in radians with rotation about Z, then X, then Y).
#pragma warning disable CS8981
namespace Unity.Mathematics
{
    public partial struct quaternion
    {
        UnityEngine.Quaternion q;

        public static quaternion identity => new quaternion { q = UnityEngine.Quaternion.identity };

        public static quaternion Euler(float x, float y, float z) => new quaternion { q = UnityEngine.Quaternion.EulerRotation(x, y, z) };
        public static quaternion Euler(UnityEngine.Vector3 xyz) => Euler(xyz.x, xyz.y, xyz.z);

        public static implicit operator UnityEngine.Quaternion(quaternion q) => q.q;
    }
}
