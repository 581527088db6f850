// Stand-in for UnityEngine's Shader and Material (plain: a material keeps the values set on it, by property id).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        // A stable id per name for the run (1, 2, 3, ... in first-asked order).
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        // Every shader "exists": a placeholder carrying the name asked for.
        public static Shader Find(string name) => new Shader { name = name };
    }

    public partial class Material : Object
    {
        static readonly int colorId = Shader.PropertyToID("_Color");
        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        readonly Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();
        readonly Dictionary<int, Vector2> scales = new Dictionary<int, Vector2>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material() { }
        /// <summary>
        /// The shader is ignored and not kept, whereas a Unity Material keeps the given shader as
        /// its own.
        /// </summary>
        public Material(Shader shader) { }
        public Material(Material source)
        {
            if (source is null) return;
            name = source.name;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in source.ints) ints[kv.Key] = kv.Value;
            foreach (var kv in source.vectors) vectors[kv.Key] = kv.Value;
            foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
            foreach (var kv in source.offsets) offsets[kv.Key] = kv.Value;
            foreach (var kv in source.scales) scales[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
        }

        public Color color { get => GetColor(colorId); set => SetColor(colorId, value); }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public Color GetColor(string name) => colors.TryGetValue(Shader.PropertyToID(name), out var v) ? v : default;
        Color GetColor(int nameID) => colors.TryGetValue(nameID, out var v) ? v : default;
        public bool HasColor(string name) => colors.ContainsKey(Shader.PropertyToID(name));

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(string name) => floats.TryGetValue(Shader.PropertyToID(name), out var v) ? v : 0f;

        /// <summary>
        /// Kept in its own table, apart from the floats; in Unity a value set with SetInt can be
        /// read back with GetFloat.
        /// </summary>
        public void SetInt(string name, int value) => ints[Shader.PropertyToID(name)] = value;
        public bool HasInt(string name) => ints.ContainsKey(Shader.PropertyToID(name));

        public void SetVector(string name, Vector4 value) => vectors[Shader.PropertyToID(name)] = value;
        public Vector4 GetVector(string name) => vectors.TryGetValue(Shader.PropertyToID(name), out var v) ? v : default;

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => textures[nameID] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(Shader.PropertyToID(name), out var v) ? v : null;

        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);
        public void SetTextureOffset(int nameID, Vector2 value) => offsets[nameID] = value;
        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Shader.PropertyToID(name), value);
        public void SetTextureScale(int nameID, Vector2 value) => scales[nameID] = value;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }
}
