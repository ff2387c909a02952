/*
 * Runs the start screen. Start fills the crystal and high-score labels from
 * SpinAceManager.PlayerSave and shows the choose-controls window only while hasChosenControls is
 * 0. Each enable turns the start animator back on and shows the instruction slider only when
 * swipeControl is 1; each disable turns the animator off. ChooseControls closes the window,
 * records that a choice was made, sends a GameAnalytics design event named after the current
 * scheme, and saves through the game engine.
 */
using GameAnalyticsSDK;
using SpinAce;
using UnityEngine;
using UnityEngine.UI;

public class StartUI : MonoBehaviour {
	[SerializeField] private Text crystalsText;
	[SerializeField] private Text highScoreText;
	[SerializeField] private Animator startAnimator;
	[SerializeField] private Text bottomText;
	[SerializeField] private GameObject infoIcon;

	[SerializeField] private Text arrows;
	[SerializeField] private Outline arrowsOutline;
	[SerializeField] private Text swipe;
	[SerializeField] private Outline swipeOutline;
	[SerializeField] private GameObject chooseControlsWindow;
	[SerializeField] private GameObject instructionSlider;

	private void Start() {
		UpdateUserData();

		if (chooseControlsWindow && SpinAceManager.PlayerSave.hasChosenControls == 0) {
			chooseControlsWindow.SetActive(true);
		}
		else if (chooseControlsWindow) {
			chooseControlsWindow.SetActive(false);
		}
	}

	public void ToggleChooseControlWindow(bool state) {
		if (chooseControlsWindow) {
			chooseControlsWindow.SetActive(state);
		}
	}

	private void OnEnable() {
		if (startAnimator) {
			startAnimator.enabled = true;
		}

		UpdateInstructionState();
	}

	public void UpdateInstructionState() {
		if (SpinAceManager.PlayerSave.swipeControl == 1) {
			if (instructionSlider) {
				instructionSlider.SetActive(true);
			}
		}
		else {
			if (instructionSlider) {
				instructionSlider.SetActive(false);
			}
		}
	}

	private void OnDisable() {
		if (startAnimator) {
			startAnimator.enabled = false;
		}
	}

	public void ChooseControls() {
		if (chooseControlsWindow) {
			chooseControlsWindow.SetActive(false);
			// Set before the save below, so the stored data already holds the flag that keeps the
			// window hidden on the next Start.
			SpinAceManager.PlayerSave.hasChosenControls = 1;

			if (SpinAceManager.PlayerSave.swipeControl == 1) {
				GameAnalytics.NewDesignEvent("SwipeControl", 1);
			}
			else {
				GameAnalytics.NewDesignEvent("ArrowControl", 1);
			}

			SpinAceManager.GameEngine.SavePlayerData();
		}
	}

	public void UpdateUserData() {
		// With no save loaded nothing changes, so the labels keep whatever text they had.
		if (SpinAceManager.PlayerSave != null) {
			if (crystalsText) {
				crystalsText.text = SpinAceManager.PlayerSave.crystals.ToString();
			}

			if (highScoreText) {
				highScoreText.text = SpinAceManager.PlayerSave.highScore.ToString();
			}

			if (bottomText) {
				bottomText.enabled = true;
			}

			if (infoIcon) {
				infoIcon.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Swaps the two labels' colour and outline rather than setting them, so it must run once per
	/// real change of scheme; a second call restores the old look. Does nothing unless all four
	/// references are set.
	/// </summary>
	public void SwitchControls() {
		if (arrows && swipe && arrowsOutline && swipeOutline) {
			var tempColor = arrows.color;
			var tempOutline = arrowsOutline.enabled;
			arrowsOutline.enabled = swipeOutline.enabled;
			swipeOutline.enabled = tempOutline;
			arrows.color = swipe.color;
			swipe.color = tempColor;
		}
	}
}
