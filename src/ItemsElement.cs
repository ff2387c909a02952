using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;
using SpinAce;

/// <summary>
/// One shop entry, either an avatar or a theme. Its property setters switch the buttons and labels
/// directly, so the order of assignment matters: set Type before OriginalSkinColorwayID, and Price
/// and Achievement before Owned, because those setters read them.
/// </summary>
public class ItemsElement : MonoBehaviour
{
    /// <summary>
    /// Name of the item
    /// </summary>
    private string itemName;
    public string Name { get { return itemName; } set { itemName = value; } }

    // Original color way ID of an avatar item
    private int originalSkinColorwayID;
    public int OriginalSkinColorwayID
    {
        get { return originalSkinColorwayID; }

        set
        {
            originalSkinColorwayID = value;

            // Only avatars with a non-negative value are checked. The value indexes avatarItems,
            // so it must be a valid index there. If the player lacks that original avatar, the buy
            // button is hidden. The unavailable label then shows unless that original is owned at
            // start. Setting Owned to false with a positive price turns the buy button back on, so
            // set this after Owned to keep the button hidden.
            if (Type == ItemType.Avatar && value > -1)
            {
                if (!SpinAceManager.PlayerSave.avatars.Contains(value))
                {
                    buyButton.SetActive(false);

                    if (SpinAceManager.AvatarManager.avatarItems[value].ownedAtStart)
                    {
                        unavailableLabel.SetActive(false);
                    }

                    else
                    {
                        unavailableLabel.SetActive(true);
                    }
                }

                else
                {
                    unavailableLabel.SetActive(false);
                    // With the original owned, a Buy button hidden by an earlier call shows again.
                    buyButton.SetActive(!Owned && Price > 0);
                }
            }

            else
                unavailableLabel.SetActive(false);
        }
    }

    /// <summary>
    /// Achievement which unlocks this item
    /// </summary>
    [SerializeField]
    private Achievement achievement;
    /// <summary>
    /// Setting the achievement refreshes the percentage text at once.
    /// </summary>
    public Achievement Achievement { get { return achievement; } set { achievement = value; UpdatePercentage(); } }

    /// <summary>
    /// Price to unlock the item
    /// </summary>
    private int price = -1;

    /// <summary>
    /// Buy button
    /// </summary>
    [SerializeField]
    private GameObject buyButton;

    /// <summary>
    /// Unavailable label
    /// </summary>
    [SerializeField]
    private GameObject unavailableLabel;

    /// <summary>
    /// Watch button
    /// </summary>
    [SerializeField]
    private GameObject watchButton;

    /// <summary>
    /// "Selected" sprite
    /// </summary>
    [SerializeField]
    private GameObject selectedSprite;

    /// <summary>
    /// "New" sprite
    /// </summary>
    [SerializeField]
    private GameObject newSprite;

    /// <summary>
    /// Check achievement
    /// </summary>
    [SerializeField]
    private GameObject checkAchievementButton;

    /// <summary>
    /// Color when owned
    /// </summary>
    [SerializeField]
    private Color ownedColor;

    /// <summary>
    /// Color when locked
    /// </summary>
    [SerializeField]
    private Color lockedColor;

    /// <summary>
    /// Price text on the buy button
    /// </summary>
    [SerializeField]
    private Text buyPrice;

    /// <summary>
    /// Percentage text
    /// </summary>
    [SerializeField]
    private Text percentage;

    /// <summary>
    /// GetGoalPercentage is treated as a fraction, so 0.375 shows as "37.50%". At 1 or more, or
    /// with no achievement, the text is disabled, and nothing here enables it again.
    /// </summary>
    public void UpdatePercentage()
    {
        if (achievement && achievement.GetGoalPercentage() < 1)
        {
            if (percentage)
            {
                percentage.text = (achievement.GetGoalPercentage() * 100).ToString("F") + "%";
            }
        }
        else if (percentage)
            percentage.enabled = false;
    }

    /// <summary>
    /// Sky of a theme item
    /// </summary>
    private Sky sky;
    public Sky Sky { get { return sky; } set { sky = value; } }

    /// <summary>
    /// Parent object - Items component
    /// </summary>
    private Items itemParent;
    public Items Parent { get { return itemParent; } set { itemParent = value; } }

    /// <summary>
    /// Type of item
    /// </summary>
    private ItemType itemType;
    private bool isSelected;
    public bool Selected
    {
        get { return isSelected; }
        set
        {
            isSelected = value;

            if (value)
            {
                if (selectedSprite)
                {
                    selectedSprite.SetActive(value);
                }

                // Selecting one entry deselects every other shown entry, matched by ID alone. Each
                // deselect re-enters this setter with false, which also saves, so N siblings cause
                // N extra saves.
                if (itemParent)
                {
                    foreach (ItemsElement element in itemParent.allShownItems)
                    {
                        if (element.itemID != ItemID)
                        {
                            element.Selected = false;
                        }
                    }
                }

                // Avatars hand selection to the avatar manager. Themes apply their colours and sky
                // here and store the theme ID.
                if (Type == ItemType.Avatar)
                {
                    SpinAceManager.AvatarManager.SelectAvatar(ItemID, true);
                }

                else if (Type == ItemType.Theme)
                {
                    SpinAceManager.ThemeManager.Colorway = Colorway;
                    SpinAceManager.ThemeManager.SkyMaterial = Sky;
                    SpinAceManager.PlayerSave.selectedTheme = ItemID;
                }
            }

            else
                if (selectedSprite)
            {
                selectedSprite.SetActive(value);
            }

            SpinAceManager.SavePlayerData();
        }
    }

