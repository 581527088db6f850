// Stand-in for UnityEngine.SceneManagement (real: scene bookkeeping; a load empties the scene at the frame's end, there are no scene files).
using System.Collections.Generic;
using StandIn;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public partial struct Scene
    {
        internal sealed class Info
        {
            public string name;
            public int buildIndex;
            public bool loaded;
        }

        internal readonly Info info;
        internal Scene(Info info) { this.info = info; }

        public string name => info?.name;
        public int buildIndex => info?.buildIndex ?? -1;
        public bool isLoaded => info != null && info.loaded;
    }

    public static partial class SceneManager
    {
        // Build indices: "The Flock" is 1, as the code assumes; other names take the lowest free index when first loaded.
        internal static readonly List<string> buildScenes = new List<string>();
        internal static readonly List<Scene.Info> loaded = new List<Scene.Info>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.pendingLoads.Add((sceneName, mode, null));
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            var name = NameOf(sceneBuildIndex);
            if (name == null) Debug.LogError($"No scene is listed at build index {sceneBuildIndex}; nothing is loaded.");
            else LoadScene(name, mode);
        }

        internal static void Reset()
        {
            buildScenes.Clear();
            buildScenes.AddRange(new string[] { null, "The Flock" });
            loaded.Clear();
            sceneLoaded = null;
        }
        static string NameOf(int index) => index >= 0 && index < buildScenes.Count ? buildScenes[index] : null;
        /// <summary>
        /// Any unlisted name gets a build index here. It fills the first null slot, or is appended
        /// if there is none. Unity uses fixed indices from the build settings and refuses scenes
        /// not listed there. With the list reset to null and "The Flock", a first new name takes
        /// index 0, and a second takes index 2.
        /// </summary>
        internal static int IndexOf(string name)
        {
            int i = buildScenes.IndexOf(name);
            if (i >= 0) return i;
            i = buildScenes.IndexOf(null);
            if (i < 0) { buildScenes.Add(name); return buildScenes.Count - 1; }
            buildScenes[i] = name;
            return i;
        }
        internal static Scene.Info Open(string name, LoadSceneMode mode)
        {
            var info = new Scene.Info { name = name, buildIndex = IndexOf(name), loaded = true };
            loaded.Add(info);
            if (mode == LoadSceneMode.Single) Engine.activeScene = info;
            return info;
        }
        internal static void FireLoaded(Scene.Info info, LoadSceneMode mode)
        {
            var handlers = sceneLoaded;
            if (handlers == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> h in handlers.GetInvocationList())
            {
                try { h(new Scene(info), mode); } catch (System.Exception e) { Debug.LogException(e); }
            }
        }
    }
}
