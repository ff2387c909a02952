/*
 * Shows the player's level, an XP fill bar and an XP/goal text, either set at once or animated.
 * UpdatePanel with animation records a start and target fill, and Update then steps a shared t
 * from 0 to 1, lerping the bar and the XP count. When the fill ends, Update spots a level-up by
 * comparing the shown level text with the saved level, and may fire the level-up trigger and
 * analytics. It then writes the new level and saves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SpinAce;
using GameAnalyticsSDK;

public class LevelProgressionPanel : MonoBehaviour
{
    /// <summary>
    /// Fill image
    /// </summary>
    [SerializeField]
    private Image progressionFill;

    /// <summary>
    /// Level text
    /// </summary>
    [SerializeField]
    private Text levelText;

    /// <summary>
    /// Text showing XP/goalXp
    /// </summary>
    [SerializeField]
    private Text progression;

    private Animator animator;

    private bool isFilling;
    private float oldProgressFill;
    private float newProgressFill;
    private float newCurrentLevel;

    private int oldXP;
    private int newXP;

    private float t;

    private void Start()
    {
        animator = GetComponent<Animator>();

        // Baseline for the counting animation, taken before the level-up check runs.
        oldXP = StatisticsRepository.Instance.TotalPoints;
        LevelProgressionManager.Instance.CheckLevelUp();
    }

    public void UpdatePanel(bool withAnimation = false)
    {
        if (!progressionFill || !levelText)
        {
            return;
        }

        newXP = StatisticsRepository.Instance.TotalPoints;

        // The level text is left unchanged here. Update writes it only when the fill ends, and
        // that delay is what lets it detect a level change.
        if (withAnimation)
        {
            if (animator)
            {
                animator.SetBool("moving", true);
            }

            t = 0;
            isFilling = true;
            oldProgressFill = progressionFill.fillAmount;
            newProgressFill = LevelProgressionManager.Instance.GoalNormalized;
        }

        else
        {
            progressionFill.fillAmount = LevelProgressionManager.Instance.GoalNormalized;
            levelText.text = LevelProgressionManager.Instance.CurrentLevel.ToString();

            if (progression)
            {
                progression.text = newXP + " / " + LevelProgressionManager.Instance.CurrentGoal.ToString();

                oldXP = newXP;
            }
        }
    }

    private void Update()
    {
        if (isFilling)
        {
            // A fixed step per frame, not per second, so the fill always takes 20 frames whatever
            // the frame rate.
            t += 0.05f;

            if (t > 1)
            {
                t = 1;
                isFilling = false;

                if (animator)
                {
                    // Runs only when an Animator is present; without one, the level changes with
                    // no trigger and no analytics.
                    if (levelText.text != LevelProgressionManager.Instance.CurrentLevel.ToString())
                    {
                        animator.SetTrigger("levelUp");

                        Dictionary<string, string> eventValues = new Dictionary<string, string>();
                        eventValues.Add("af_customer_user_id", AppsFlyer.getAppsFlyerId());
                        eventValues.Add("af_level", LevelProgressionManager.Instance.CurrentLevel.ToString());

                        AppsFlyer.trackRichEvent("af_level_achieved", eventValues);

                        // Reports the previous level as completed and the new one as started.
                        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, (LevelProgressionManager.Instance.CurrentLevel - 1).ToString());
                        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, LevelProgressionManager.Instance.CurrentLevel.ToString());
                    }
                }

                // Set before the text below, so the final frame shows newXP exactly.
                oldXP = newXP;

                levelText.text = LevelProgressionManager.Instance.CurrentLevel.ToString();

                SpinAceManager.SavePlayerData();

                if (animator)
                {
                    animator.SetBool("moving", false);
                }
            }
            
            if (progression)
            {
                progression.text = ((int)Mathf.Lerp(oldXP, newXP, t)).ToString() + " / " + LevelProgressionManager.Instance.CurrentGoal.ToString();
            }

            progressionFill.fillAmount = Mathf.Lerp(oldProgressFill, newProgressFill, t);
        }
    }
}
