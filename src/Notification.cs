using UnityEngine;
using UnityEngine.UI;
using SpinAce;

public class Notification : MonoBehaviour
{
    /// <summary>
    /// Amount of notifications
    /// </summary>
    public int Amount
    {
        get
        {
            return SpinAceManager.PlayerSave.notificationAmount;
        }

        set
        {
            SpinAceManager.PlayerSave.notificationAmount = value;

            // Only positive values are saved here, so clearing to 0 relies on a later save to
            // persist.
            if (value > 0)
            {
                SpinAceManager.SavePlayerData();
            }

            UpdateNotifications();
        }
    }

    /// <summary>
    /// Background of the notification indicator
    /// </summary>
    [SerializeField]
    private Image notificationBackground;

    /// <summary>
    /// Notification text
    /// </summary>
    [SerializeField]
    private Text notificationText;

    /// <summary>
    /// Clears the notification when shop is opened
    /// </summary>
    public void ClearNotifications()
    {
        Amount = 0;
    }

    /// <summary>
    /// Refreshes the notification icon
    /// </summary>
    public void UpdateNotifications()
    {
        // Both references must be assigned; neither is null-checked. At 0 the badge is hidden.
        notificationText.text = Amount.ToString();

        if (Amount == 0)
        {
            notificationBackground.enabled = false;
            notificationText.enabled = false;
        }

        else
        {
            notificationBackground.enabled = true;
            notificationText.enabled = true;
        }
    }
}
