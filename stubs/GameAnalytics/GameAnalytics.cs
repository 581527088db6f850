// Stand-in for the GameAnalytics SDK (plain: events go nowhere).
namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Start = 1, Complete = 2, Fail = 3 }

    public static partial class GameAnalytics
    {
        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01) { }
    }
}
