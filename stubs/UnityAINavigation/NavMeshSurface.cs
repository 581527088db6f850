// Stand-in for Unity.AI.Navigation's NavMeshSurface and NavMeshModifier (plain: keep what is set; nothing is baked).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Unity.AI.Navigation
{
    public partial class NavMeshSurface : MonoBehaviour
    {
        // Enabled surfaces, in the order they were enabled.
        public static List<NavMeshSurface> activeSurfaces { get; } = new List<NavMeshSurface>();
        public NavMeshData navMeshData { get; set; } = new NavMeshData();
        public AsyncOperation UpdateNavMesh(NavMeshData data) => null;

        void OnEnable() => activeSurfaces.Add(this);
        void OnDisable() => activeSurfaces.Remove(this);
    }

    public partial class NavMeshModifier : MonoBehaviour
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
    }
}
