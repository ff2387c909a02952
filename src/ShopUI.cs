/*
 * Shows shop popups for an ItemsElement. ShowAchievementProgress opens a details window for
 * achievement-linked or owned items and falls back to the skin preview otherwise. Owned items get
 * a select button, which is not interactable if the item is already selected. Unowned achievement
 * items show "current / goal" progress. currentItem carries the item from the show call to Select
 * and is cleared by HideAchievementProgress.
 */
using UnityEngine;
using UnityEngine.UI;

using SpinAce;

public class ShopUI : MonoBehaviour
{
    [SerializeField] Text crystals;

    [SerializeField] GameObject achievementProgressWindow;
    [SerializeField] GameObject skinPreviewWindow;

    [SerializeField] Image achievementItemSprite;
    [SerializeField] Image itemSprite;

    [SerializeField] Text achievementDescription;
    [SerializeField] Text itemName;
    [SerializeField] Text achievementProgress;
    [SerializeField] GameObject selectButton;

    /// <summary>
    /// Set on every ShowAchievementProgress call, including ones that end in the skin preview.
    /// </summary>
    ItemsElement currentItem;

    public void UpdateCrystals()
    {
        if (crystals)
            crystals.text = SpinAceManager.PlayerSave.crystals.ToString();
    }

    /// <summary>
    /// Logs an error when no item is current. Owned items are selected, and the button is locked to
    /// stop a repeat. Unowned items are ignored.
    /// </summary>
    public void Select()
    {
        if (currentItem == null)
        {
            Debug.LogError("Invalid item!");
            return;
        }

        if (currentItem.Owned)
        {
            currentItem.Select(false);
            selectButton.GetComponent<Button>().interactable = false;
        }
    }

    internal void ShowAchievementProgress(ItemsElement itemsElement)
    {
        currentItem = itemsElement;

        // Items neither achievement-linked nor owned go to the preview, as do all items when the
        // details window is missing.
        if (itemsElement.Achievement || itemsElement.Owned)
        {
            if (achievementProgressWindow)
            {
                achievementProgressWindow.SetActive(true);

                if (achievementItemSprite)
                    achievementItemSprite.sprite = itemsElement.Sprite;

                if (achievementDescription)
                {
                    // An owned item with no achievement is described by its name.
                    if(itemsElement.Achievement)
                        achievementDescription.text = itemsElement.Achievement.Description;
                    else
                        achievementDescription.text = itemsElement.Name;
                }

                if (achievementProgress)
                {
                    // Ownership takes priority, so an owned achievement item shows the select
                    // button rather than progress.
                    if (itemsElement.Owned)
                    {
                        achievementProgress.enabled = false;
                        selectButton.SetActive(true);
                        if(itemsElement.Selected)
                            selectButton.GetComponent<Button>().interactable = false;
                        else
                            selectButton.GetComponent<Button>().interactable = true;
                        
                    }
                    else
                    {
                        achievementProgress.enabled = true;
                        // Reached only for unowned items, which passed the check above through
                        // Achievement, so it is set. Example: "3 / 10".
                        achievementProgress.text = itemsElement.Achievement.CurrentStatus.ToString() +
                                                   " / " + itemsElement.Achievement.Goal.ToString();

                        selectButton.SetActive(false);
                    }

                }


            }
            else
            {
                ShowSkinPreview(itemsElement);
            }
        }
        else
        {
            ShowSkinPreview(itemsElement);
        }


    }

    internal void ShowSkinPreview(ItemsElement itemsElement)
    {
        if (skinPreviewWindow)
        {
            skinPreviewWindow.SetActive(true);

            if (itemSprite)
                itemSprite.sprite = itemsElement.Sprite;

            if (itemName)
                itemName.text = itemsElement.Name;
        }
    }

    public void HideSkinPreview()
    {
        if (skinPreviewWindow)
            skinPreviewWindow.SetActive(false);
    }

    public void HideAchievementProgress()
    {
        // Cleared so that a Select after closing logs an error instead of acting on a stale item.
        currentItem = null;
        if (achievementProgressWindow)
            achievementProgressWindow.SetActive(false);
    }
}
