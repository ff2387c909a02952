/*
 * Drives the in-game HUD: the points and crystal counters, a crystal icon that flies from a world
 * position to a fixed screen target, the shield animation, and the pause and resume flow. Pause
 * freezes time with Time.timeScale = 0, disables the pause button, sets GameState to Paused and
 * shows the pause panel. It also runs on its own when the app loses focus during play. Unpause
 * hides the panel and either resumes at once or runs a 3-2-1 countdown through UpdateCountdown,
 * invoked once per second. The countdown ends in Unpause(true), which resets countdownValue to 3
 * for the next pause and returns the state to Playing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SpinAce;

public class PointsUI : MonoBehaviour
{
    [SerializeField] Text pointsText;
    [SerializeField] Text crystalsText;
    [SerializeField] Button pauseButton;
    [SerializeField] GameObject pausePanel;
    [SerializeField] Text countdown;
    [SerializeField] GameObject arrowsPanel;
    [SerializeField] GameObject rotateShipText;

    [SerializeField] GameObject tutorialGrounded;
    [SerializeField] Animator shieldAnimator;

    /// <summary>
    /// Seconds left on the resume countdown, shared by Unpause, UpdateCountdown and Unpause(true).
    /// </summary>
    int countdownValue = 3;

    [SerializeField] RectTransform crystalRect;
    [SerializeField] RectTransform finishCrystalLerpPos;
    /// <summary>
    /// Lerp factor for the flying crystal. It grows by 0.01 per frame, so a flight lasts about 100
    /// frames.
    /// </summary>
    float t;
    bool isCrystalMoving;

    /// <summary>
    /// With state true and an icon assigned, places the icon at startPos's screen position and
    /// starts the flight. Any other call hides it and stops the flight. The default startPos is the
    /// world origin.
    /// </summary>
    public void ToggleCrystal(bool state, Vector3 startPos = default(Vector3))
    {
        if (state && crystalRect)
        {
            crystalRect.gameObject.SetActive(state);
            crystalRect.position = SpinAceManager.Camera.WorldToScreenPoint(startPos);
            isCrystalMoving = true;
            t = 0;
            return;
        }
        else if (crystalRect)
        {
            crystalRect.gameObject.SetActive(false);
        }

        isCrystalMoving = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (isCrystalMoving)
        {
            t += 0.01f;
            if (t > 1)
            {
                t = 1;
                ToggleCrystal(false);
            }

            // Lerping from the current position with a growing t covers a growing share of the
            // remaining distance each frame, so the icon speeds up. At t = 1 it lands exactly on
            // the target.
            crystalRect.position = Vector3.Lerp(crystalRect.position, finishCrystalLerpPos.position, t);
        }
    }

    private void OnDisable()
    {
        if (rotateShipText)
            rotateShipText.SetActive(false);
    }

    /// <summary>
    /// The countdown text is enabled only between Unpause and Unpause(true), so its flag marks a
    /// running countdown. Returns false if no countdown Text is assigned.
    /// </summary>
    public bool IsCountdownRunning()
    {
        return countdown && countdown.enabled;
    }

    public void ToggleShield(bool state)
    {
        if (shieldAnimator == null)
            return;

        // Showing the shield also restarts the show animation from normalized time 0.
        shieldAnimator.SetBool(SpinAceManager.UIManager.shieldBoolParameter, state);
        if (state)
            shieldAnimator.Play(SpinAceManager.UIManager.shieldShowAnimation, -1, 0);
    }

    public void Pause()
    {
        if (arrowsPanel)
            arrowsPanel.SetActive(false);

        // Update still runs at time scale 0, and the crystal flight keeps moving because t
        // advances by a fixed step rather than by deltaTime.
        Time.timeScale = 0;

        // Re-enabled by MainMenu, or by Unpause(true) when the state is still Paused.
        pauseButton.enabled = false;

        SpinAceManager.GameState = GameState.Paused;

        if (pausePanel)
            pausePanel.SetActive(true);
    }

    private void OnApplicationFocus(bool focus)
    {
        // Only an active, unlost game is paused, so menus, game over and an existing pause are
        // left alone.
        if (!focus && !SpinAceManager.Player.lost && SpinAceManager.GameState == GameState.Playing)
        {
            Pause();
        }
    }

    public void Unpause()
    {
        if(countdown)
            countdown.text = countdownValue.ToString();

        if (rotateShipText)
        {
            rotateShipText.SetActive(true);
        }

        // All resume steps sit inside this check, so without a pause panel only the text and hint
        // change.
        if (pausePanel)
        {
            pausePanel.SetActive(false);
            countdown.enabled = true;

            // Restored before scheduling, because Invoke delays count scaled time and would not
            // elapse at a scale of 0.
            Time.timeScale = 1;

            if (!SpinAceManager.GameEngine.SwipeControl && arrowsPanel)
                arrowsPanel.SetActive(true);

            // An enabled Animator on the main camera skips the countdown and resumes at once.
            if (SpinAceManager.MainCamera.GetComponent<Animator>().enabled)
            {
                Unpause(true);
            }
            else
            {
                Invoke("UpdateCountdown", 1);
            }
        }

    }

    /// <summary>
    /// Leaves the pause for the start UI, restoring the time scale and the pause button. GameState
    /// is not changed here.
    /// </summary>
    public void MainMenu()
    {
        pausePanel.SetActive(false);
        Time.timeScale = 1;
        pauseButton.enabled = true;
        SpinAceManager.UIManager.ToggleStartUI(true);
    }

    private void UpdateCountdown()
    {
        // Example: Unpause shows 3. After 1 s this shows 2, after 2 s it shows 1, and after 3 s
        // the value hits 0 and play resumes.
        countdownValue--;

        if (countdownValue > 0)
        {
            if (countdown)
                countdown.text = countdownValue.ToString();

            Invoke("UpdateCountdown", 1);
        }
        else
        {
            Unpause(true);
        }
    }

    public void Unpause(bool instant)
    {
        if (instant)
        {
            if (rotateShipText)
                rotateShipText.SetActive(false);

            countdownValue = 3;
            countdown.text = countdownValue.ToString();

            countdown.enabled = false;

            Time.timeScale = 1;

            // Only a Paused state is switched back to Playing, so any other state set in the
            // meantime is kept.
            if (SpinAceManager.GameState == GameState.Paused)
            {
                pauseButton.enabled = true;
                SpinAceManager.GameState = GameState.Playing;
            }
        }
        else
        {
            Unpause();
        }
    }

    public void SetPoints(int value)
    {
        if (pointsText)
        {
            pointsText.text = value.ToString();
        }
    }

    public void SetCrystals(int value)
    {
        if (crystalsText)
        {
            crystalsText.text = value.ToString();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        UpdateUserData();

        countdownValue = 3;
    }

    public void UpdateControlsUI()
    {
        if (!SpinAceManager.GameEngine.SwipeControl && arrowsPanel)
            arrowsPanel.SetActive(true);
        else if (arrowsPanel)
            arrowsPanel.SetActive(false);
    }

    public void UpdateUserData()
    {
        // The crystal count needs a loaded save, but points are always read from GameEngine.
        if (SpinAceManager.PlayerSave != null)
            crystalsText.text = SpinAceManager.PlayerSave.crystals.ToString();
        pointsText.text = SpinAceManager.GameEngine.Points.ToString();
    }

    internal void ShowTutorialGrounded()
    {
        if (tutorialGrounded)
        {
            tutorialGrounded.SetActive(true);
            // Pauses through GameState only; the time scale and the pause button are untouched.
            SpinAceManager.GameState = GameState.Paused;
        }
    }

    public void HideTutorialGrounded()
    {
        if (tutorialGrounded)
        {
            tutorialGrounded.SetActive(false);
            SpinAceManager.GameState = GameState.Playing;
        }

        // The completion event is sent even when no tutorial panel is assigned; the success flag
        // is the string form of true.
        Dictionary<string, string> eventValue = new Dictionary<string, string>();
        eventValue.Add("af_customer_user_id", AppsFlyer.getAppsFlyerId());
        eventValue.Add("af_success", true.ToString());
        AppsFlyer.trackRichEvent("af_tutorial_completion", eventValue);
    }
}
