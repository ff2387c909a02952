// Stand-in for the GameAnalytics SDK: each call writes one line to the console; nothing is sent
// anywhere.
using System;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType { Undefined, Source, Sink }
    public enum GAProgressionStatus { Undefined, Start, Complete, Fail }

    public static class GameAnalytics
    {
        public static void Initialize() => Console.WriteLine("[gameanalytics] initialized");
        public static void NewDesignEvent(string eventName, float eventValue) => Console.WriteLine($"[gameanalytics] design {eventName} {eventValue}");
        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) =>
            Console.WriteLine($"[gameanalytics] resource {flowType} {currency} {amount} {itemType} {itemId}");
        public static void NewProgressionEvent(GAProgressionStatus status, string progression01) =>
            Console.WriteLine($"[gameanalytics] progression {status} {progression01}");
    }
}
