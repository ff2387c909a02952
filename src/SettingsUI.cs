/*
 * Backs the settings screen. It keeps the sensitivity slider, the saved sensitivity and
 * GameEngine.swipeMultiplier in step. It shows the sound, music and vibration icons from saved
 * flags and highlights the chosen control scheme, arrows or swipe, by text colour and outline.
 * OnSettingsShow loads the saved value into the UI, and UpdateSensitivity writes the slider back
 * and saves. SwitchControls changes only the highlight, not GameEngine.SwipeControl.
 */
using UnityEngine;
using UnityEngine.UI;

using SpinAce;

public class SettingsUI : MonoBehaviour
{
    [SerializeField] Button soundButton;
    [SerializeField] Button musicButton;
    [SerializeField] Button vibrationButton;
    [SerializeField] Text arrows;
    [SerializeField] Outline arrowsOutline;
    [SerializeField] Text swipe;
    [SerializeField] Outline swipeOutline;
    [SerializeField] Color enabledColor;
    [SerializeField] Color disabledColor;

    [SerializeField] Slider sensitivitySlider;
    [SerializeField] Text sensitivity;

    /// <summary>
    /// Writes the slider value to both the save and the live multiplier before saving. The label
    /// updates even without a save.
    /// </summary>
    public void UpdateSensitivity()
    {
        if (SpinAceManager.PlayerSave != null)
        {
            if (sensitivitySlider)
            {
                SpinAceManager.PlayerSave.sensitivity = sensitivitySlider.value;
                SpinAceManager.GameEngine.swipeMultiplier = sensitivitySlider.value;

                SpinAceManager.SavePlayerData();
            }
        }

        if (sensitivity)
        {
            // "F" with no precision uses the culture's default decimal count, two in the invariant
            // culture, so 0.75 shows as "0.75".
            sensitivity.text = "Sensitivity: " + sensitivitySlider.value.ToString("F");
        }
    }

    /// <summary>
    /// Swaps the colour and outline between the two labels, so the highlighted one becomes plain
    /// and the other becomes highlighted. All four references must be set, or nothing changes.
    /// </summary>
    public void SwitchControls()
    {
        if (arrows && swipe && arrowsOutline && swipeOutline)
        {
            var oldColor = arrows.color;
            var oldState = arrowsOutline.enabled;

            arrowsOutline.enabled = swipeOutline.enabled;
            swipeOutline.enabled = oldState;

            arrows.color = swipe.color;
            swipe.color = oldColor;
        }



    }

    /// <summary>
    /// Reads PlayerSave without a null check, so it expects a loaded save.
    /// </summary>
    public void OnSettingsShow()
    {
        if (sensitivity)
        {
            sensitivity.text = "Sensitivity: " + SpinAceManager.PlayerSave.sensitivity.ToString("F");
        }

        if (sensitivitySlider)
        {
            sensitivitySlider.value = SpinAceManager.PlayerSave.sensitivity;
        }
    }

    public void UpdateIcons()
    {
        if (SpinAceManager.PlayerSave != null)
        {
            if (soundButton)
                soundButton.GetComponent<ButtonIconSwap>().ChangeIcon(SpinAceManager.PlayerSave.sounds);
            if (musicButton)
                musicButton.GetComponent<ButtonIconSwap>().ChangeIcon(SpinAceManager.PlayerSave.music);
            if (vibrationButton)
                vibrationButton.GetComponent<ButtonIconSwap>().ChangeIcon(SpinAceManager.PlayerSave.vibration);

            if (arrows)
            {
                // Swipe control dims the arrows label and moves the outline to swipe.
                if (SpinAceManager.GameEngine.SwipeControl)
                {
                    arrows.color = disabledColor;
                    arrowsOutline.enabled = false;
                    swipeOutline.enabled = true;

                }
                else
                {
                    arrows.color = enabledColor;
                    arrowsOutline.enabled = true;
                    swipeOutline.enabled = false;
                }
            }

            // This block sets both outlines the same way as the arrows block, so the result is
            // consistent whichever label is assigned.
            if (swipe)
            {
                if (SpinAceManager.GameEngine.SwipeControl)
                {
                    swipe.color = enabledColor;
                    swipeOutline.enabled = true;
                    arrowsOutline.enabled = false;
                }
                else
                {
                    swipe.color = disabledColor;
                    swipeOutline.enabled = false;
                    arrowsOutline.enabled = true;
                }
            }
        }


    }
}
