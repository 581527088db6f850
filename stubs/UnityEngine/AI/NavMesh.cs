// Stand-in for UnityEngine.AI (plain: no navigation mesh; SamplePosition echoes the input as a hit, agents find no path).
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshBuildSourceShape { Mesh, Sphere, Capsule, Box }

    public partial struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public partial struct NavMeshBuildSettings { }

    public partial struct NavMeshBuildSource
    {
        public NavMeshBuildSourceShape shape { get; set; }
        public Matrix4x4 transform { get; set; }
        public int area { get; set; }
        public Vector3 size { get; set; }
        public Object sourceObject { get; set; }
    }

    public partial class NavMeshData : Object
    {
        public Bounds sourceBounds { get; set; }
    }

    public partial class NavMeshPath
    {
        public Vector3[] corners { get; } = new Vector3[0];
    }

    public static partial class NavMesh
    {
        public const int AllAreas = -1;
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
        public static NavMeshBuildSettings GetSettingsByIndex(int index) => default;
    }

    public static partial class NavMeshBuilder
    {
        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds) => false;
    }

    public partial class NavMeshAgent : Behaviour
    {
        public Vector3 velocity { get; set; }
        public Vector3 destination { get; private set; }
        public bool pathPending => false;
        public NavMeshPath path { get; } = new NavMeshPath();
        // No path: the end of the path is where the agent stands.
        public Vector3 pathEndPosition => transform.position;
        public bool SetDestination(Vector3 target) { destination = target; return false; }
        public void ResetPath() { }
    }

    public partial class NavMeshObstacle : Behaviour { }
}
