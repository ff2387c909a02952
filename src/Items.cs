/*
 * Fills a shop panel in Start with one ItemsElement per avatar or per theme, as itemsType chooses.
 * Each element copies the catalogue entry's fields. It is marked selected when its ID matches the
 * saved selection, and it counts as owned when the saved list holds its ID or the entry is
 * ownedAtStart. Avatars without an objectPrefab are skipped. When called, OnShopShow refreshes the
 * avatar elements from PlayerSave and leaves the theme elements as they are.
 */
using System.Collections.Generic;
using UnityEngine;
using SpinAce;

[System.Serializable]
public class Items : MonoBehaviour
{
    [SerializeField] private ItemType itemsType;
    private int currentItemID;

    [SerializeField] private ItemsElement itemPrefab;

    public List<ItemsElement> allShownItems;

    // Start is called before the first frame update
    void Start()
    {
        allShownItems = new List<ItemsElement>();
        if (SpinAceManager.PlayerSave != null)
        {
            // The avatar list is built only when a prefab is assigned.
            if (itemsType == ItemType.Avatar && itemPrefab)
            {
                foreach (Item item in SpinAceManager.AvatarManager.avatarItems)
                {
                    if (item.objectPrefab)
                    {
                        ItemsElement items = Instantiate(itemPrefab, transform);
                        items.Parent = this;
                        items.Name = item.name;
                        items.Type = ItemType.Avatar;
                        items.Price = item.price;
                        items.ItemID = item.itemID;
                        items.Icon = item.buttonIcon;
                        items.Achievement = item.achievement;

                        // The saved selection is applied through Select(false); every other
                        // element only has Selected cleared.
                        if (SpinAceManager.PlayerSave.selectedAvatar == item.itemID)
                        {
                            items.Select(false);
                        }
                        else
                        {
                            items.Selected = false;
                        }
                        // A saved purchase takes precedence; ownedAtStart applies only when the ID
                        // is not in the saved list.
                        items.Owned = SpinAceManager.PlayerSave.avatars.Contains(item.itemID);
                        if (items.Owned == false)
                        {
                            items.Owned = items.Owned || item.ownedAtStart;
                        }
                        // Set after Owned, whose setter turns Buy back on.
                        items.OriginalSkinColorwayID = item.originalSkinColorwayID;
                        // Avatars take New from the saved newItems list, while themes are always
                        // shown as not new.
                        items.New = SpinAceManager.PlayerSave.newItems.Contains(items.ItemID);
                        items.Sprite = item.image;
                        allShownItems.Add(items);
                    }
                }
            }
            else if (itemsType == ItemType.Theme)
            {
                foreach (Item item in SpinAceManager.ThemeManager.themeItems)
                {
                    if (item.skyMaterials != null)
                    {
                        ItemsElement items = Instantiate(itemPrefab, transform);
                        items.Parent = this;
                        items.Name = item.name;
                        items.Type = ItemType.Theme;
                        items.Price = item.price;
                        items.ItemID = item.itemID;
                        items.Icon = item.buttonIcon;
                        items.Sky = item.skyMaterials;
                        items.OriginalSkinColorwayID = item.originalSkinColorwayID;
                        items.Achievement = item.achievement;
                        items.Colorway = item.colorway;



                        if (SpinAceManager.PlayerSave.selectedTheme == item.itemID)
                        {

                            items.Select(false);


                        }
                        else
                        {
                            items.Selected = false;
                        }
                        items.Owned = SpinAceManager.PlayerSave.themes.Contains(item.itemID);
                        if (items.Owned == false)
                        {
                            items.Owned = items.Owned || item.ownedAtStart;
                        }
                        items.New = false;
                        items.Sprite = item.image;
                        allShownItems.Add(items);
                    }
                }
            }
        }
    }

    public void OnShopShow()
    {
        if (itemsType == ItemType.Avatar)
        {
            // Only sets Owned and New to true; nothing here clears them.
            foreach (ItemsElement item in allShownItems)
            {
                if (SpinAceManager.PlayerSave.avatars.Contains(item.ItemID))
                {
                    item.Owned = true;
                }
                if (item.OriginalSkinColorwayID != -1)
                {
                    // Reassigning the same value runs the OriginalSkinColorwayID setter again once
                    // the base colorway's ID is owned.
                    if (SpinAceManager.PlayerSave.avatars.Contains(item.OriginalSkinColorwayID))
                        item.OriginalSkinColorwayID = item.OriginalSkinColorwayID;
                }
                if (SpinAceManager.PlayerSave.newItems.Contains(item.ItemID))
                {
                    item.New = true;
                }
                item.UpdatePercentage();

            }

        }
    }
}
