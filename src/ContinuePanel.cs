/*
 * Runs a continue countdown: a coroutine drains a fill bar and shows whole seconds left, then
 * calls the cancel callback if time runs out first. Continue stops the countdown and shows a
 * rewarded ad, whose outcome routes to continue, cancel, or error then cancel. Initialise stores
 * the callbacks, so it must run before Continue.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ContinuePanel : MonoBehaviour
{
	[SerializeField]
	private Image loadingBar;
	[SerializeField]
	private int duration = 5;
	[SerializeField]
	private Text countdownText;
	private bool continued;

	private OnContinue onContinue;
	private OnCancel onCancel;
	private OnAdError onAdError;

	public IEnumerator Initialise(OnContinue onContinue, OnCancel onCancel, OnAdError onAdError)
	{
		float time = this.duration;
		this.continued = false;

		this.onContinue = onContinue;
		this.onCancel = onCancel;
		this.onAdError = onAdError;

		while (time > 0f)
		{
			time = time - Time.deltaTime;
			time = Mathf.Clamp(time, 0f, this.duration);
			float percent = time / this.duration;
			this.loadingBar.fillAmount = percent;
			// Rounds up, so 4.2 seconds left shows 5, and 0 appears only when time is spent.
			int countdownNum = Mathf.CeilToInt(time);
			countdownText.text = countdownNum.ToString();

			if (this.continued)
			{
				break;
			}

			yield return new WaitForEndOfFrame();
		}

		// After Continue, the ad callbacks decide the outcome instead.
		if (!this.continued)
		{
			this.onCancel();
		}
	}

	private void OnContinueSuccess()
	{
		this.onContinue();
	}

	private void OnContinueFailed()
	{
		// A failed ad reports the error and then still cancels.
		this.onAdError();
		this.onCancel();
	}
	private void OnContinueCancel()
	{
		this.onCancel();
	}

	public void Continue()
	{
		this.continued = true;
		Singleton<AdsManager>.Instance.ShowRewardedAd(OnContinueSuccess, OnContinueCancel, OnContinueFailed);
	}

	public delegate void OnContinue();
	public delegate void OnCancel();
	public delegate void OnAdError();
}
