// Stand-in for UnityEngine.AI (open ground: SamplePosition echoes the input as a hit, an agent's path runs straight to its destination and it steps along the velocity it is given).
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
        public Vector3[] corners { get; internal set; } = new Vector3[0];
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
        Vector3 m_Velocity;
        // Set each physics step by the game's movement: an enabled agent moves by it for that step.
        public Vector3 velocity
        {
            get => m_Velocity;
            set { m_Velocity = value; if (enabled) transform.position += value * Time.deltaTime; }
        }
        public Vector3 destination { get; private set; }
        public bool pathPending => false;
        public NavMeshPath path { get; } = new NavMeshPath();
        // With no path, the end of the path is where the agent stands.
        public Vector3 pathEndPosition => path.corners.Length > 0 ? path.corners[^1] : transform.position;
        public bool SetDestination(Vector3 target)
        {
            destination = target;
            path.corners = new[] { transform.position, target };
            return true;
        }
        public void ResetPath() => path.corners = new Vector3[0];
    }

    public partial class NavMeshObstacle : Behaviour { }
}
