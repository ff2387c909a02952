/*
 * Coordinates the game's screens. It registers itself on SpinAceManager in Awake, caches each
 * screen's component in Start, and most public methods forward to those components after a null
 * check. The start, lose, points, settings and shop screens are kept exclusive: a Toggle call with
 * true activates its object and then calls the others with false, while false calls only
 * deactivate and tidy up, so the calls never loop. It also flips the sound, music and vibration
 * flags in PlayerSave and saves, runs the lose screen's second-chance setup, and shows unlock and
 * level-up notifications.
 */
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using SpinAce;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class UIManager : MonoBehaviour {
	[SerializeField] private Animator startTunnelAnimator;

	public string tunnelMoveParameter = "move";
	public string secondChanceParameter = "secondChance";
	public string newAchievementShowParameter = "show";
	public string shieldBoolParameter = "show";
	public string shieldShowAnimation = "shieldShow";

	[SerializeField] private Notification notification;

	[SerializeField] private UnityEngine.Events.UnityEvent onSkinUnlocked;
	[SerializeField] private LevelProgressionPanel[] levelProgressionPanels;
	[SerializeField] private Animator newAchievementNotification;
	[SerializeField] private Animator levelUpNotification;

	[SerializeField] private GameObject adErrorWindow;

	[SerializeField] private NewSkinsPopup newSkinsPopup;

	[SerializeField] private GameObject startUI;
	private StartUI startUIComponent;

	[SerializeField] private GameObject loseUI;
	private LoseUI loseUIComponent;

	private Animator loseUIAnimator;

	[SerializeField] private GameObject pointsUI;
	private PointsUI pointsUIComponent;

	private Animator pointsUIAnimator;

	private bool secondChanceShown;

	public GameObject shopUI;
	private ShopUI shopUIComponent;

	[SerializeField] private GameObject settingsUI;
	private SettingsUI settingsUIComponent;

	public bool isAdPlaying = false;

	public GiftButton GiftTimer;
	
	private void Awake() {
		// Registered in Awake so it is already set when other objects' Start methods reach for it.
		SpinAceManager.UIManager = this;
	}

	private void Start() {
		if (startUI) {
			// Components are cached once here; a screen object without its component leaves the
			// field null and the forwarding methods skip it.
			startUIComponent = startUI.GetComponent<StartUI>();
		}

		if (loseUI) {
			loseUIComponent = loseUI.GetComponent<LoseUI>();

			loseUIAnimator = loseUI.GetComponent<Animator>();
		}

		if (pointsUI) {
			pointsUIComponent = pointsUI.GetComponent<PointsUI>();
			pointsUIAnimator = pointsUI.GetComponent<Animator>();
		}

		if (settingsUI) {
			settingsUIComponent = settingsUI.GetComponent<SettingsUI>();
		}

		if (shopUI) {
			shopUIComponent = shopUI.GetComponent<ShopUI>();
		}
	}

	public void ToggleCrystal(bool state, Vector3 position = new Vector3()) {
		if (pointsUIComponent) {
			pointsUIComponent.ToggleCrystal(state, position);
		}
	}

	/// <summary>
	/// Both coroutines wait 1.8 s; the notification badge grows by one per unlock.
	/// </summary>
	internal void SkinUnlocked() {
		onSkinUnlocked.Invoke();
		StartCoroutine(ShowNewAchievement());
		StartCoroutine(ShowNewSkins());

		notification.Amount++;
	}

	public void UpdateLevelProgressionPanels(bool withAnimation = false) {
		foreach (var panel in levelProgressionPanels) {
			panel.UpdatePanel(withAnimation);
		}
	}

	public void SetNotificationAmount(int amount) {
		notification.Amount = amount;
	}

	public void StartGame(bool cameraAnimation) {
		ToggleStartUI(false);
		ToggleLoseUI(false);
		TogglePointsUI(true);

		// Cleared per game so the lose screen offers the second chance at most once each game.
		secondChanceShown = false;

		StartCoroutine(SpinAceManager.GameEngine.SetupNewGame(cameraAnimation));
	}

	public void Unpause() {
		if (pointsUIComponent) {
			pointsUIComponent.Unpause();
		}
	}

	/// <summary>
	/// Swipe keeps reading input while this is true, so either screen's countdown keeps controls
	/// live.
	/// </summary>
	public bool IsCountdownRunning() {
		if (pointsUIComponent && pointsUIComponent.IsCountdownRunning()) {
			return true;
		}

		if (loseUIComponent && loseUIComponent.IsCountdownRunning()) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Must run through StartCoroutine. Stopping drops the player to y = 0 at once but clears the
	/// move bool only after 3 s.
	/// </summary>
	public IEnumerator ToggleStartTunnelMoving(bool state) {
		if (startTunnelAnimator) {
			if (state) {
				startTunnelAnimator.SetBool(tunnelMoveParameter, true);

				if (SpinAceManager.Player && SpinAceManager.Player.animator) {
					SpinAceManager.Player.animator.enabled = true;
				}
			}
			else {
				startTunnelAnimator.StopPlayback();

				if (SpinAceManager.Player && SpinAceManager.Player.animator) {
					SpinAceManager.Player.animator.enabled = false;
					// Subtracts the y component alone: (2, 1.5, 7) becomes (2, 0, 7).
					SpinAceManager.Player.tr.position -= Vector3.up * SpinAceManager.Player.tr.position.y;
				}

				yield return new WaitForSeconds(3f);

				startTunnelAnimator.SetBool(tunnelMoveParameter, false);
			}
		}
	}

	public void ToggleHighScoreText(bool state) {
		if (loseUIComponent) {
			loseUIComponent.ToggleNewHighScore(state);
		}
	}

	public void ToggleSound() {
		// Any non-zero value turns off; the change is saved at once.
		if (SpinAceManager.PlayerSave.sounds == 0) {
			SpinAceManager.PlayerSave.sounds = 1;
		}
		else {
			SpinAceManager.PlayerSave.sounds = 0;
		}

		SpinAceManager.SavePlayerData();
	}

	public void ToggleMusic() {
		if (SpinAceManager.PlayerSave.music == 0) {
			SpinAceManager.PlayerSave.music = 1;
			SpinAceManager.SoundManager.StartMenuMusic();
		}
		else {
			SpinAceManager.PlayerSave.music = 0;
			SpinAceManager.SoundManager.StopMenuMusic();
		}

		SpinAceManager.SavePlayerData();
	}

	public void ToggleVibration() {
		if (SpinAceManager.PlayerSave.vibration == 0) {
			SpinAceManager.PlayerSave.vibration = 1;

			// Vibrates once, only when turning on.
			Handheld.Vibrate();
		}
		else {
			SpinAceManager.PlayerSave.vibration = 0;
		}

		SpinAceManager.SavePlayerData();
	}

	/// <summary>
	/// Hiding always works; showing is ignored while the start screen is active. Showing closes the
	/// other screens, then runs the second-chance setup only when the lose screen has an Animator,
	/// the engine has not used the second chance and it has not been shown this game.
	/// </summary>
	public void ToggleLoseUI(bool state) {
		if (!state) {
			ToggleHighScoreText(false);
			loseUI.SetActive(state);
		}

		if (state && !startUI.activeSelf) {
			loseUI.SetActive(state);

			if (state) {
				ToggleStartUI(false);
				ToggleShopUI(false);
				TogglePointsUI(false);
				ToggleSettingsUI(false);

				if (loseUIAnimator && !SpinAceManager.GameEngine.secondChanceUsed && !secondChanceShown) {
					// Hands the lose screen its continue, skip and ad-error callbacks before the
					// trigger and countdown start.
					loseUIComponent.Initialise(Continue, OnSkip, OnAdError);

					secondChanceShown = true;
					loseUIAnimator.SetTrigger(secondChanceParameter);

					loseUIComponent.DetermineButtonStates();

					if (loseUIComponent) loseUIComponent.Countdown();
				}
			}
		}
	}

	public void HideSecondChance() {
		if (loseUIComponent) {
			loseUIComponent.ExitSecondChance();
		}
	}

	public void Continue() {
		if (loseUIComponent)
			loseUIComponent.SecondChance(false);
	}

	public void OnSkip() { }

	public void OnAdError() {
		if (adErrorWindow)
			adErrorWindow.SetActive(true);
	}

	public void HideSkinPreview() {
		if (shopUIComponent) {
			shopUIComponent.HideSkinPreview();
		}
	}

	/// <summary>
	/// Refreshes every cached screen even if inactive, so values are current when one is shown.
	/// </summary>
	public void UpdateUserData() {
		if (startUIComponent) {
			startUIComponent.UpdateUserData();
		}

		if (pointsUIComponent) {
			pointsUIComponent.UpdateUserData();
		}

		if (loseUIComponent) {
			loseUIComponent.UpdateUserData();
		}

		if (shopUIComponent) {
			shopUIComponent.UpdateCrystals();
		}
	}

	public void ToggleShopUI(bool state) {
		shopUI.SetActive(state);

		if (state) {
			if (shopUIComponent) {
				shopUIComponent.UpdateCrystals();
			}

			ToggleStartUI(false);
			TogglePointsUI(false);
			ToggleLoseUI(false);
			ToggleSettingsUI(false);
		}
		else {
			// Closing the shop also hides any open achievement progress.
			HideAchievementProgress();
		}
	}

	public void ToggleStartUI(bool state) {
		startUI.SetActive(state);

		if (state) {
			Tunnel.SetRotating(false);

			if (SpinAceManager.Player) {
				SpinAceManager.Player.ShowMesh();
				SpinAceManager.Player.Immortal = false;
			}

			SpinAceManager.MainCamera.DirectionalLightUpdate();

			// The game state returns to Waiting before the player and camera are reset.
			SpinAceManager.GameState = GameState.Waiting;

			StartCoroutine(ToggleStartTunnelMoving(true));

			if (SpinAceManager.Player != null) {
				SpinAceManager.Player.ResetPosition();
			}

			UpdateUserData();
			
			if (GiftTimer)
				GiftTimer.ResetGiftTimer();
			

			UpdateLevelProgressionPanels();

			// The other screens are closed only after data and panels are refreshed.
			TogglePointsUI(false);
			ToggleLoseUI(false);
			ToggleShopUI(false);
			ToggleSettingsUI(false);

			if (startUIComponent) {
				startUIComponent.UpdateInstructionState();
			}

			SpinAceManager.MainCamera.ResetPosition();
		}
		else {
			if (GiftTimer) {
				GiftTimer.CR_Running = false;
				GiftTimer.StopCoroutine(GiftTimer.UpdateGiftTimer());
			}
		}
	}

	public void ShowAchievementProgress(ItemsElement itemsElement) {
		if (shopUIComponent) {
			shopUIComponent.ShowAchievementProgress(itemsElement);
		}
	}

	public void ToggleShield(bool state = true) {
		if (pointsUIComponent) {
			pointsUIComponent.ToggleShield(state);
		}
	}

	public void HideAchievementProgress() {
		if (shopUIComponent) {
			shopUIComponent.HideAchievementProgress();
		}
	}

	public void TogglePointsUI(bool state) {
		pointsUI.SetActive(state);

		// Only the true branch closes other screens; false calls stop there.
		if (state) {
			ToggleStartUI(false);
			ToggleLoseUI(false);
			ToggleShopUI(false);
			ToggleSettingsUI(false);
		}
	}

	public void ToggleSettingsUI(bool state) {
		settingsUI.SetActive(state);

		if (state) {
			if (settingsUIComponent) {
				settingsUIComponent.UpdateIcons();
			}

			ToggleLoseUI(false);
			ToggleShopUI(false);
			ToggleStartUI(false);
			TogglePointsUI(false);
		}
	}

	public void SetPoints(int value) {
		if (pointsUIComponent) {
			pointsUIComponent.SetPoints(value);
		}
	}

	public void HideAdError() {
		if (adErrorWindow)
			adErrorWindow.SetActive(false);
	}

	/// <summary>
	/// Hides the notification again after 1.8 s; ShowLevelUp follows the same pattern with its own
	/// animator.
	/// </summary>
	public IEnumerator ShowNewAchievement() {
		if (newAchievementNotification) {
			newAchievementNotification.gameObject.SetActive(true);
			newAchievementNotification.SetTrigger(newAchievementShowParameter);
			SpinAceManager.SoundManager.PlayHighScore();

			yield return new WaitForSeconds(1.8f);
			newAchievementNotification.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Waits as ShowNewAchievement does, so the unlock is recorded in PlayerSave.newItems first,
	/// then shows the popup with every new avatar.
	/// </summary>
	public IEnumerator ShowNewSkins() {
		yield return new WaitForSeconds(1.8f);

		if (newSkinsPopup) {
			var images = new List<Sprite>();
			var descriptions = new List<string>();

			foreach (var id in SpinAceManager.PlayerSave.newItems) {
				// Ids with no matching avatar item are skipped; an item without an achievement
				// uses its name as the description.
				var item = System.Array.Find(SpinAceManager.AvatarManager.avatarItems, current => current.itemID == id);
				if (item != null) {
					images.Add(item.image);
					descriptions.Add(item.achievement ? item.achievement.Description : item.name);
				}
			}

			// The popup opens only if at least one id matched.
			if (images.Count > 0) {
				newSkinsPopup.gameObject.SetActive(true);
				newSkinsPopup.AddAchievements(images.ToArray(), descriptions.ToArray());
			}
		}
	}

	public void ShowTutorialGrounded() {
		if (pointsUIComponent) {
			pointsUIComponent.ShowTutorialGrounded();
		}
	}

	public IEnumerator ShowLevelUp() {
		if (levelUpNotification) {
			levelUpNotification.gameObject.SetActive(true);
			levelUpNotification.SetTrigger(newAchievementShowParameter);
			SpinAceManager.SoundManager.PlayLevelUp();

			yield return new WaitForSeconds(1.8f);

			levelUpNotification.gameObject.SetActive(false);
		}
	}

	public void SetCrystals(int value, bool withAnimation = false) {
		if (pointsUIComponent) {
			pointsUIComponent.SetCrystals(value);
		}
	}

	public void SwitchControls(bool value) {
		// Returning on an unchanged value keeps StartUI's label swap in step with the real scheme.
		if (value == SpinAceManager.GameEngine.SwipeControl) return;

		// After the guard, flipping gives the same result as assigning value.
		SpinAceManager.GameEngine.SwipeControl = !SpinAceManager.GameEngine.SwipeControl;
		SpinAceManager.SavePlayerData();

		if (settingsUIComponent) {
			settingsUIComponent.SwitchControls();
		}

		if (startUIComponent) {
			startUIComponent.SwitchControls();
		}
	}

	internal void UpdateControlsUI() {
		if (pointsUIComponent) {
			pointsUIComponent.UpdateControlsUI();
		}
	}
}
