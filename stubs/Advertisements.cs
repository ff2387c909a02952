// Stand-in for Unity's ad service (UnityEngine.Advertisements): a blank ad that is always ready
// and reports Finished on the next frame. The two test switches reach the error paths.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>Tests only: whether an ad is ready, and the result the next ads report.</summary>
        public static bool testReady = true;
        public static ShowResult testResult = ShowResult.Finished;

        public static bool IsReady(string placementId) => testReady;

        public static void Show(string placementId, ShowOptions options)
        {
            var result = testResult;
            Console.WriteLine($"[ads] {placementId} shown: {result}");
            Host.Later(() => options?.resultCallback?.Invoke(result));
        }
    }
}
