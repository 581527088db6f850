// Stand-in for the GameAnalytics SDK (plain: events go nowhere).
namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Start, Complete, Fail }

    public static partial class GameAnalytics
    {
        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01) { }
    }
}
