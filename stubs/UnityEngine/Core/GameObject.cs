// Stand-in for UnityEngine's GameObject (real: active state, tag, layer, components and their lookups).
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal string m_Tag = "Untagged";
        internal Scene.Info m_Scene;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_Scene = Engine.activeScene;
            AttachRaw(rect ? new RectTransform() : new Transform());
            Engine.gameObjects.Add(this);
        }

        public Transform transform => (Transform)m_Components[0];
        public GameObject gameObject => this;
        public Scene scene => new Scene(transform.root.gameObject.m_Scene);
        /// <summary>
        /// This stub stores any number, whereas Unity accepts only layers 0 to 31 and reports an
        /// error for any other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored here, whereas Unity throws when the tag has not been defined in its
        /// tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value; }
        /// <summary>
        /// This is a plain string comparison, whereas Unity reports an error when the tag compared
        /// against is not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (transform.m_Parent == null || transform.m_Parent.gameObject.activeInHierarchy);
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            var parent = transform.m_Parent;
            m_ActiveSelf = value;
            if (parent != null && !parent.gameObject.activeInHierarchy) return;
            if (value) Engine.Activate(this); else Engine.Deactivate(this);
        }

        internal void AttachRaw(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            if (type == typeof(RectTransform))
                return transform is RectTransform ? null : transform.ReplaceWithRect();
            if (typeof(Transform).IsAssignableFrom(type)) return null;
            var c = (Component)NewRaw(type);
            AttachRaw(c);
            if (activeInHierarchy) Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        internal T[] GetComponents<T>() => Collect(typeof(T), false, false).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) => Collect(type, includeInactive, true).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Collect(typeof(T), includeInactive, true).Cast<T>().ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive) => Parents(type, includeInactive).FirstOrDefault();

        // Depth first: this object always, active or not, then (if deep) its children; inactive children are skipped unless asked for.
        IEnumerable<Component> Collect(Type type, bool includeInactive, bool deep)
        {
            foreach (var c in m_Components.ToArray()) if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
            if (!deep) yield break;
            foreach (var child in transform.m_Children.ToArray())
                if (includeInactive || child.gameObject.activeInHierarchy)
                    foreach (var c in child.gameObject.Collect(type, includeInactive, true)) yield return c;
        }

        IEnumerable<Component> Parents(Type type, bool includeInactive)
        {
            for (var t = transform; t != null; t = t.m_Parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.m_Components.ToArray()) if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
        }
    }
}
