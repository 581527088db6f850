// Stand-in for UnityEngine's Resources and TextAsset (real: text files from Resources/ beside the running assembly; blank placeholders for missing art).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }

    // A path is a file Resources/<path>.<any extension>. A text file loads as a TextAsset, or, asked for as a ScriptableObject
    // type, fills a new instance through JsonUtility. Art (any other engine asset type) that has no file gets a blank object of
    // the asked type named after the path (for a texture, a small blank one made through its constructor, its pixels readable). A
    // missing prefab, TextAsset or ScriptableObject is null, as in Unity.
    public static partial class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (cache.TryGetValue((path, systemTypeInstance), out var hit) && Object.Alive(hit)) return hit;
            var file = FindFile(path);
            var asset = file != null ? FromFile(file, systemTypeInstance) : Placeholder(path, systemTypeInstance);
            if (asset != null) cache[(path, systemTypeInstance)] = asset;
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(Root, path);
            var found = Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => Load(Path.ChangeExtension(Path.GetRelativePath(Root, f), null).Replace('\\', '/'), systemTypeInstance))
                    .Where(o => o != null).ToArray()
                : new Object[0];
            if (found.Length > 0) return found;
            var blank = Placeholder(path, systemTypeInstance);
            return blank != null ? new[] { blank } : found;
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        internal static string FindFile(string path)
        {
            var full = Path.Combine(Root, path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
        }

        static Object FromFile(string file, Type type)
        {
            if (type == typeof(Object) || type == typeof(TextAsset))
                return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var so = (ScriptableObject)Object.NewRaw(type);
                so.name = Path.GetFileNameWithoutExtension(file);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                StandIn.Engine.SendOnce(so, "Awake");
                StandIn.Engine.SendOnce(so, "OnEnable");
                return so;
            }
            return Placeholder(file, type);
        }

        internal static Object Placeholder(string path, Type type)
        {
            if (type.IsAbstract || type == typeof(Object) || type == typeof(GameObject) || type == typeof(TextAsset)
                || typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            var blank = type == typeof(Texture2D) ? new Texture2D(4, 4) : type == typeof(RenderTexture) ? new RenderTexture(4, 4, 0) : (Object)Object.NewRaw(type);
            blank.name = Path.GetFileNameWithoutExtension(path);
            return blank;
        }
    }
}
