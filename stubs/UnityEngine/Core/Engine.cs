// The stand-in Unity player loop (the host's part, not an engine type): boot, frames at a fixed step, messages, coroutines, destroys, scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        /// <summary>
        /// Each Frame advances time, unscaledTime and realtime by exactly this step, whatever
        /// wall-clock time has passed, where Unity measures the real frame time. At 1/60 with
        /// timeScale 1, 60 frames make one second and 50 FixedUpdate rounds at 0.02 s.
        /// </summary>
        public static float step = 1f / 60f;
        public static bool quitRequested;

        internal static string dataPath = Path.GetTempPath();
        internal static double time, deltaTime, unscaledTime, unscaledDeltaTime, fixedTime, realtime, levelLoadTime;
        internal static int frameCount;
        internal static bool inFixedStep;
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, double due)> destroyQueue = new List<(Object, double)>();
        internal static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pendingLoads = new List<(string, LoadSceneMode, AsyncOperation)>();
        internal static Scene.Info activeScene = new Scene.Info { name = "", buildIndex = -1, loaded = true };
        internal static readonly Scene.Info dontDestroyScene = new Scene.Info { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
        static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        static readonly List<Action> later = new List<Action>();
        static bool quitSent;

        // ---- The host's API

        public static void Reset(string persistentDataPath)
        {
            // Roots made by OnDisable/OnDestroy during the pass (a Co chain's Co object) go too.
            while (gameObjects.FirstOrDefault(g => !g.m_Destroyed && g.transform.m_Parent == null) is GameObject go) DestroyNow(go);
            gameObjects.Clear(); behaviours.Clear(); coroutines.Clear(); destroyQueue.Clear();
            pendingLoads.Clear(); pendingStarts.Clear(); later.Clear();
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = realtime = levelLoadTime = 0;
            frameCount = 0; inFixedStep = false;
            Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f;
            SceneManager.Reset();
            activeScene = new Scene.Info { name = "", buildIndex = -1, loaded = true };
            dataPath = persistentDataPath;
            Directory.CreateDirectory(dataPath);
            PlayerPrefs.Load();
            Resources.cache.Clear();
            Keyboard.Clear(); Mouse.Clear();
            quitRequested = quitSent = false;
            // Seeds Random with 0 on every reset, so each run draws the same sequence of numbers.
            // The Unity player seeds it differently at each start.
            UnityEngine.Random.InitState(0);
        }

        public static void Boot(Assembly game, string firstScene)
        {
            var methods = new List<(MethodInfo m, RuntimeInitializeLoadType when)>();
            Type[] types;
            try { types = game.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var t in types)
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is RuntimeInitializeOnLoadMethodAttribute a) methods.Add((m, a.loadType));
            foreach (var (m, _) in methods.Where(x => x.when == RuntimeInitializeLoadType.BeforeSceneLoad)) Call(null, m);
            activeScene.name = firstScene;
            activeScene.buildIndex = SceneManager.IndexOf(firstScene);
            SceneManager.loaded.Add(activeScene);
            levelLoadTime = time;
            SceneManager.FireLoaded(activeScene, LoadSceneMode.Single);
            foreach (var (m, _) in methods.Where(x => x.when != RuntimeInitializeLoadType.BeforeSceneLoad)) Call(null, m);
        }

        public static void Frame()
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * Time.timeScale;
            unscaledTime += step; realtime += step; time += deltaTime;

            RunLater();
            RunStarts();
            // Nothing caps the catch-up steps. Unity limits them through Time.maximumDeltaTime,
            // but this loop runs as many as the scaled time allows: timeScale 10 gives 1/6 s per
            // frame, which is 8 or 9 FixedUpdate rounds.
            while (fixedTime + Time.fixedDeltaTime <= time + 1e-7)
            {
                fixedTime += Time.fixedDeltaTime;
                inFixedStep = true;
                try
                {
                    foreach (var b in behaviours.ToArray()) if (Ready(b)) Call(b, Messages(b).fixedUpdate);
                }
                finally { inFixedStep = false; }
            }
            foreach (var b in behaviours.ToArray()) if (Ready(b)) Call(b, Messages(b).update);
            Resume(c => c.m_YieldFrame < frameCount && c.m_Wait switch
            {
                Coroutine.Wait.Frame => true,
                Coroutine.Wait.Seconds => time >= c.m_Until,
                Coroutine.Wait.Async => ((AsyncOperation)c.m_On).m_Done,
                _ => false
            });
            foreach (var b in behaviours.ToArray()) if (Ready(b)) Call(b, Messages(b).lateUpdate);

            var due = destroyQueue.Where(d => d.due <= time).ToArray();
            destroyQueue.RemoveAll(d => d.due <= time);
            foreach (var d in due) DestroyNow(d.obj);
            foreach (var load in pendingLoads.ToArray()) { pendingLoads.Remove(load); LoadNow(load.name, load.mode, load.op); }
            if (quitRequested && !quitSent)
            {
                quitSent = true;
                // Quitting sends only OnApplicationQuit, and every object stays alive. The Unity
                // player then also disables and destroys its objects, calling OnDisable and
                // OnDestroy. Frames stops running frames once quitRequested is set.
                foreach (var b in behaviours.ToArray()) if (Object.Alive(b)) Call(b, Messages(b).onApplicationQuit);
            }
            gameObjects.RemoveAll(g => g.m_Destroyed);
            behaviours.RemoveAll(b => b.m_Destroyed);
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n && !quitRequested; i++) Frame();
        }

        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Frame();
            }
            return done();
        }

        // ---- Messages, found by reflection (private ones too) and cached per type

        internal sealed class MessageSet { public MethodInfo awake, onEnable, start, update, fixedUpdate, lateUpdate, onDisable, onDestroy, onApplicationQuit; }
        static readonly Dictionary<Type, MessageSet> messageCache = new Dictionary<Type, MessageSet>();

        static MessageSet Messages(Object o)
        {
            var t = o.GetType();
            if (messageCache.TryGetValue(t, out var s)) return s;
            return messageCache[t] = new MessageSet
            {
                awake = FindMessage(t, "Awake"), onEnable = FindMessage(t, "OnEnable"), start = FindMessage(t, "Start"),
                update = FindMessage(t, "Update"), fixedUpdate = FindMessage(t, "FixedUpdate"), lateUpdate = FindMessage(t, "LateUpdate"),
                onDisable = FindMessage(t, "OnDisable"), onDestroy = FindMessage(t, "OnDestroy"), onApplicationQuit = FindMessage(t, "OnApplicationQuit"),
            };
        }

        internal static MethodInfo FindMessage(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        static void Call(object target, MethodInfo m)
        {
            if (m == null) return;
            try
            {
                if (m.Invoke(target, null) is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
            catch (Exception e) { Debug.LogException(e, target as Object); }
        }

        internal static void SendOnce(Object o, string name) => Call(o, FindMessage(o.GetType(), name));
        internal static void Later(Action a) => later.Add(a);

        static void RunLater()
        {
            var now = later.ToArray();
            later.Clear();
            foreach (var a in now)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        static bool Ready(MonoBehaviour b) => !b.m_Destroyed && b.m_Started && b.isActiveAndEnabled;

        static void RunStarts()
        {
            for (int pass = 0; pass < 100 && pendingStarts.Count > 0; pass++)
            {
                var ready = pendingStarts.Where(b => b.m_Destroyed || b.isActiveAndEnabled).ToArray();
                if (ready.Length == 0) return;
                pendingStarts.RemoveAll(b => b.m_Destroyed || b.isActiveAndEnabled);
                foreach (var b in ready)
                    if (!b.m_Destroyed && !b.m_Started && b.isActiveAndEnabled) { b.m_Started = true; Call(b, Messages(b).start); }
            }
        }

        // ---- Life cycle: Awake/OnEnable at creation or activation, OnDisable/OnDestroy at deactivation or destruction

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_Destroyed) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                pendingStarts.Add(mb);
                Call(mb, Messages(mb).awake);
            }
            if (mb.m_Enabled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (mb.m_OnEnabled) return;
            mb.m_OnEnabled = true;
            Call(mb, Messages(mb).onEnable);
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnabled) return;
            mb.m_OnEnabled = false;
            Call(mb, Messages(mb).onDisable);
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) return;
                Wake(c);
            }
            foreach (var child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf && go.activeInHierarchy) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb) { StopAll(mb); Disable(mb); }
            foreach (var child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Deactivate(child.gameObject);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Deactivate(go);
                    var all = new List<GameObject>();
                    Collect(go, all);
                    foreach (var g in all)
                        foreach (var c in g.m_Components.ToArray())
                            if (c is MonoBehaviour mb) { StopAll(mb); if (mb.m_Awoken) Call(mb, Messages(mb).onDestroy); }
                    go.transform.Detach();
                    foreach (var g in all)
                    {
                        g.m_Destroyed = true;
                        foreach (var c in g.m_Components) c.m_Destroyed = true;
                    }
                    break;
                case Transform t:
                    Debug.LogError($"A transform can't be destroyed alone; '{t.name}' stays. Destroy its game object to remove it.");
                    break;
                case Component c:
                    if (c is MonoBehaviour b)
                    {
                        StopAll(b);
                        Disable(b);
                        if (b.m_Awoken) Call(b, Messages(b).onDestroy);
                    }
                    c.m_GameObject.m_Components.RemoveAll(x => ReferenceEquals(x, c));
                    c.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.m_Children) Collect(child.gameObject, into);
        }

        internal static IEnumerable<GameObject> Live() => gameObjects.Where(g => !g.m_Destroyed);

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in gameObjects.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- Scenes: a single load destroys every root object not kept by DontDestroyOnLoad

        static void LoadNow(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in gameObjects.ToArray())
                    if (!go.m_Destroyed && go.transform.m_Parent == null && go.m_Scene != dontDestroyScene) DestroyNow(go);
                foreach (var s in SceneManager.loaded) s.loaded = false;
                SceneManager.loaded.Clear();
                destroyQueue.RemoveAll(d => !Object.Alive(d.obj));
            }
            var info = SceneManager.Open(name, mode);
            if (mode == LoadSceneMode.Single) levelLoadTime = time;
            op?.Complete();
            SceneManager.FireLoaded(info, mode);
        }

        // ---- Coroutines

        internal static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, c.m_Owner); Finish(c); return; }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                c.m_YieldFrame = frameCount;
                c.m_On = y;
                switch (y)
                {
                    case WaitForSeconds w: c.m_Wait = Coroutine.Wait.Seconds; c.m_Until = time + w.m_Seconds; return;
                    case AsyncOperation _: c.m_Wait = Coroutine.Wait.Async; return;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        c.m_Wait = Coroutine.Wait.Coroutine;
                        other.m_Waiters.Add(c);
                        return;
                    case IEnumerator nested: c.m_Stack.Push(nested); continue;
                    default: c.m_Wait = Coroutine.Wait.Frame; return;
                }
            }
        }

        static void Resume(Func<Coroutine, bool> due)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (!Object.Alive(c.m_Owner) || !c.m_Owner.m_GameObject.activeInHierarchy) { Stop(c); continue; }
                if (c.m_Wait != Coroutine.Wait.Coroutine && due(c)) Step(c);
            }
        }

        static void Finish(Coroutine c)
        {
            Stop(c);
            foreach (var w in c.m_Waiters.ToArray()) if (!w.m_Done) Step(w);
            c.m_Waiters.Clear();
        }

        internal static void Stop(Coroutine c)
        {
            c.m_Done = true;
            coroutines.Remove(c);
        }

        static void StopAll(MonoBehaviour mb)
        {
            foreach (var c in coroutines.ToArray()) if (c.m_Owner == (object)mb) Stop(c);
        }
    }
}
