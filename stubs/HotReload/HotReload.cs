// Stand-in for the Hot Reload package's logger (plain: its debug lines go to the Debug log).
namespace SingularityGroup.HotReload
{
    public static class Log
    {
        public static void Debug(string message) => UnityEngine.Debug.Log(message);
    }
}
