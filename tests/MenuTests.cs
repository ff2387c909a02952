/*
 * Checks the menus and what they do to a running game: pause and resume with a countdown, pausing
 * when focus is lost, the settings panel and its saved values, the icon swap on settings buttons,
 * the timed crystal gift, and pickups of crystals and shield boosts. Most tests launch on a save
 * where the controls are already chosen. They drive the game with the same typed commands a player
 * uses and read state back through SpinAceManager and the scene.
 */
using System;
using SpinAce;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void PauseResumesAfterACountdownOrGoesToTheMenuAndLosingFocusPauses()
    {
        var game = Game.Start(1, Game.Prefs(("hasChosenControls", 1)));
        // Pause sets timeScale to 0, so a second of waiting leaves the ship's z unchanged.
        game.Do("click Play", "wait 0.3", "click Pause");
        Assert.Equal(GameState.Paused, SpinAceManager.GameState);
        Assert.Equal(0f, Time.timeScale);
        var z = Game.Player.tr.position.z;
        game.Do("wait 1");
        Assert.Equal(z, Game.Player.tr.position.z);

        // Resume does not restart play at once. A countdown shows 3, then 2 after 1.1 s, and after
        // 2 s more the game is Playing and the countdown is hidden.
        game.Do("click Resume");
        Assert.Equal("3", game.Text("PointsUI/Countdown"));
        game.Do("wait 1.1");
        Assert.Equal("2", game.Text("PointsUI/Countdown"));
        game.Do("wait 2");
        Assert.Equal(GameState.Playing, SpinAceManager.GameState);
        Assert.False(game.Shows("text PointsUI/Countdown"));

        // Losing focus pauses the game just as the button does. MainMenu returns to Waiting with
        // the start panel, and a new Play can be paused again.
        game.Do("focus off");
        Assert.Equal(GameState.Paused, SpinAceManager.GameState);
        game.Do("click MainMenu");
        Assert.Equal(GameState.Waiting, SpinAceManager.GameState);
        Assert.True(game.Shows("panel StartUI"));
        game.Do("click Play", "click Pause");
        Assert.Equal(GameState.Paused, SpinAceManager.GameState);
    }

    [Fact]
    public void SettingsToggleSoundMusicVibrationControlsAndSensitivityAndAreSaved()
    {
        var game = Game.Start(1, Game.Prefs(("hasChosenControls", 1)));
        game.Do("click Settings");
        Assert.True(game.Shows("panel SettingsUI"));
        Assert.True(game.scene.settingsPanel.transform.Find("Sound").Find("SoundOn").gameObject.activeSelf);
        // Each click flips one setting. Sound shows its off icon, music stops the menu music,
        // UseSwipe turns on swipe control, and the slider sets both the label and the swipe
        // multiplier to 2.
        game.Do("click Sound", "click Music", "click Vibration", "click UseSwipe", "slide Sensitivity 2");
        Assert.False(game.scene.settingsPanel.transform.Find("Sound").Find("SoundOn").gameObject.activeSelf);
        Assert.True(game.scene.settingsPanel.transform.Find("Sound").Find("SoundOff").gameObject.activeSelf);
        Assert.Equal("Sensitivity: 2.00", game.Text("SettingsUI/SensitivityValue"));
        Assert.Equal(2f, SpinAceManager.GameEngine.swipeMultiplier);
        Assert.False(GameScene.Get<AudioSource>(SpinAceManager.SoundManager, "menuMusicProfile").isPlaying);

        // In the sensitivity preview, after 0.6 s a swipe of -50 at sensitivity 2 leaves the
        // preview at 100 degrees, within one degree.
        game.Do("click TrySensitivity", "wait 0.6", "swipe -50");
        Assert.Equal(100f, game.scene.settingsPanel.transform.Find("SensitivityPreview").eulerAngles.z, 1);

        // After a restart on the same save, the settings are read back from the file: sound, music
        // and vibration as 0, swipe control as 1 and sensitivity 2. The settings panel shows them
        // again, with the sound off icon and the swipe label outlined.
        game = game.Restart();
        var save = SpinAceManager.PlayerSave;
        Assert.Equal((0, 0, 0, 1, 2f), (save.sounds, save.music, save.vibration, save.swipeControl, save.sensitivity));
        Assert.Equal(2f, SpinAceManager.GameEngine.swipeMultiplier);
        game.Do("click Settings");
        Assert.True(game.scene.settingsPanel.transform.Find("Sound").Find("SoundOff").gameObject.activeSelf);
        Assert.True(game.scene.settingsPanel.transform.Find("SwipeLabel").GetComponent<UnityEngine.UI.Outline>().enabled);
    }

    [Fact]
    public void IconSwapWrapsAroundAndRefusesABadId()
    {
        // ChangeIcon with no argument toggles between the on and off icons. An id it refuses only
        // logs wrong iconID and leaves both icons as they were.
        var game = Game.Start();
        var swap = game.scene.settingsPanel.transform.Find("Music").GetComponent<ButtonIconSwap>();
        var on = swap.transform.Find("MusicOn").gameObject;
        swap.ChangeIcon();
        Assert.False(on.activeSelf);
        swap.ChangeIcon();
        Assert.True(on.activeSelf);
        var log = Game.Console(() => swap.ChangeIcon(5));
        Assert.Contains("wrong iconID", log);
        Assert.True(on.activeSelf);
        Assert.False(swap.transform.Find("MusicOff").gameObject.activeSelf);
    }

    [Fact]
    public void TheGiftGivesCrystalsThenCountsDownAndRefusesEarlierPresses()
    {
        var game = Game.Start(1, Game.Prefs(("hasChosenControls", 1)));
        // On a save with no crystals, the gift grants 5, 10, 20 or 50. Its button then greys with
        // a countdown from 0:0:9 that falls by one each second.
        game.Do("click Gift");
        int crystals = SpinAceManager.PlayerSave.crystals;
        Assert.Contains(crystals, new[] { 5, 10, 20, 50 });
        Assert.Equal(" \"0:0:9\" (greyed)", " " + game.Snapshot()["button Gift"]);
        game.Do("wait 1");
        Assert.Equal(" \"0:0:8\" (greyed)", " " + game.Snapshot()["button Gift"]);

        // A direct Gift call while the countdown runs adds nothing.
        var gift = SpinAceManager.UIManager.GiftTimer;
        gift.Gift();
        Assert.Equal(crystals, SpinAceManager.PlayerSave.crystals);

        // Moving the last opening back 30 days and regaining focus lets the timer catch up within
        // 1.5 s. The button then reads Gift Box again, and a new gift raises the crystals.
        SpinAceManager.PlayerSave.lastChestOpen = (DateTime.Now.Ticks - TimeSpan.TicksPerDay * 30).ToString();
        game.Do("focus on", "wait 1.5");
        Assert.Equal(" \"Gift Box\"", " " + game.Snapshot()["button Gift"]);
        gift.Gift();
        Assert.True(SpinAceManager.PlayerSave.crystals > crystals);
    }

    [Fact]
    public void CrystalsAndShieldBoostsArePickedUp()
    {
        var game = Game.Start(1, Game.Prefs(("hasChosenControls", 1)));
        game.Do("click Play");
        var ship = Game.Player.tr;
        // A crystal spawned 0.3 units ahead is reached within 0.3 s. It adds one crystal to the
        // save and the HUD and starts the flying-crystal animation.
        SpinAceManager.CrystalManager.SpawnCrystal(ship.position + new Vector3(0, 0, 0.3f));
        game.scene.Run(0.3f);
        Assert.Equal(1, SpinAceManager.PlayerSave.crystals);
        Assert.Equal("1", game.Text("PointsUI/Crystals"));
        Assert.True(game.scene.pointsPanel.transform.Find("FlyingCrystal").gameObject.activeSelf);

        // A boost picked up the same way makes the ship immortal and shows the shield icon.
        // Autopilot keeps the ship alive afterwards. After 3.5 s the shield's emission rate has
        // dropped by 10, and by 5.9 s in all the shield has ended and the icon is hidden.
        SpinAceManager.BoostManager.SpawnBoost(ship.position + new Vector3(0, 0, 0.3f));
        game.scene.Run(0.3f);
        Assert.True(Game.Player.Immortal);
        var shieldIcon = game.scene.pointsPanel.transform.Find("ShieldIcon").GetComponent<Animator>();
        Assert.True(shieldIcon.GetBool("show"));
        var shield = Game.Player.transform.FindChildByRecursive("immortalParticles").GetComponent<ParticleSystem>();
        float rate = shield.emission.rateOverTime.constant;
        game.Fly(3.5f);
        Assert.Equal(rate - 10, shield.emission.rateOverTime.constant);
        game.Fly(2.4f);
        Assert.False(Game.Player.Immortal);
        Assert.False(shieldIcon.GetBool("show"));
    }
}
