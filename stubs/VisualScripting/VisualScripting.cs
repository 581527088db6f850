// Stand-in for Unity.VisualScripting: the IsUnityNull extension (real) and the Serialize attribute.
using System;

namespace Unity.VisualScripting
{
    public static partial class UnityObjectUtility
    {
        public static bool IsUnityNull(this object obj) => obj == null || (obj is UnityEngine.Object unityObject && unityObject == null);
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public partial class SerializeAttribute : Attribute { }
}
