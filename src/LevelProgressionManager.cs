/*
 * Turns the saved level and a serialized XP step into cumulative point thresholds. It raises the
 * level when the total points pass the current threshold, and LevelProgressionPanel reads these
 * values to draw its bar.
 */
using UnityEngine;
using UnityEngine.UI;
using SpinAce;
using GameAnalyticsSDK;

public class LevelProgressionManager : Singleton<LevelProgressionManager>
{
    /// <summary>
    /// XP gained from each level
    /// </summary>
    [SerializeField]
    private int levelGoal;

    public int CurrentLevel
    {
        get
        {
            return SpinAceManager.PlayerSave.level;
        }
        set
        {
            SpinAceManager.PlayerSave.level = value;
            SpinAceManager.SavePlayerData();
        }
    }

    public void CheckLevelUp()
    {
        // The test is strictly greater, and each call adds only one level, so a large jump needs
        // repeated calls.
        if (StatisticsRepository.Instance.TotalPoints > CurrentGoal)
        {
            CurrentLevel++;

            StartCoroutine(SpinAceManager.UIManager.ShowLevelUp());
            SpinAceManager.UIManager.UpdateLevelProgressionPanels(false);
        }
    }

    /// <summary>
    /// With levelGoal 100 and level 3, the loop gives 0+100+200 and the last step adds 300, for
    /// 600.
    /// </summary>
    public int CurrentGoal
    {
        get
        {
            int sum = 0;

            for (int i = 0; i < CurrentLevel; i++)
            {
                sum += i * levelGoal;
            }

            sum += levelGoal * CurrentLevel;

            return sum;
        }
    }

    public int PreviousGoal
    {
        get
        {
            int sum = 0;

            for (int i = 0; i < CurrentLevel; i++)
            {
                sum += i * levelGoal;
            }

            return sum;
        }
    }

    public float GoalNormalized
    {
        get
        {
            // The fraction of the way from PreviousGoal to CurrentGoal, whose gap is level times
            // levelGoal; with 450 points at level 3 it is (450-300)/300 = 0.5.
            return (StatisticsRepository.Instance.TotalPoints - PreviousGoal) / ((float)CurrentLevel * levelGoal);
        }
    }
}
