/*
 * Covers first launch and the save: the start screen shows saved crystals, high score and level
 * progress, the controls prompt appears only until a choice is made, every PlayerSave field
 * round-trips through save and load, and a new day adds one play day.
 */
using System;
using System.Reflection;
using SpinAce;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartScreenShowsTheSaveAndAsksForControlsOnlyOnTheFirstLaunch()
    {
        var game = Game.Start(1, Game.Prefs(("crystals", 7), ("highScore", 12), ("totalPoints", 5)));
        Assert.Equal("7", game.Text("StartUI/Crystals"));
        Assert.Equal("12", game.Text("StartUI/HighScore"));
        Assert.Equal("1", game.Text("StartUI/LevelPanel/Level"));
        Assert.Equal("5 / 20", game.Text("StartUI/LevelPanel/Progress"));
        Assert.True(game.Shows("button Confirm"));

        game.Do("click Swipe", "click Confirm");
        Assert.True(game.Shows("text StartUI/SwipeInstruction"));
        game = game.Restart();
        Assert.False(game.Shows("button Confirm"));
        Assert.True(SpinAceManager.GameEngine.SwipeControl);
    }

    [Fact]
    public void EveryPlayerSaveFieldSurvivesASaveAndALoad()
    {
        var game = Game.Start(1, Game.Prefs(("lastDay", DateTime.Now.Day.ToString())));
        var save = SpinAceManager.PlayerSave;
        // Integers get distinct values counting up from 2, so fields swapped on load would fail;
        // floats get 1.5, strings today's day number, except lastChestOpen, which gets "1000".
        int n = 2;
        foreach (var f in typeof(PlayerSave).GetFields())
        {
            if (f.FieldType == typeof(int)) f.SetValue(save, n++);
            else if (f.FieldType == typeof(float)) f.SetValue(save, 1.5f);
            else if (f.FieldType == typeof(string)) f.SetValue(save, f.Name == "lastChestOpen" ? "1000" : DateTime.Now.Day.ToString());
        }
        save.avatars.AddRange(new[] { 1, 2 });
        save.themes.Add(2);
        save.newItems.AddRange(new[] { 3, 1 });
        // Set after the loop, so newCount and level end at 2 and 1 whatever the loop gave them.
        save.newCount = 2;
        save.level = 1;
        SpinAceManager.SavePlayerData();
        game.Restart();

        var loaded = SpinAceManager.PlayerSave;
        foreach (var f in typeof(PlayerSave).GetFields())
            if (f.FieldType.IsValueType || f.FieldType == typeof(string)) Assert.True(Equals(f.GetValue(save), f.GetValue(loaded)), f.Name);
        Assert.Equal(save.avatars, loaded.avatars);
        Assert.Equal(save.themes, loaded.themes);
        Assert.Equal(save.newItems, loaded.newItems);
    }

    [Fact]
    public void ANewDayCountsAsAPlayDayAndIsSaved()
    {
        // "day before" is not today's day, so one frame raises playDays from 4 to 5, and a restart
        // must not count the day again.
        var game = Game.Start(1, Game.Prefs(("playDays", 4), ("lastDay", "day before")));
        game.scene.Frame();
        Assert.Equal(5, SpinAceManager.PlayerSave.playDays);

        game.Restart().scene.Frame();
        Assert.Equal(5, SpinAceManager.PlayerSave.playDays);
    }
}
