// Stand-in for Unity Ads: no ad network; an ad is ready once initialised and reports a finished view.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        private static bool initialized;

        /// <summary>What the next shown ad reports; only a test sets another result.</summary>
        public static ShowResult nextResult = ShowResult.Finished;

        public static bool isSupported => true;

        public static void Initialize(string gameId, bool testMode)
        {
            initialized = true;
        }

        public static bool IsReady() => initialized;

        public static void Show(string placementId, ShowOptions options)
        {
            Host.log.WriteLine("Ad shown: " + placementId + " (" + nextResult + ")");
            options.resultCallback?.Invoke(nextResult);
        }
    }
}
