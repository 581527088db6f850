// Stand-in for UnityEngine's LayerMask (real: a fixed table of the layer names the game asks for).
namespace UnityEngine
{
    public partial struct LayerMask
    {
        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        // The engine's built-in layers, then the game's own (Water is 4, as the code compares it by number).
        static readonly string[] LayerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Duck", "Terrain", "FlockObject", "Obstacle", "Floor", "FishingSpot", "NPC", "Enviroment",
            "AvatarImage", "Hidden", "ShadowIgnore",
        };

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < LayerNames.Length; i++)
                if (LayerNames[i] != null && LayerNames[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
