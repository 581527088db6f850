// Stand-in for Unity.VisualScripting: AddComponent on any component or game object (real).
using UnityEngine;

namespace Unity.VisualScripting
{
    public static partial class UnityObjectUtility
    {
        public static T AddComponent<T>(this Object uo) where T : Component
            => uo is GameObject go ? go.AddComponent<T>() : ((Component)uo).gameObject.AddComponent<T>();
    }
}
