// Stand-in for the AppsFlyer attribution SDK: each call writes one line to the console; nothing
// is sent anywhere.
using System;
using System.Collections.Generic;
using System.Linq;

public static class AppsFlyer
{
    static readonly string id = Guid.NewGuid().ToString("N").Substring(0, 12);

    public static void setAppsFlyerKey(string key) => Console.WriteLine($"[appsflyer] key set");
    public static void setAppID(string appId) => Console.WriteLine($"[appsflyer] app id {appId}");
    public static void init(string key, string callbackObject) => Console.WriteLine($"[appsflyer] init ({callbackObject})");
    public static string getAppsFlyerId() => id;

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) =>
        Console.WriteLine($"[appsflyer] {eventName} " + string.Join(", ", eventValues.Select(p => p.Key + "=" + p.Value)));
}
