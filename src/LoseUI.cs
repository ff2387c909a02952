/*
 * Runs the second-chance screen after a loss: a countdown during which the player can pay crystals
 * or watch a rewarded ad to continue, ending in the Lost state if neither happens. Countdown
 * schedules UpdateCountdown once a second through Invoke. The shared countdownEnabled flag lets
 * ExitSecondChance and SecondChance stop that chain. SecondChance restores obstacles, the player
 * and the camera, then unpauses. The high-score sound is held back until the outcome is settled,
 * which ties ToggleNewHighScore, ExitSecondChance and UpdateCountdown together.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using SpinAce;

public class LoseUI : MonoBehaviour
{
    [SerializeField]
    private Text score;

    [SerializeField]
    private Text highScore;

    [SerializeField]
    public Text countdown;

    [SerializeField]
    private GameObject newHighScore;

    [SerializeField]
    private Button secondChanceCrystalsButton;

    [SerializeField]
    private Button secondChanceAdButton;

    [SerializeField]
    private readonly int secondChancePrice = 10;

    [SerializeField]
    private readonly int secondChanceAdCooldown = 60; // one minute

    private int duration = 5;

    private OnContinue onContinue;
    private OnCancel onCancel;
    private OnAdError onAdError;

    /// <summary>
    /// Time.time of the last ad-paid second chance; 0 means none yet.
    /// </summary>
    private float lastVideoTime;

    private bool countdownEnabled;
    private int countdownValue;

    public bool IsCountdownRunning()
    {
        return countdownEnabled;
    }

    public void UpdateUserData()
    {
        score.text = SpinAceManager.GameEngine.Points.ToString();

        if (SpinAceManager.PlayerSave != null)
            highScore.text = "High Score: " + SpinAceManager.PlayerSave.highScore.ToString();
    }

    public void ExitSecondChance()
    {
        // Once a second chance has been used, leaving does not end the game here.
        if (!SpinAceManager.GameEngine.secondChanceUsed)
        {
            SpinAceManager.GameState = GameState.Lost;
        }

        countdownEnabled = false;
        GetComponent<Animator>().SetTrigger("hideSC");

        if (newHighScore && newHighScore.activeSelf)
        {
            SpinAceManager.SoundManager.PlayHighScore();
        }
    }

    public void ToggleNewHighScore(bool state)
    {
        if (newHighScore)
        {
            newHighScore.SetActive(state);

            // Before a second chance is used, the sound waits for ExitSecondChance or for the
            // countdown to run out.
            if (state && SpinAceManager.GameEngine.secondChanceUsed)
                SpinAceManager.SoundManager.PlayHighScore();
        }
    }

    /// <summary>
    /// Starts the countdown clock
    /// </summary>
    public void Countdown()
    {
        SpinAceManager.SoundManager.PlayCountdown();
        countdownEnabled = true;

        SpinAceManager.GameState = GameState.Paused;

        // UI countdown is set back to the full duration for UX purposes
        countdownValue = duration;

        if (countdown)
        {
            countdown.text = countdownValue.ToString();
            // Invoke runs on scaled time, so the time scale is set to 1 for the callback to fire.
            Time.timeScale = 1;
            Invoke("UpdateCountdown", 1f);
        }
    }

    private void UpdateCountdown()
    {
        // An ad playing or a move to Waiting cancels the countdown and calls ToggleLoseUI(false).
        // countdownEnabled is then false, so the block below is skipped.
        if (SpinAceManager.GameState == GameState.Waiting || SpinAceManager.UIManager.isAdPlaying)
        {
            countdownValue = 0;
            countdownEnabled = false;

            SpinAceManager.UIManager.ToggleLoseUI(false);
        }

        if (countdownEnabled)
        {
            // With duration 5 the text shows 5, then 4, 3, 2 and 1 a second apart, and the call
            // one second after 1 reaches 0 and ends the game.
            countdownValue--;

            if (countdownValue > 0)
            {
                SpinAceManager.SoundManager.PlayCountdown();

                if (countdown)
                {
                    countdown.text = countdownValue.ToString();
                }

                Invoke("UpdateCountdown", 1f);
            }

            else
            {
                if (!SpinAceManager.GameEngine.secondChanceUsed && countdownEnabled)
                {
                    countdownEnabled = false;
                    SpinAceManager.GameState = GameState.Lost;

                    if (newHighScore && newHighScore.activeSelf)
                        SpinAceManager.SoundManager.PlayHighScore();
                }
            }
        }
    }

    /// <summary>
    /// Determines whether to enabled or disable the countdown buttons
    /// </summary>
    public void DetermineButtonStates()
    {
        if (SpinAceManager.PlayerSave.crystals >= secondChancePrice)
        {
            if (secondChanceCrystalsButton) secondChanceCrystalsButton.interactable = true;
        }

        else
            if (secondChanceCrystalsButton) secondChanceCrystalsButton.interactable = false;

        // With lastVideoTime 100 and cooldown 60, the ad button is off at time 150 (50 is not over
        // 60) and on at time 161.
        if (secondChanceAdCooldown < Time.time - lastVideoTime || lastVideoTime == 0)
        {
            if (secondChanceAdButton) secondChanceAdButton.interactable = true;
        }

        else
            if (secondChanceAdButton) secondChanceAdButton.interactable = false;
    }

    /// <summary>
    /// Must run before Continue, because each ad result calls one or more of these delegates.
    /// </summary>
    public void Initialise(OnContinue onContinue, OnCancel onCancel, OnAdError onAdError)
    {
        this.onContinue = onContinue;
        this.onCancel = onCancel;
        this.onAdError = onAdError;
    }

    public delegate void OnContinue();
    public delegate void OnCancel();
    public delegate void OnAdError();

    private void OnContinueSuccess()
    {
        onContinue();
    }

    private void OnContinueFailed()
    {
        // A failed ad reports the error and then takes the cancel path as well.
        onAdError();
        onCancel();
    }

    private void OnContinueCancel()
    {
        onCancel();
    }

    public void Continue()
    {
        AdsManager.Instance.ShowRewardedAd(OnContinueSuccess, OnContinueCancel, OnContinueFailed);
    }

    public void SecondChance(bool payWithCrystals)
    {
        // Affordability is gated by DetermineButtonStates, which makes the crystals button
        // non-interactable below the price.
        if (payWithCrystals)
        {
            SpinAceManager.GameEngine.Crystals -= secondChancePrice;
        }

        else
        {
            // Starts the ad cooldown that DetermineButtonStates checks.
            lastVideoTime = Time.time;
        }

        foreach (GameObject obj in SpinAceManager.ObstacleManager.activeObstacles)
        {
            Obstacle obstacle = obj.GetComponent<Obstacle>();

            if (obstacle)
            {
                // Only obstacles that were toggled off are reactivated and sent back to idle.
                if (!obstacle.active)
                {
                    obstacle.Toggle(true);
                    obstacle.PlayIdle();
                }
            }
        }

        countdownEnabled = false;
        GetComponent<Animator>().SetTrigger("hideSC");

        SpinAceManager.UIManager.TogglePointsUI(true);
        // Once this is set, ExitSecondChance and the countdown no longer switch the game to Lost.
        SpinAceManager.GameEngine.secondChanceUsed = true;

        SpinAceManager.Player.ShowMesh();

        SpinAceManager.Player.lost = false;

        SpinAceManager.Player.rigidBody.isKinematic = true;
        // Gravity must be off here, because Obstacle.OnTriggerEnter only counts a pass while the
        // player's gravity is off.
        SpinAceManager.Player.rigidBody.useGravity = false;
        SpinAceManager.Player.rigidBody.isKinematic = false;
        SpinAceManager.Player.rigidBody.WakeUp();
        
        SpinAceManager.MainCamera.ToggleMoving(true);
        
        // The player and camera return to the poses stored on them for a second chance.
        SpinAceManager.Player.tr.position = SpinAceManager.Player.secondChancePosition;
        SpinAceManager.Player.tr.rotation = Quaternion.Euler(SpinAceManager.Player.secondChanceRotation);
        SpinAceManager.MainCamera.tr.position = SpinAceManager.MainCamera.secondChancePosition;

        SpinAceManager.Arrows.Reset();

        // A stored rotator is passed again through the player, then cleared so it is not replayed.
        if (SpinAceManager.ObstacleManager.returnToRotator)
        {
            SpinAceManager.Player.OnRotatorPass(SpinAceManager.ObstacleManager.returnToRotator.gameObject);
            SpinAceManager.ObstacleManager.returnToRotator = null;
        }

        SpinAceManager.UIManager.Unpause();
    }
}
