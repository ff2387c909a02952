/*
 * Plays music and sound effects, gated by the saved settings. Gameplay and menu music each have a
 * source. Starting one stops the other and replaces the single loopMusic coroutine, which waits
 * out the clip and then starts another random track from the same list. Effects share a few
 * AudioSources by swapping the clip and calling Play, so a new effect on a source cuts off the one
 * before it. Effects need PlayerSave.sounds to equal 1, while music is blocked only when
 * PlayerSave.music is 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using SpinAce;

public class SoundManager : MonoBehaviour
{
    [SerializeField] AudioSource obstacleProfile;
    [SerializeField] AudioSource uiProfile;
    [SerializeField] AudioSource highScoreProfile;
    [SerializeField] AudioSource crystalProfile;
    [SerializeField] AudioSource playMusicProfile;
    [SerializeField] AudioSource menuMusicProfile;

    [SerializeField] AudioClip[] playingMusic;
    [SerializeField] AudioClip[] menuMusic;

    [SerializeField] AudioClip obstaclePassed;
    [SerializeField] AudioClip obstaclePassedImmortal;
    [SerializeField] AudioClip obstacleFailed;
    [SerializeField] AudioClip rotatorPassed;
    [SerializeField] AudioClip levelUp;
    [SerializeField] AudioClip crystalPickup;
    [SerializeField] AudioClip shieldPickup;

    [SerializeField] AudioClip uiButtonClick;
    [SerializeField] AudioClip uiHighScore;
    [SerializeField] AudioClip uiCountdown;
    [SerializeField] AudioClip uiNewItem;
    [SerializeField] AudioClip uiSelectItem;
    [SerializeField] AudioClip uiNewGame;
    [SerializeField] AudioClip uiGift;
    [SerializeField] AudioClip uiBackButton;
    [SerializeField] AudioClip gameModeChange;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// The one pending track-advance coroutine, shared by both music types, so starting either
    /// cancels the other's advance.
    /// </summary>
    Coroutine loopMusic;

    /// <summary>
    /// trackID -1 picks a random track. Nothing happens if the list or source is missing, a track
    /// is already playing, or music is off.
    /// </summary>
    public void StartPlayingMusic(int trackID = -1)
    {
        if (playingMusic == null || playingMusic.Length == 0 || playMusicProfile == null ||
            playMusicProfile.isPlaying || SpinAceManager.PlayerSave.music == 0)
            return;

        if(trackID == -1)
        {
            do
            {
                // Integer Random.Range excludes its max, so a list of 4 gives 0 to 3. The loop
                // re-rolls until it hits a non-null slot.
                trackID = Random.Range(0, playingMusic.Length);
            } while (playingMusic[trackID] == null);
            
        }


        if (menuMusicProfile)
            menuMusicProfile.Stop();

        // Cancels any pending advance so that two coroutines never both start a next track.
        if (loopMusic != null)
            StopCoroutine(loopMusic);

        playMusicProfile.clip = playingMusic[trackID];
        playMusicProfile.Play();
        // The advance waits the clip's length in seconds, counted with WaitForSeconds in scaled
        // time. A 180 s clip advances after 180 s.
        loopMusic = StartCoroutine(PlayNextPlayingSong(playingMusic[trackID].length));
    }

    public void StopMenuMusic()
    {
        if (menuMusicProfile)
            menuMusicProfile.Stop();
    }

    public void StopPlayingMusic()
    {
        if (playMusicProfile)
            playMusicProfile.Stop();
    }

    /// <summary>
    /// Menu counterpart of StartPlayingMusic, stopping gameplay music instead.
    /// </summary>
    public void StartMenuMusic(int trackID = -1)
    {
        if (menuMusic == null || menuMusic.Length == 0 || menuMusicProfile == null ||
            menuMusicProfile.isPlaying || SpinAceManager.PlayerSave.music == 0)
            return;
        if (trackID == -1)
        {
            do
            {
                trackID = Random.Range(0, menuMusic.Length);
            } while (menuMusic[trackID] == null);

        }

        if (playMusicProfile)
            playMusicProfile.Stop();

        if (loopMusic != null)
            StopCoroutine(loopMusic);

        menuMusicProfile.clip = menuMusic[trackID];
        menuMusicProfile.Play();
        loopMusic = StartCoroutine(PlayNextMenuSong(menuMusic[trackID].length));
    }

    /// <summary>
    /// Stops first, because StartPlayingMusic does nothing while its source is playing. The next
    /// pick is random and may repeat the same track.
    /// </summary>
    IEnumerator PlayNextPlayingSong(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        StopPlayingMusic();
        StartPlayingMusic();
    }

    /// <summary>
    /// Same stop-then-restart order as PlayNextPlayingSong, for the menu list.
    /// </summary>
    IEnumerator PlayNextMenuSong(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        StopMenuMusic();
        StartMenuMusic();
    }

    public void PlayNewGame()
    {
        // Any sounds value other than 1 silences effects. Every Play method below applies the same
        // gate.
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        // UI effects share uiProfile, so a quick second UI sound restarts the source with the new
        // clip.
        if (uiProfile && uiNewGame)
        {
            uiProfile.clip = uiNewGame;
            uiProfile.Play();
        }
    }

    public void PlayButtonClick()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        if (uiProfile && uiButtonClick)
        {
            uiProfile.clip = uiButtonClick;
            uiProfile.Play();
        }
    }

    public void PlayItemSelect()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        if (uiProfile && uiSelectItem)
        {
            uiProfile.clip = uiSelectItem;
            uiProfile.Play();
        }
    }

    public void PlayNewItem()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        if (uiProfile && uiNewItem)
        {
            uiProfile.clip = uiNewItem;
            uiProfile.Play();
        }
    }

    public void PlayGift()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        if (uiProfile && uiGift)
        {
            uiProfile.clip = uiGift;
            uiProfile.Play();
        }
    }

    public void PlayHighScore()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        // Has its own source, so UI clicks do not cut the high-score sound.
        if (highScoreProfile && uiHighScore)
        {
            highScoreProfile.clip = uiHighScore;
            highScoreProfile.Play();
        }
    }

    public void PlayBackButton()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        if (uiProfile && uiBackButton)
        {
            uiProfile.clip = uiBackButton;
            uiProfile.Play();
        }
    }

    public void PlayObstacleWin()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        if (obstacleProfile && obstaclePassed)
        {

            // Only obstaclePassed is checked above; the clip chosen depends on whether the player
            // is Immortal.
            if (SpinAceManager.Player.Immortal)
                obstacleProfile.clip = obstaclePassedImmortal;
            else
                obstacleProfile.clip = obstaclePassed;

            obstacleProfile.Play();
        }
    }

    public void PlayRotator()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        // obstacleProfile is shared by obstacle pass, fail, rotator and mode-change sounds, so
        // each interrupts the others.
        if (obstacleProfile && rotatorPassed)
        {
            obstacleProfile.clip = rotatorPassed;

            obstacleProfile.Play();
        }
    }

    public void PlayObstacleFail()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        if (obstacleProfile && obstacleFailed)
        {
            obstacleProfile.clip = obstacleFailed;
            obstacleProfile.Play();
        }
    }

    public void PlayOnCrystalPickup()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        // Has its own source; quick pickups restart the same clip.
        if (crystalProfile && crystalPickup)
        {
            crystalProfile.clip = crystalPickup;
            crystalProfile.Play();
        }
    }

    public void PlayCountdown()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        if (uiProfile && uiCountdown)
        {
            uiProfile.clip = uiCountdown;
            uiProfile.Play();
        }
    }

    internal void PlayGameModeChange()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        if (gameModeChange && obstacleProfile)
        {
            obstacleProfile.clip = gameModeChange;
            obstacleProfile.Play();
        }
    }

    internal void PlayPickupShield()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        // Shield pickup and level up play on the UI source and so compete with button sounds.
        if (uiProfile && shieldPickup)
        {
            uiProfile.clip = shieldPickup;
            uiProfile.Play();
        }
    }

    internal void PlayLevelUp()
    {
        if (SpinAceManager.PlayerSave.sounds != 1)
            return;

        if (uiProfile && levelUp)
        {
            uiProfile.clip = levelUp;
            uiProfile.Play();
        }
    }
}
