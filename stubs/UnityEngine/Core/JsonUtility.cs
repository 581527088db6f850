// Stand-in for UnityEngine's JsonUtility and ISerializationCallbackReceiver (real: Unity's field rules on System.Text.Json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    // Fields written: public or [SerializeField]/[SerializeReference], not static, readonly or [NonSerialized], of a serializable
    // type: primitives, strings, enums (as numbers), [Serializable] classes/structs (and the engine's value types), one-level arrays
    // and List<T> of those, and engine objects (as {"instanceID":n}). No properties, no dictionaries.
    public static partial class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly JsonDocumentOptions s_ReadOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
                throw new ArgumentException($"JsonUtility makes no new {type.Name}: behaviours and scriptable objects can only be overwritten.");
            object target = Object.NewRaw(type);
            return Overwrite(json, target);
        }

        /// <summary>
        /// This is internal in this stub, whereas Unity's JsonUtility.FromJsonOverwrite is public.
        /// </summary>
        internal static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (!string.IsNullOrEmpty(json)) Overwrite(json, objectToOverwrite);
        }

        static object Overwrite(string json, object target)
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json, s_ReadOptions); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JsonUtility reads a JSON object at the top level, and this text holds none.");
                return ReadObject(doc.RootElement, target, 0);
            }
        }

        internal static bool IsSerializedField(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
               && (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true))
               && IsFieldType(f.FieldType, true);

        static bool IsFieldType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsFieldType(t.GetElementType(), false);
            if (IsList(t)) return allowCollection && IsFieldType(t.GetGenericArguments()[0], false);
            return IsSerializableType(t);
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters || t.IsPointer || typeof(Object).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Assembly == typeof(Object).Assembly);
        }

        static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out var cached)) return cached;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                chain.Insert(0, t);
            var fields = chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(IsSerializedField).ToArray();
            return s_Fields[type] = fields;
        }

        // ---- Writing

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                if (depth >= MaxDepth && IsSerializableType(f.FieldType)) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float)) WriteReal(w, (float)v);
            else if (t == typeof(double)) WriteReal(w, (double)v);
            else if (t == typeof(char)) w.WriteNumberValue((char)v);
            else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && Object.Alive(o) ? o.m_InstanceID : 0);
                w.WriteEndObject();
            }
            else if (t.IsArray || IsList(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (var e in (IEnumerable)v) WriteValue(w, e, et, depth);
                w.WriteEndArray();
            }
            else WriteObject(w, v ?? Object.NewRaw(t), depth);
        }

        static void WriteReal(Utf8JsonWriter w, double d)
        {
            if (double.IsFinite(d)) w.WriteNumberValue(d);
            else w.WriteRawValue(double.IsNaN(d) ? "NaN" : d > 0 ? "Infinity" : "-Infinity", true);
        }
        static void WriteReal(Utf8JsonWriter w, float f)
        {
            if (float.IsFinite(f)) w.WriteNumberValue(f); else WriteReal(w, (double)f);
        }

        // ---- Reading: fields absent from the text keep their values

        static object ReadObject(JsonElement e, object target, int depth)
        {
            foreach (var f in Fields(target.GetType()))
                if (e.TryGetProperty(f.Name, out var v) && (depth < MaxDepth || !IsSerializableType(f.FieldType)))
                    f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target), depth + 1));
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return target;
        }

        static object ReadValue(JsonElement e, Type t, object existing, int depth)
        {
            var kind = e.ValueKind;
            if (t == typeof(string)) return kind == JsonValueKind.String ? e.GetString() : existing;
            if (t == typeof(bool)) return kind == JsonValueKind.True || (kind != JsonValueKind.False && existing is bool b && b);
            if (t.IsPrimitive || t.IsEnum)
            {
                if (kind != JsonValueKind.Number) return existing;
                var nt = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
                object n;
                if (nt == typeof(float) || nt == typeof(double)) n = e.GetDouble();
                else if (nt == typeof(ulong)) n = e.TryGetUInt64(out var u) ? u : (ulong)e.GetDouble();
                else n = e.TryGetInt64(out var l) ? l : (long)e.GetDouble();
                if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(n));
                return t == typeof(char) ? (char)Convert.ToInt64(n) : Convert.ChangeType(n, t, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t)) return existing;
            if (t.IsArray || IsList(t))
            {
                if (kind != JsonValueKind.Array) return existing;
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = e.EnumerateArray().Select(x => ReadValue(x, et, NewElement(et), depth)).ToList();
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in items) list.Add(x);
                return list;
            }
            if (kind != JsonValueKind.Object) return existing;
            return ReadObject(e, existing ?? Object.NewRaw(t), depth);
        }

        static object NewElement(Type t)
            => t == typeof(string) ? "" : t.IsValueType ? Activator.CreateInstance(t) : IsSerializableType(t) ? Object.NewRaw(t) : null;
    }
}
