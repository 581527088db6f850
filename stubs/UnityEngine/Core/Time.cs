// Stand-in for UnityEngine's Time, Debug and Application (real: the stand-in player's clock, log to standard output, data folder, quit).
using System;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Time
    {
        public static float time => (float)(Engine.inFixedStep ? Engine.fixedTime : Engine.time);
        public static float deltaTime => Engine.inFixedStep ? fixedDeltaTime : (float)Engine.deltaTime;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledTime => (float)Engine.unscaledTime;
        public static float unscaledDeltaTime => (float)Engine.unscaledDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => (float)Engine.fixedTime;
        public static float timeSinceLevelLoad => (float)(Engine.time - Engine.levelLoadTime);
        public static float realtimeSinceStartup => (float)Engine.realtime;
        public static int frameCount => Engine.frameCount;
    }

    public static partial class Debug
    {
        public static void Log(object message) => Write("", message);
        /// <summary>
        /// The context object is ignored. In Unity it links the console message to that object in
        /// the editor.
        /// </summary>
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);
        /// <summary>
        /// Every DrawLine and DrawRay overload has an empty body, so nothing is drawn, whereas
        /// Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        static void Write(string prefix, object message) => Console.Out.WriteLine(prefix + (message?.ToString() ?? "Null"));
    }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer }

    public static partial class Application
    {
        public static string persistentDataPath => Engine.dataPath;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform
            => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static void Quit() => Engine.quitRequested = true;
        /// <summary>
        /// The URL is ignored, while Unity opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) { }
        public static void LoadLevel(string name) => SceneManager.LoadScene(name);
        public static void LoadLevel(int index) => SceneManager.LoadScene(index);
        public static int loadedLevel => SceneManager.GetActiveScene().buildIndex;
        public static string loadedLevelName => SceneManager.GetActiveScene().name;
    }
}
