/*
 * On Start, sets up and starts the AppsFlyer SDK, then initializes GameAnalytics.
 */
using UnityEngine;
using GameAnalyticsSDK;

public class AfSDKInit : MonoBehaviour
{
    void Start()
    {
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setAppID ("YOUR_APP_ID");
        AppsFlyer.init ("YOUR_APPSFLYER_DEV_KEY","AppsFlyerTrackerCallbacks");

        GameAnalytics.Initialize();
    }
}
