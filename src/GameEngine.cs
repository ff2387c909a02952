/*
 * Runs the game session and the player's saved data. In Awake it registers itself with
 * SpinAceManager, loads the PlayerPrefs keys that exist into a lazily created PlayerSave, and
 * writes them back through SavePlayerData when points above zero, crystals, the tutorial flag or a
 * loss change them. SetupNewGame resets the per-run counters, starts the other managers and waits
 * out the camera intro before the tunnel moves. Each Points assignment drives the obstacle colour
 * blend, the speed ramp, the high score and the statistics. Changes made through the GameState
 * property run OnGameStateChanged, which switches the music and handles a loss, while writes to
 * the gameState field skip it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SpinAce;
using System;

public class GameEngine : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Added to SpeedMultiplier on each Points assignment; at 0.02, a run starting at 1.3 reaches
    /// the 2.7 cap after 70 points.
    /// </summary>
    public float speedStepIncreasing = 0.02f;
    public string obstacleTag;
    public float immortalDuration;

    /// <summary>
    /// Crystals gained during the current run only; SetupNewGame resets it and Lose reports it as a
    /// resource source.
    /// </summary>
    private int collectedCrystals;

    private PlayerSave playerSave;

    private GameMode gameMode = GameMode.Normal;

    /// <summary>
    /// SetupNewGame resets this to false for each new run.
    /// </summary>
    public bool secondChanceUsed;
    private GameState oldGameState;
    /// <summary>
    /// Start applies this as Application.targetFrameRate after turning vSync off.
    /// </summary>
    [SerializeField] private int maxFps = 60;
    
    #endregion

    #region Properties
    
    /// <summary>
    /// Creates an empty PlayerSave on the first read, so reads through this property never see
    /// null, even after the setter stores null. Code that uses the playerSave field directly
    /// depends on some earlier read of this property.
    /// </summary>
    public PlayerSave PlayerSave
    {
        get
        {
            if(playerSave == null)
                playerSave = new PlayerSave();
            return playerSave;
        }
        set => playerSave = value;
    }

    public GameMode GameMode
    {
        get
        {
            return gameMode;
        }
        // Entering Grounded shows the grounded tutorial only while tutorialGrounded is 0, then
        // stores 1 and saves, so it appears once per saved profile.
        set
        {
            gameMode = value;
            if (gameMode == GameMode.Grounded)
            {
                if (PlayerSave.tutorialGrounded == 0)
                {
                    SpinAceManager.UIManager.ShowTutorialGrounded();
                    PlayerSave.tutorialGrounded = 1;
                    SavePlayerData();
                }
            }
        }
    }

    public GameState gameState = GameState.Waiting;
    public GameState GameState
    {
        get
        {
            return gameState;
        }
        // Every assignment, even to the current state, runs OnGameStateChanged; writing the
        // gameState field instead skips the music, the loss handling and the particle refresh.
        set
        {
            oldGameState = gameState;
            gameState = value;
            OnGameStateChanged();
            
        }
    }


    /// <summary>
    /// Starting speed of each run, applied by SetupNewGame after Points is zeroed.
    /// </summary>
    private readonly float defaultSpeedMultiplier = 1.3f;

    /// <summary>
    /// Holds 0.5 until the first run resets it to the default.
    /// </summary>
    private float speedMultiplier = 0.5f;
    public float SpeedMultiplier
    {
        get => speedMultiplier;
        // Caps the value at maxSpeedMultiplier but sets no lower bound; for example 2.69 + 0.02
        // gives 2.71, which is stored as 2.7.
        set
        {
            if (value <= maxSpeedMultiplier)
            {
                speedMultiplier = value;
            }
            else
            {
                speedMultiplier = maxSpeedMultiplier;
            }
        }
    }

    public Vector3 ForwardDistance { get; set; } = new Vector3(0, 0, 0.1f);
    public float swipeMultiplier = 0.5f;
    public readonly float maxSpeedMultiplier = 2.7f;
    public List<Color> colors;
    public List<Color> secondaryColors;
    public Color currentObstacleColor;
    public Color currentObstacleSecondaryColor;

    private int currentColorID, currentColor2ID, highScore, points, crystalsPerGame, crystals;
    /// <summary>
    /// Blend position between two adjacent entries of colors, advanced by 0.1 on each Points
    /// assignment.
    /// </summary>
    private float colorT;

    public bool newHighScore;
    
    /// <summary>
    /// SetupNewGame sets this when the camera intro has a wait; CanObstaclesMove also returns true
    /// while it is set.
    /// </summary>
    private bool isStarting = false;
    
    public int HighScore
    {
        // Refreshes the cached value from PlayerSave on every read, so the saved record, not this
        // field, decides the result.
        get
        {
            if (PlayerSave != null && highScore != PlayerSave.highScore)
                highScore = playerSave.highScore;

            return highScore;
        }
        // Also records the score as the points-per-game statistic and stores it in playerSave;
        // writing it to PlayerPrefs is left to SavePlayerData.
        set
        {
            highScore = value;
            if (playerSave != null)
            {
                Singleton<StatisticsRepository>.Instance.PointsPerGame = highScore;
                playerSave.highScore = highScore;
            }
        }
    }

    public int Points
    {
        get
        {
            return points;
        }
        // Every assignment, including Points = 0 at run start, advances the colour blend, raises
        // the speed by one step and increments the total-points statistic, so callers should
        // assign once per point scored.
        set
        {
            points = value;
            if (colors.Count > 0)
            {
                colorT += 0.1f;
                // After about ten points colorT passes 1, and the blend moves on to the next
                // colour pair, wrapping to the first colour after the last.
                if (colorT > 1)
                {
                    colorT = 0;
                    currentColorID++;
                    if (currentColorID == colors.Count)
                        currentColorID = 0;
                }

                // The last colour blends back into colors[0], so the cycle has no jump; with three
                // colours, ID 2 blends into ID 0.
                if (currentColorID == colors.Count - 1)
                    currentObstacleColor = Color.Lerp(colors[currentColorID], colors[0], colorT);
                else
                    currentObstacleColor = Color.Lerp(colors[currentColorID], colors[currentColorID + 1], colorT);
                if (secondaryColors.Count > 0)
                {
                    // The secondary list may be shorter than the primary one, so it wraps on its own.
                    currentColor2ID = currentColorID % secondaryColors.Count;
                    // Example: with five primary and three secondary colours, currentColorID 4
                    // gives currentColor2ID 1, which blends entry 1 into entry 2; ID 2 blends
                    // entry 2 into entry 0.
                    if (currentColor2ID == secondaryColors.Count - 1)
                        currentObstacleSecondaryColor = Color.Lerp(secondaryColors[currentColor2ID], secondaryColors[0], colorT);
                    else
                        currentObstacleSecondaryColor = Color.Lerp(secondaryColors[currentColor2ID], secondaryColors[currentColor2ID + 1], colorT);
                }

            }

            // Setting zero at game start skips the UI progression update and the save.
            if (value > 0)
            {
                SpinAceManager.UIManager.UpdateLevelProgressionPanels();
            }

            // The SpeedMultiplier setter clamps this. SetupNewGame overwrites the speed after
            // Points = 0, which discards the step added here.
            SpeedMultiplier += speedStepIncreasing;

            // This compares against the saved high score, not the cached field. Once the record is
            // beaten, each later point is again above it and moves it up, and newHighScore stays
            // true.
            if (points > playerSave.highScore)
            {
                HighScore = Points;
                newHighScore = true;
            }

            if (value > 0)
            {
                SavePlayerData();
            }

            // Counts every assignment, including the zero at run start.
            Singleton<StatisticsRepository>.Instance.TotalPoints++;
            SpinAceManager.UIManager.UpdateUserData();

        }
    }

    public int Crystals
    {
        get
        {
            if (PlayerSave != null && PlayerSave.crystals != crystals)
                crystals = PlayerSave.crystals;
            return crystals;

        }
        // Each assignment counts as one event for crystalsPerGame and TotalDiamonds, whatever the
        // amount; adding 50 at once still counts as 1.
        set
        {
            // Only a gain counts as collected; paying for a second chance is no source.
            if (value > crystals)
                collectedCrystals += value - crystals;
            crystals = value;
            crystalsPerGame++;

            if (PlayerSave != null)
            {
                playerSave.crystals = crystals;
                Singleton<StatisticsRepository>.Instance.TotalDiamonds++;
                if (crystalsPerGame > Singleton<StatisticsRepository>.Instance.DiamondsPerGame)
                {
                    Singleton<StatisticsRepository>.Instance.DiamondsPerGame = crystalsPerGame;
                }
                // Zero is written too, so spending every crystal is not undone on the next launch.
                if (value >= 0)
                {
                    SavePlayerData();
                }
            }
            
            SpinAceManager.UIManager.SetCrystals(crystals);
        }
    }
    #endregion


    #region LifeFlow
    /// <summary>
    /// Registers before loading, since LoadPlayerData reads back through SpinAceManager.PlayerSave
    /// when it parses lastChestOpen.
    /// </summary>
    private void Awake()
    {
        SpinAceManager.GameEngine = this;


        LoadPlayerData();
        SpinAceManager.UIManager.UpdateUserData();
        // A field write, which skips OnGameStateChanged, so no menu music starts here.
        gameState = GameState.Waiting;
        SpinAceManager.UIManager.ToggleStartUI(true);
        


    }

    private void Start()
    {

        // While vSync is on, Unity paces frames by vSyncCount instead of targetFrameRate, so vSync
        // is turned off first.
        QualitySettings.vSyncCount = 0;

        Application.targetFrameRate = maxFps;

        if (PlayerSave != null)
        {
            // Compares the day-of-month number that SavePlayerData stored as text. Any difference
            // counts one new play day, which is saved at once, so later launches on the same day
            // see a match.
            if (DateTime.Now.Day.ToString() != PlayerSave.lastDay)
            {
                print(System.DateTime.Now.Date + " != " + PlayerSave.lastDay);
                playerSave.playDays++;
                Singleton<StatisticsRepository>.Instance.PlayDays = playerSave.playDays;
                SavePlayerData();
            }
        }

    } 

    /// <summary>
    /// Each key is read only when it exists, so a fresh install keeps PlayerSave's own defaults,
    /// and the fallback arguments of GetInt never take effect.
    /// </summary>
    public void LoadPlayerData()
    {
        if (PlayerSave != null)
        {
            if (PlayerPrefs.HasKey("highScore"))
            {
                playerSave.highScore = PlayerPrefs.GetInt("highScore", 0);
                highScore = playerSave.highScore;
            }
            if (PlayerPrefs.HasKey("crystals"))
            {
                playerSave.crystals = PlayerPrefs.GetInt("crystals", 0);
                crystals = playerSave.crystals;
            }
            if (PlayerPrefs.HasKey("lastChestOpen"))
            {
                PlayerSave.lastChestOpen = PlayerPrefs.GetString("lastChestOpen");
                // lastChestOpen holds DateTime ticks as text. Dividing by TicksPerMillisecond and
                // then by 1000 gives whole elapsed seconds: 40,000,000 ticks give 4 s, which
                // leaves 6 s of a 10 s wait.
                long diff = (DateTime.Now.Ticks - long.Parse(SpinAceManager.PlayerSave.lastChestOpen));
                if (SpinAceManager.UIManager.GiftTimer)
                {
                    int remainingTime = SpinAceManager.UIManager.GiftTimer.giftWaitTime - (int)(diff / TimeSpan.TicksPerMillisecond / 1000);

                    // Only a partly elapsed wait resumes the countdown; a finished wait or a stamp
                    // dated in the future leaves the timer alone.
                    if (remainingTime > 0 && remainingTime < SpinAceManager.UIManager.GiftTimer.giftWaitTime)
                    {
                        SpinAceManager.UIManager.GiftTimer.giftCooldown = remainingTime;
                        if (!SpinAceManager.UIManager.GiftTimer.CR_Running)
                        {
                            // Started on this component, so only this first tick belongs to
                            // GameEngine; the coroutine starts each later tick on the gift button
                            // itself.
                            StartCoroutine(SpinAceManager.UIManager.GiftTimer.UpdateGiftTimer());

                        }
                    }
                }
            }
            if (PlayerPrefs.HasKey("swipeControl"))
            {
                playerSave.swipeControl = PlayerPrefs.GetInt("swipeControl", 1);
            }
            if (PlayerPrefs.HasKey("avatarCount"))
            {
                // Entries are appended to whatever PlayerSave's lists already hold, read from
                // avatar0, avatar1 and so on up to the stored count.
                for (int i = 0; i < PlayerPrefs.GetInt("avatarCount"); i++)
                {
                    playerSave.avatars.Add(PlayerPrefs.GetInt("avatar" + i));
                }
            }
            if (PlayerPrefs.HasKey("themeCount"))
            {
                for (int i = 0; i < PlayerPrefs.GetInt("themeCount"); i++)
                {
                    playerSave.themes.Add(PlayerPrefs.GetInt("theme" + i));
                }
            }
            if (PlayerPrefs.HasKey("newCount"))
            {
                // newCount is kept beside the list, and SavePlayerData writes newItems up to this
                // count, so it must not exceed newItems.Count.
                playerSave.newCount = PlayerPrefs.GetInt("newCount");
                for (int i = 0; i < PlayerPrefs.GetInt("newCount"); i++)
                {
                    playerSave.newItems.Add(PlayerPrefs.GetInt("new" + i));
                }
            }
            if (PlayerPrefs.HasKey("selectedTheme"))
            {
                playerSave.selectedTheme = PlayerPrefs.GetInt("selectedTheme", 0);

            }
            if (PlayerPrefs.HasKey("selectedAvatar"))
            {
                playerSave.selectedAvatar = PlayerPrefs.GetInt("selectedAvatar", 0);
            }
            if (PlayerPrefs.HasKey("tutorialGrounded"))
            {
                playerSave.tutorialGrounded = PlayerPrefs.GetInt("tutorialGrounded", 0);
            }
            if (PlayerPrefs.HasKey("sensitivity"))
            {
                playerSave.sensitivity = PlayerPrefs.GetFloat("sensitivity", 1f);
                // The saved sensitivity also becomes the live swipe multiplier.
                swipeMultiplier = playerSave.sensitivity;
            }
            if (PlayerPrefs.HasKey("vibration"))
            {
                playerSave.vibration = PlayerPrefs.GetInt("vibration", 0);
            }
            if (PlayerPrefs.HasKey("sound"))
            {
                playerSave.sounds = PlayerPrefs.GetInt("sound", 0);
            }
            if (PlayerPrefs.HasKey("music"))
            {
                playerSave.music = PlayerPrefs.GetInt("music", 0);
            }
            if (PlayerPrefs.HasKey("playGames"))
            {
                playerSave.playGames = PlayerPrefs.GetInt("playGames", 0);
            }
            if (PlayerPrefs.HasKey("playDays"))
            {
                playerSave.playDays = PlayerPrefs.GetInt("playDays", 0);
            }
            if (PlayerPrefs.HasKey("deathCount"))
            {
                playerSave.deathCount = PlayerPrefs.GetInt("deathCount", 0);
            }
            if (PlayerPrefs.HasKey("diamondsPerGame"))
            {
                playerSave.diamondsPerGame = PlayerPrefs.GetInt("diamondsPerGame", 0);
            }
            if (PlayerPrefs.HasKey("totalDiamonds"))
            {
                playerSave.totalDiamonds = PlayerPrefs.GetInt("totalDiamonds", 0);
            }
            if (PlayerPrefs.HasKey("pointsPerGame"))
            {
                playerSave.pointsPerGame = PlayerPrefs.GetInt("pointsPerGame", 0);
            }
            if (PlayerPrefs.HasKey("totalPoints"))
            {
                playerSave.totalPoints = PlayerPrefs.GetInt("totalPoints", 0);
            }
            if (PlayerPrefs.HasKey("xp"))
            {
                playerSave.xp = PlayerPrefs.GetInt("xp", 0);
            }
            if (PlayerPrefs.HasKey("level"))
            {
                SpinAceManager.PlayerLevel = PlayerPrefs.GetInt("level", 0);
            }
            if (PlayerPrefs.HasKey("hasChosenControls"))
            {
                playerSave.hasChosenControls = PlayerPrefs.GetInt("hasChosenControls", 0);
            }
            if (PlayerPrefs.HasKey("reachLevel"))
            {
                playerSave.reachLevel = PlayerPrefs.GetInt("reachLevel", 0);
            }
            
            if (PlayerPrefs.HasKey("lastDay"))
            {
                playerSave.lastDay = PlayerPrefs.GetString("lastDay", DateTime.Now.Day.ToString());
            }

            if (PlayerPrefs.HasKey("notificationAmount"))
            {
                playerSave.notificationAmount = PlayerPrefs.GetInt("notificationAmount", 0);
                // The stored count is pushed to the UI as soon as it is loaded.
                SpinAceManager.UIManager.SetNotificationAmount(playerSave.notificationAmount);
            }


        }
    }

    /// <summary>
    /// Writes the PlayerSave fields to PlayerPrefs in memory; they reach disk through
    /// PlayerPrefs.Save, which runs on a loss, or through Unity's own save on quit. Counts are
    /// written first, and index keys beyond a smaller count remain in PlayerPrefs but are never
    /// read, because loading stops at the count.
    /// </summary>
    public void SavePlayerData()
    {
        if (PlayerSave != null)
        {
            PlayerPrefs.SetInt("highScore", playerSave.highScore);
            PlayerPrefs.SetInt("crystals", playerSave.crystals);
            PlayerPrefs.SetInt("avatarCount", playerSave.avatars.Count);
            PlayerPrefs.SetInt("themeCount", playerSave.themes.Count);
            if (playerSave.avatars.Count > 0)
            {
                for (int i = 0; i < playerSave.avatars.Count; i++)
                {
                    PlayerPrefs.SetInt("avatar" + i, playerSave.avatars[i]);
                }
            }
            if (playerSave.themes.Count > 0)
            {
                for (int i = 0; i < PlayerSave.themes.Count; i++)
                {
                    PlayerPrefs.SetInt("theme" + i, playerSave.themes[i]);
                }
            }
            PlayerPrefs.SetInt("newCount", playerSave.newCount);
            for (int i = 0; i < playerSave.newCount; i++)
            {
                PlayerPrefs.SetInt("new" + i, playerSave.newItems[i]);
            }
            PlayerPrefs.SetString("lastChestOpen", playerSave.lastChestOpen);
            PlayerPrefs.SetInt("selectedAvatar", playerSave.selectedAvatar);
            PlayerPrefs.SetInt("selectedTheme", playerSave.selectedTheme);
            PlayerPrefs.SetFloat("sensitivity", playerSave.sensitivity);
            PlayerPrefs.SetInt("music", playerSave.music);
            PlayerPrefs.SetInt("vibration", playerSave.vibration);
            PlayerPrefs.SetInt("sound", playerSave.sounds);
            PlayerPrefs.SetInt("tutorialGrounded", playerSave.tutorialGrounded);
            PlayerPrefs.SetInt("xp", playerSave.xp);
            PlayerPrefs.SetInt("level", playerSave.level);
            PlayerPrefs.SetInt("totalDiamonds", playerSave.totalDiamonds);
            PlayerPrefs.SetInt("diamondsPerGame", playerSave.diamondsPerGame);
            PlayerPrefs.SetInt("totalPoints", playerSave.totalPoints);
            PlayerPrefs.SetInt("pointsPerGame", playerSave.pointsPerGame);
            PlayerPrefs.SetInt("deathCount", playerSave.deathCount);
            PlayerPrefs.SetInt("reachLevel", playerSave.reachLevel);
            PlayerPrefs.SetInt("hasChosenControls", playerSave.hasChosenControls);
            PlayerPrefs.SetInt("playDays", playerSave.playDays);
            PlayerPrefs.SetInt("playGames", playerSave.playGames);
            PlayerPrefs.SetInt("notificationAmount", playerSave.notificationAmount);
            PlayerPrefs.SetInt("swipeControl", playerSave.swipeControl);
            // Stamps today's day of the month on every save, and Start compares it on the next
            // launch.
            PlayerPrefs.SetString("lastDay", DateTime.Now.Day.ToString());

        }
    }

    /// <summary>
    /// Time.time is the number of seconds since the app started, sent as the design event value.
    /// </summary>
    private void OnApplicationQuit()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TimeSpentInApp", Time.time);
    }

    #endregion

    #region GameFlow

    /// <summary>
    /// Runs only through the GameState setter. On a loss it saves and flushes PlayerPrefs right
    /// after Lose, so the run's results reach disk at once.
    /// </summary>
    private void OnGameStateChanged()
    {
        if (gameState == GameState.Lost)
        {
            Lose();
            SavePlayerData();
            PlayerPrefs.Save();

        }

        if (gameState == GameState.Waiting)
        {
            
            SpinAceManager.SoundManager.StartMenuMusic();
        }
        if (gameState == GameState.Playing)
        {
            
            SpinAceManager.SoundManager.StartPlayingMusic();
        }

        // Camera particles are refreshed on every state change, including repeats of the same
        // state.
        SpinAceManager.MainCamera.UpdateParticles();
    }

    /// <summary>
    /// Shows the lose UI and the high-score text, then reports the score to AppsFlyer and the
    /// crystals gained this run to GameAnalytics as a Source flow.
    /// </summary>
    private void Lose()
    {
        if (SpinAceManager.GameState == GameState.Lost)
        {
            SpinAceManager.Player.UpdateParticles();
            SpinAceManager.UIManager.ToggleLoseUI(true);
            if (newHighScore)
            {
                SpinAceManager.UIManager.ToggleHighScoreText(true);
            }
            Dictionary<string, string> eventVal = new Dictionary<string, string>();
            eventVal.Add("af_customer_user_id", AppsFlyer.getAppsFlyerId());
            eventVal.Add("af_score", Points.ToString());
            AppsFlyer.trackRichEvent("af_score", eventVal);

            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Crystal", collectedCrystals, "Currency", "0");
        }

    }

    /// <summary>
    /// Only a stored 1 means swipe, and any other value reads as false; the setter changes
    /// PlayerSave only and does not save.
    /// </summary>
    public bool SwipeControl
    {
        get {
            if (PlayerSave.swipeControl == 1)
                return true;
            return false;
        }
        set {
            PlayerSave.swipeControl = value? 1 : 0;
          }
    }
    
    /// <summary>
    /// Also returns true during a run's camera intro while isStarting is set.
    /// </summary>
    public bool CanObstaclesMove()
    {
        if (gameState == GameState.Playing || isStarting)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Order matters here. The state goes to Playing first, so the playing music starts. Points = 0
    /// runs the whole Points setter, so SpeedMultiplier is reset after it and the run starts at
    /// exactly 1.3. Because colorT is reset before it, the first blend sits at 0.1.
    /// </summary>
    public IEnumerator SetupNewGame(bool cameraAnimation)
    {
        GameState = GameState.Playing;
        GameMode = GameMode.Normal;

        currentColorID = 0;
        isStarting = false;
        colorT = 0;
        newHighScore = false;
        Points = 0;
        SpeedMultiplier = defaultSpeedMultiplier;
        secondChanceUsed = false;
        crystalsPerGame = 0;
        collectedCrystals = 0;
        SpinAceManager.BoostManager.StartGame();
        SpinAceManager.CrystalManager.StartGame();
        SpinAceManager.ObstacleManager.StartGame();

        SpinAceManager.UIManager.UpdateControlsUI();

        SpinAceManager.UIManager.SetCrystals(Crystals, false);

        SpinAceManager.SoundManager.PlayNewGame();
        SpinAceManager.Player.StartGame();

        SpinAceManager.Arrows.Reset();
        Singleton<StatisticsRepository>.Instance.PlayGames++;

        StartCoroutine(SpinAceManager.MainCamera.StartGame(cameraAnimation));

        // With a zero wait, isStarting stays false and the tunnel starts after a single yield.
        var waitLength = SpinAceManager.MainCamera.GetWaitLength();
        if (waitLength > 0)
        {
            isStarting = true;
        }
        yield return new WaitForSeconds(waitLength);
        StartCoroutine(SpinAceManager.UIManager.ToggleStartTunnelMoving(false));

        SpinAceManager.Player.UpdateParticles();
    }
    
    

    /// <summary>
    /// A field write, so OnGameStateChanged does not run.
    /// </summary>
    private void ShowUI()
    {
        gameState = GameState.Waiting;
    }
    
    #endregion
}