    /// <summary>
    /// Sprite used in game
    /// </summary>
    private Sprite itemSprite;
    public Sprite Icon
    {
        get { return icon; }

        set
        {
            icon = value;

            // A null icon leaves the current image sprite unchanged.
            if (GetComponent<Image>() && icon != null)
            {
                GetComponent<Image>().sprite = icon;
            }
        }
    }

    /// <summary>
    /// Icon displayed in the inventory
    /// </summary>
    private Sprite icon;
    public ItemType Type { get { return itemType; } set { itemType = value; } }

    /// <summary>
    /// ID of the item, used to track which items the player owns
    /// </summary>
    private int itemID;
    public int ItemID { get { return itemID; } set { itemID = value; } }

    /// <summary>
    /// Colors of a theme
    /// </summary>
    private Colorway itemColorway;
    public Colorway Colorway { get { return itemColorway; } set { itemColorway = value; } }
    public Sprite Sprite { get { return itemSprite; } set { itemSprite = value; } }

    /// <summary>
    /// Returns the item's price
    /// </summary>
    public int Price
    {
        get
        {
            return price;
        }

        set
        {
            // Only the label updates here; the button states are rebuilt when Owned is set.
            price = value;

            if (buyPrice)
            {
                buyPrice.text = value.ToString();
            }
        }
    }

    /// <summary>
    /// Indicates if the player owns this item or not
    /// </summary>
    private bool isOwned;
    public bool Owned
    {
        get
        {
            return isOwned;
        }

        set
        {
            isOwned = value;

            // Owned needs buyButton, watchButton, checkAchievementButton and an Image on this
            // object; none of them is null-checked.
            if (isOwned)
            {
                buyButton.SetActive(false);
                watchButton.SetActive(false);
                checkAchievementButton.SetActive(false);

                gameObject.GetComponent<Image>().color = ownedColor;
            }

            else
            {
                gameObject.GetComponent<Image>().color = lockedColor;

                // A positive price means the item is bought with crystals. Otherwise (price 0 or
                // the default -1) it unlocks through its achievement if it has one, or else by
                // watching.
                if (Price > 0)
                {
                    watchButton.SetActive(false);
                    buyButton.SetActive(true);

                    if (buyPrice)
                    {
                        buyPrice.text = Price.ToString();
                    }
                }

                else
                {
                    if (Achievement)
                    {
                        checkAchievementButton.SetActive(true);
                        watchButton.SetActive(false);
                        buyButton.SetActive(false);
                    }

                    else
                    {
                        watchButton.SetActive(true);
                        buyButton.SetActive(false);
                        checkAchievementButton.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Indicates whether the item has been recently added
    /// </summary>
    private bool isNew;
    public bool New
    {
        get
        {
            return isNew;
        }

        set
        {
            isNew = value;

            if (isNew)
            {
                if (newSprite)
                {
                    newSprite.SetActive(true);
                }
            }

            else
            {
                if (newSprite)
                {
                    newSprite.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Buys the item, if the user has sufficient funds
    /// </summary>
    /// <param name="free"></param>
    public void Buy(bool free)
    {
        // A free unlock skips the crystal check, the deduction and the new-item sound.
        if (!free)
        {
            if (SpinAceManager.PlayerSave != null)
            {
                // With too few crystals the method returns before any state changes, so nothing is
                // granted or reported.
                if (SpinAceManager.PlayerSave.crystals >= Price)
                {
                    SpinAceManager.PlayerSave.crystals -= Price;
                }

                else
                    return;
            }

            SpinAceManager.SoundManager.PlayNewItem();
        }

        if (Type == ItemType.Avatar)
        {
            SpinAceManager.PlayerSave.avatars.Add(ItemID);
        }

        else if (Type == ItemType.Theme)
        {
            SpinAceManager.PlayerSave.themes.Add(ItemID);
        }

        SpinAceManager.SavePlayerData();
        SpinAceManager.UIManager.UpdateUserData();

        // These events also fire for free unlocks and report the current Price, which is -1 if it
        // was never set.
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("af_customer_user_id", AppsFlyer.getAppsFlyerId());
        eventValues.Add("af_spent_credits", Price.ToString());
        eventValues.Add("af_content_id", ItemID.ToString());

        AppsFlyer.trackRichEvent("af_purchase", eventValues);
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Crystal", Price, "Currency", "0");

        // Set last so the buttons switch only after the item has been stored and saved.
        Owned = true;
    }

    /// <summary>
    /// Checks the achievement for this item
    /// </summary>
    public void CheckAchievement()
    {
        SpinAceManager.UIManager.ShowAchievementProgress(this);
    }

    /// <summary>
    /// Should be called when the user clicks the element
    /// </summary>
    public void Click(bool playSound = false)
    {
        // The achievement progress panel opens on every click, whether or not the item has an
        // achievement.
        CheckAchievement();
        SpinAceManager.SoundManager.PlayButtonClick();

        if (New)
        {
            New = false;
            SpinAceManager.PlayerSave.newItems.Remove(ItemID);
            SpinAceManager.PlayerSave.newCount--;
        }
    }

    /// <summary>
    /// Should be called when the user clicks the element
    /// </summary>
    public void Select(bool playSound = false)
    {
        Selected = true;

        if (playSound)
        {
            SpinAceManager.SoundManager.PlayItemSelect();
        }
    }
}
