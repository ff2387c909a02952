/*
 * Shows the "rewardedVideo" Unity Ads placement and reports the outcome through one of three
 * caller-supplied callbacks. ShowRewardedAd stores the callbacks, then either starts the ad with
 * HandleShowResult as its result callback or calls the failure callback at once. The UI manager's
 * isAdPlaying flag is set only when an ad starts, and every handled result clears it.
 */
using UnityEngine.Advertisements;
using UnityEngine;

public class AdsManager : Singleton<AdsManager>
{
    public delegate void OnSuccess();
    private OnSuccess onSuccess;

    public delegate void OnFailed();
    private OnFailed onFailed;

    public delegate void OnSkipped();
    private OnSkipped onSkipped;

    public void ShowRewardedAd(OnSuccess _onSuccess, OnSkipped _onSkipped, OnFailed _onFailed)
    {
        // A later call overwrites these fields, so a result that arrives after it runs the newer
        // callbacks.
        onSuccess = _onSuccess;
        onFailed = _onFailed;
        onSkipped = _onSkipped;

        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };

            Advertisement.Show("rewardedVideo", options);

            SpinAce.SpinAceManager.UIManager.isAdPlaying = true;
        }
        else
        {
            // This runs synchronously, before ShowRewardedAd returns.
            onFailed();

            SpinAce.SpinAceManager.UIManager.isAdPlaying = false;
        }
    }

    void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                onSuccess();
                SpinAce.SpinAceManager.UIManager.isAdPlaying = false;
                break;
            case ShowResult.Skipped:
                onSkipped();
                SpinAce.SpinAceManager.UIManager.isAdPlaying = false;
                break;
            case ShowResult.Failed:
                onFailed();
                SpinAce.SpinAceManager.UIManager.isAdPlaying = false;
                break;
        }
    }
}
