/*
 * Checks saved progress: a play-count achievement granting avatar 3 with its panel, popup and
 * badges, that the grant happens once and survives restarts, and that points fill the level bar
 * and raise the level against growing goals. PlayAndLeave plays one game to a crash and returns
 * home, adding one started game.
 */
using System.Linq;
using SpinAce;
using UnityEngine;
using Xunit;

public class ProgressTests
{
    static void PlayAndLeave(Session game)
    {
        game.Do("click Play");
        game.CrashIntoNextObstacle();
        game.scene.Run(0.6f);
        game.Do("click NoThanks", "click Home");
    }

    [Fact]
    public void AchievementOfThreeGamesUnlocksTheGoldJetWithNoticeBadgeAndPopup()
    {
        var game = Game.Start(1, Game.Prefs(("hasChosenControls", 1)));
        PlayAndLeave(game);
        PlayAndLeave(game);
        Assert.DoesNotContain(3, SpinAceManager.PlayerSave.avatars);
        // The third Play brings the count to 3, so the avatar must be granted at game start, with
        // the achievement panel first and the skins popup two seconds later.
        game.Do("click Play");

        Assert.Contains(3, SpinAceManager.PlayerSave.avatars);
        Assert.True(game.Shows("panel NewAchievement"));
        game.scene.Run(2f);
        Assert.True(game.Shows("panel NewSkinsPopup"));
        Assert.Equal("Play 3 games", game.Text("NewSkinsPopup/Goal"));
        game.Do("click ClosePopup", "click Pause", "click MainMenu");
        Assert.Equal("1", game.Text("StartUI/Shop/NotificationBadge/Count"));
        game.Do("click Shop");
        game.scene.Frame();
        Assert.True(GameScene.Get<GameObject>(Game.ShopItem("Gold Jet"), "newSprite").activeSelf);
    }

    [Fact]
    public void AnAchievementGrantsItsAvatarOnce()
    {
        var game = Game.Start(1, Game.Prefs(("hasChosenControls", 1)));
        // Pushing the count past 3 again, before and after a restart, must leave one copy of
        // avatar 3, one notification and one new item.
        StatisticsRepository.Instance.PlayGames = 3;
        StatisticsRepository.Instance.PlayGames = 4;
        game = game.Restart();
        StatisticsRepository.Instance.PlayGames = 5;

        Assert.Equal(1, SpinAceManager.PlayerSave.avatars.Count(id => id == 3));
        Assert.Equal(1, SpinAceManager.PlayerSave.notificationAmount);
        Assert.Equal(new[] { 3 }, SpinAceManager.PlayerSave.newItems);
    }

    [Fact]
    public void NewItemBadgesSurviveTwoRestarts()
    {
        var game = Game.Start(1, Game.Prefs(("hasChosenControls", 1)));
        StatisticsRepository.Instance.PlayGames = 3;
        game = game.Restart();
        game.Do("click Shop");
        // Opening a different item and saving must not clear the new mark on avatar 3.
        game.Click(Game.ShopItem("Jet").GetComponent<UnityEngine.UI.Button>());
        SpinAceManager.SavePlayerData();
        game.Restart();

        Assert.Equal(new[] { 3 }, SpinAceManager.PlayerSave.newItems);
    }

    [Fact]
    public void PointsFillTheLevelBarAndPassingTheGoalLevelsUp()
    {
        // 19 of a 20-point goal fills the bar to 0.95; one more point reaches 20 and must raise
        // the level to 2.
        var game = Game.Start(1, Game.Prefs(("hasChosenControls", 1), ("totalPoints", 19), ("level", 1)));
        Assert.Equal("19 / 20", game.Text("StartUI/LevelPanel/Progress"));
        Assert.Equal(0.95f, game.scene.startPanel.transform.Find("LevelPanel").Find("Fill").GetComponent<UnityEngine.UI.Image>().fillAmount, 3);

        game.Do("click Play");
        game.Fly(5, () => SpinAceManager.GameEngine.Points >= 1);
        Assert.Equal(2, SpinAceManager.PlayerSave.level);
        Assert.True(game.Shows("panel LevelUp"));
    }

    [Fact]
    public void LevelGoalsGrowWithTheLevel()
    {
        // At level 3 the goals are 60 and 120, so 90 points sit halfway: (90 - 60) / (120 - 60) =
        // 0.5.
        Game.Start(1, Game.Prefs(("level", 3), ("totalPoints", 90)));
        var levels = LevelProgressionManager.Instance;

        Assert.Equal(120, levels.CurrentGoal);
        Assert.Equal(60, levels.PreviousGoal);
        Assert.Equal(0.5f, levels.GoalNormalized, 3);
    }
}
