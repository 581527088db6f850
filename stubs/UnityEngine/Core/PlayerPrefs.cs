// Stand-in for UnityEngine's PlayerPrefs (real: kept in PlayerPrefs.json in the persistent data folder, written on every change).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using StandIn;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static string FilePath => Path.Combine(Engine.dataPath, "PlayerPrefs.json");

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        /// <summary>
        /// Every SetInt, SetFloat and SetString call writes the whole file at once through Save.
        /// Unity instead keeps changes in memory until Save is called or the application quits.
        /// </summary>
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => s_Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => s_Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => s_Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => s_Values.ContainsKey(key);
        /// <summary>
        /// Removing an existing key also rewrites the file at once, unlike Unity, which waits for
        /// Save or quit. A key that is not present causes no write.
        /// </summary>
        public static void DeleteKey(string key) { if (s_Values.Remove(key)) Save(); }

        static void Set(string key, object value) { s_Values[key] = value; Save(); }

        // File form: {"key": {"int": 1}} / {"float": 1.5} / {"string": "text"}.
        public static void Save()
        {
            using var stream = File.Create(FilePath);
            using var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true });
            w.WriteStartObject();
            foreach (var pair in s_Values)
            {
                w.WriteStartObject(pair.Key);
                switch (pair.Value)
                {
                    case int i: w.WriteNumber("int", i); break;
                    case float f: w.WriteNumber("float", f); break;
                    case string s: w.WriteString("string", s); break;
                }
                w.WriteEndObject();
            }
            w.WriteEndObject();
        }

        internal static void Load()
        {
            s_Values.Clear();
            if (!File.Exists(FilePath)) return;
            using var doc = JsonDocument.Parse(File.ReadAllText(FilePath));
            foreach (var p in doc.RootElement.EnumerateObject())
                foreach (var v in p.Value.EnumerateObject())
                    s_Values[p.Name] = v.Name switch { "int" => v.Value.GetInt32(), "float" => v.Value.GetSingle(), _ => (object)v.Value.GetString() };
        }
    }
}
