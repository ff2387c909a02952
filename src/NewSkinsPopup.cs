using UnityEngine;
using UnityEngine.UI;
using SpinAce;

public class NewSkinsPopup : MonoBehaviour
{
    /// <summary>
    /// Amount of achievements
    /// </summary>
    private int newAchievementCount;

    /// <summary>
    /// Indicates which achievement texts are displayed
    /// </summary>
    private int currentAchievement;

    private Sprite[] achievementSprites;
    private string[] achievementGoals;

    // Image
    [SerializeField]
    private Image skinSprite;

    /// <summary>
    /// Text object where the description is displayed
    /// </summary>
    [SerializeField]
    private UnityEngine.UI.Text achievementGoal;

    /// <summary>
    /// Slide buttons
    /// </summary>
    [SerializeField]
    private Button leftSlide;
    [SerializeField]
    private Button rightSlide;

    /// <summary>
    /// Called from the ShowNewSkins coroutine, this lets the popup know which texts to display
    /// </summary>
    /// <param name="skinImages"></param>
    /// <param name="descriptions"></param>
    public void AddAchievements(Sprite[] skinImages, string[] descriptions)
    {
        achievementSprites = skinImages;
        achievementGoals = descriptions;

        currentAchievement = 0;
        // The count uses the longer array, but both arrays are read at the same index, so pass
        // arrays that are equal in length and not empty.
        newAchievementCount = Mathf.Max(skinImages.Length, descriptions.Length);

        UpdateFields();
    }

    /// <summary>
    /// Slides the achievements given the direction where the user is "swiping"
    /// </summary>
    /// <param name="direction"></param>
    public void Slide(int direction)
    {
        // Only the sign of direction matters, and the index stays within 0 to count − 1.
        if (direction > 0 && currentAchievement < newAchievementCount - 1)
        {
            currentAchievement++;
        }

        else if (direction < 0 && currentAchievement > 0)
        {
            currentAchievement--;
        }

        UpdateFields();
    }

    /// <summary>
    /// Updates the achievement description text given the current achievment index
    /// </summary>
    private void UpdateFields()
    {
        if (skinSprite)
        {
            skinSprite.sprite = achievementSprites[currentAchievement];
        }

        if (achievementGoal)
        {
            achievementGoal.text = achievementGoals[currentAchievement];
        }

        // With a single entry, both slide buttons are disabled.
        if (currentAchievement == 0)
        {
            leftSlide.enabled = false;

            if (newAchievementCount > 1)
                rightSlide.enabled = true;

            else
                rightSlide.enabled = false;
        }

        else if (currentAchievement == newAchievementCount - 1)
        {
            rightSlide.enabled = false;
            leftSlide.enabled = true;
        }

        else
        {
            leftSlide.enabled = true;
            rightSlide.enabled = true;
        }
    }
}
