// Stand-in for Unity Analytics: each event is printed instead of sent.
namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        /// <summary>
        /// Only Ok; Unity's enum also has failures like NotInitialized.
        /// </summary>
        Ok
    }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult LevelStart(string levelName)
        {
            Host.log.WriteLine("Analytics: level_start " + levelName);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult LevelComplete(string levelName)
        {
            Host.log.WriteLine("Analytics: level_complete " + levelName);
            return AnalyticsResult.Ok;
        }
    }
}
