/*
 * Creates one instance per avatar item under avatarParent, hides them, and shows the saved avatar
 * as the player. SelectAvatar parks the current avatar back under avatarParent, hidden. It then
 * activates the chosen instance under playerParent at a fixed start pose, makes its
 * PlayerController the game's Player, and records the id in the save.
 */
using UnityEngine;

public class AvatarManager : MonoBehaviour
{
    [HideInInspector]
    public GameObject activeAvatar;
    public Item[] avatarItems;
    [HideInInspector]
    public GameObject[] avatars;
    public Transform avatarParent;
    public Transform playerParent;

    void Awake()
    {
        SpinAce.SpinAceManager.AvatarManager = this;
    }

    void Start()
    {
        avatars = new GameObject[avatarItems.Length];

        foreach (Item item in avatarItems)
        {
            if (item.objectPrefab)
            {
                // Instances are stored by itemID rather than by loop order, so each itemID must
                // fall within 0 to avatarItems.Length - 1. An item without a prefab leaves its
                // slot null.
                avatars[item.itemID] = Instantiate(item.objectPrefab, avatarParent);
                avatars[item.itemID].name = item.name;

                if (SpinAce.SpinAceManager.PlayerSave.selectedAvatar == item.itemID)
                {
                    // Passing false means restoring the saved choice does not write the save
                    // again.
                    SelectAvatar(item.itemID, false);
                }
                else
                {
                    avatars[item.itemID].SetActive(false);
                }
            }
        }
    }

    public void SelectAvatar(int id, bool save = true)
    {
        // An id at or past the array length does nothing.
        if (avatars.Length > id)
        {
            if (activeAvatar)
            {
                activeAvatar.transform.parent = avatarParent;
                activeAvatar.SetActive(false);
            }

            avatars[id].SetActive(true);
            SpinAce.SpinAceManager.Player = avatars[id].GetComponent<PlayerController>();
            activeAvatar = avatars[id];
            activeAvatar.transform.parent = playerParent;

            avatars[id].transform.position = new Vector3(0f, 0f, -0.78f);
            avatars[id].transform.rotation = Quaternion.Euler(Vector3.zero);

            if (SpinAce.SpinAceManager.PlayerSave != null)
            {
                SpinAce.SpinAceManager.PlayerSave.selectedAvatar = id;
            }

            if (save)
            {
                SpinAce.SpinAceManager.SavePlayerData();
            }
        }
    }
}
