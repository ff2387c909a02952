/*
 * Runs a gift button with a saved cooldown. Gift stamps the current ticks into
 * PlayerSave.lastChestOpen, saves, grants a random crystal reward and starts UpdateGiftTimer,
 * which counts giftCooldown down once a second and re-enables the button at zero. ResetGiftTimer
 * recomputes the remaining wait from the stamp when the app resumes or regains focus. CR_Running
 * marks a countdown chain in progress so that no second chain starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SpinAce;

public class GiftButton : MonoBehaviour
{
    [SerializeField] private Text buttonText;
    [SerializeField] private Button giftButton;
    /// <summary>
    /// Remaining wait in seconds, shown as hours:minutes:seconds.
    /// </summary>
    public int giftCooldown = 0;
    public bool CR_Running;
    /// <summary>
    /// Wait between gifts, in seconds.
    /// </summary>
    public int giftWaitTime = 10;
    private void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            ResetGiftTimer();
        }
    }

    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            ResetGiftTimer();
        }
    }
    public void ResetGiftTimer()
    {
        // A stamp of 0 means no gift has been opened yet, so there is nothing to restore.
        if (ulong.Parse(SpinAceManager.PlayerSave.lastChestOpen) != 0)
        {
            long diff = (System.DateTime.Now.Ticks - long.Parse(SpinAceManager.PlayerSave.lastChestOpen));

            // Evaluates to (elapsed ms - giftWaitTime) / 1000 with integer division; 4 s elapsed
            // and a wait of 10 give (4000 - 10) / 1000 = 3, so giftCooldown becomes 7.
            var cooldown = (int)(-(giftWaitTime - diff / System.TimeSpan.TicksPerMillisecond) / 1000);
            if (cooldown < giftWaitTime)
            {
                giftCooldown = giftWaitTime - cooldown;
                if (!CR_Running)
                {
                    StartCoroutine(UpdateGiftTimer());
                }
            }
            else
            {

                if (buttonText)
                {
                    buttonText.text = "Gift Box";
                    
                }
                if (giftButton)
                {
                    giftButton.interactable = true;
                }
                CR_Running = false;
                // Stops the countdown that is waiting; it is the only coroutine this button runs.
                StopAllCoroutines();
            }

        }
    }
    public void Gift()
    {
        if (SpinAceManager.PlayerSave == null)
            return;
        if (ulong.Parse(SpinAceManager.PlayerSave.lastChestOpen) != 0)
        { 
            long diff = (System.DateTime.Now.Ticks - long.Parse(SpinAceManager.PlayerSave.lastChestOpen));

            var cooldown = (int)(-(giftWaitTime - diff / System.TimeSpan.TicksPerMillisecond) / 1000);
            if (cooldown < giftWaitTime)
            {
                return;
            }
        }
        
                giftButton.interactable = false;
                giftCooldown = giftWaitTime;


                SpinAceManager.PlayerSave.lastChestOpen = System.DateTime.Now.Ticks.ToString();
                SpinAceManager.SavePlayerData();


                if (!CR_Running)
                {
                    StartCoroutine(UpdateGiftTimer());

                }

                // Random.Range with ints excludes the upper bound, so 5, 10, 20 and 50 crystals
                // each have a one-in-four chance; each award goes through the Crystals setter,
                // which saves again.
                int chance = Random.Range(0, 4);
                switch (chance)
                {
                    case 0:
                        SpinAceManager.GameEngine.Crystals += 5;
                        break;
                    case 1:
                        SpinAceManager.GameEngine.Crystals += 10;
                        break;
                    case 2:
                        SpinAceManager.GameEngine.Crystals += 20;
                        break;
                    case 3:
                        SpinAceManager.GameEngine.Crystals += 50;
                        break;
                }
                SpinAceManager.UIManager.UpdateUserData();
    }


    /// <summary>
    /// Each call handles one tick, then waits a second and starts a fresh copy of itself. For
    /// example, 3725 decrements to 3724 and shows 1:2:4, with no zero padding.
    /// </summary>
    public IEnumerator UpdateGiftTimer()
    {
        CR_Running = true;

        if (giftCooldown > 0)
        {
            giftCooldown--;
            giftButton.interactable = false;
            buttonText.text = (giftCooldown / 3600) + ":" + (giftCooldown % 3600) / 60 + ":" + (giftCooldown % 3600) % 60;
        }
        else
        {
            if (buttonText)
            {
                buttonText.text = "Gift Box";
            }
            if (giftButton)
            {
                giftButton.interactable = true;
            }
            CR_Running = false;
            StopCoroutine(UpdateGiftTimer());
        }



        if (CR_Running)
        {
            yield return new WaitForSeconds(1f);
            StartCoroutine(UpdateGiftTimer());

        }
    }
}
