// Stand-in for UnityEngine's Object and ScriptableObject (real: ids, names, Unity null, Instantiate, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using StandIn;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_NextId;
        /// <summary>
        /// Ids count up from 1 here, so every object gets a positive id, whereas Unity gives
        /// objects created at run time negative ids.
        /// </summary>
        internal int m_InstanceID = ++s_NextId;
        internal bool m_Destroyed;
        string m_Name = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override string ToString() => Alive(this) ? $"{name} ({GetType().FullName})" : "null";

        internal static bool Alive(Object o) => (object)o != null && !o.m_Destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !Alive(a), bNull = !Alive(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, true, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, default);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Clone(original, parent, worldPositionStays, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Clone(original, parent, true, position, rotation);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj)) Engine.destroyQueue.Add((obj, Engine.time + Math.Max(0f, t)));
        }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        /// <summary>
        /// The allowDestroyingAssets flag is ignored here, whereas Unity refuses to destroy an
        /// asset unless that flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (!Alive(go)) return;
            if (go.transform.parent != null) { Debug.LogWarning($"DontDestroyOnLoad leaves '{go.name}' alone: it has a parent, and only a top-level object is kept."); return; }
            go.m_Scene = Engine.dontDestroyScene;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => Engine.FindObjects(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Engine.FindObjects(typeof(T), includeInactive).Cast<T>().ToArray();
        public static T FindAnyObjectByType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        // --- Instantiate: copies the GameObject tree, then each component's fields, remapping references into the tree.

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion rotation)
        {
            if (!Alive(original)) throw new ArgumentException("Instantiate was given no object (null or destroyed).");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)NewRaw(original.GetType());
                CopyFields(original, copy, map, original.GetType());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var root = CloneTree(srcGo, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, c.GetType());
            root.name = srcGo.name + "(Clone)";
            Transform t = root.transform, src = srcGo.transform;
            root.m_Scene = parent != null ? parent.gameObject.scene.info : Engine.activeScene;
            if (parent != null) t.Attach(parent);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation; }
            else if (parent == null || worldStays) { t.position = src.position; t.rotation = src.rotation; }
            if (root.activeInHierarchy) Engine.Activate(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform);
            go.m_ActiveSelf = src.m_ActiveSelf; go.m_Tag = src.m_Tag; go.layer = src.layer;
            map[src] = go;
            src.transform.CopyTo(go.transform);
            map[src.transform] = go.transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform) continue;
                var copy = (Component)NewRaw(c.GetType());
                go.AttachRaw(copy);
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                map[c] = copy;
            }
            foreach (var child in src.transform.m_Children)
                CloneTree(child.gameObject, map).transform.Attach(go.transform);
            return go;
        }

        internal static object NewRaw(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        // Engine-side stand-in types keep all their fields; the game's own types copy what Unity serializes.
        static readonly Type[] s_CoreTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, Type type)
        {
            for (var t = type; t != null && Array.IndexOf(s_CoreTypes, t) < 0 && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !engineType) continue;
                    if (engineType) f.SetValue(dst, Remap(f.GetValue(src), map));
                    else if (JsonUtility.IsSerializedField(f)) f.SetValue(dst, DeepCopy(f.GetValue(src), f.FieldType, map));
                }
            }
        }

        // Listeners added at run time are not copied, as in Unity.
        static object Remap(object v, Dictionary<Object, Object> map)
            => v is Object o && map.TryGetValue(o, out var c) ? c : v is Events.UnityEventBase e ? NewRaw(e.GetType()) : v;

        static object DeepCopy(object v, Type type, Dictionary<Object, Object> map)
        {
            if (v == null || v is string || type.IsPrimitive || type.IsEnum) return v;
            if (v is Object || v is Events.UnityEventBase) return Remap(v, map);
            if (v is Array a)
            {
                var et = type.GetElementType() ?? typeof(object);
                var r = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(DeepCopy(a.GetValue(i), et, map), i);
                return r;
            }
            if (v is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = type.GetGenericArguments()[0];
                var r = (IList)Activator.CreateInstance(type);
                foreach (var e in list) r.Add(DeepCopy(e, et, map));
                return r;
            }
            if (!JsonUtility.IsSerializableType(type)) return v;
            var copy = NewRaw(v.GetType());
            CopyFields(v, copy, map, v.GetType());
            return copy;
        }
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)NewRaw(type);
            Engine.SendOnce(so, "Awake");
            Engine.SendOnce(so, "OnEnable");
            return so;
        }
    }
}
