/*
 * Drives the game from a save of its own through a crash into an obstacle and checks what follows:
 * the delayed lose panel with its second-chance countdown, paying crystals or watching an ad to
 * resume, the final screen with score and record, and the point taken back after a crash. Each
 * test builds its session through CrashedGame or Game.Start, so each run begins on a save written
 * by Game.Prefs with the controls already chosen. The tests then move time forward with scene.Run
 * or Frame and read the interface back through Text, Shows and Snapshot.
 */
using SpinAce;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class LoseTests
{
    /// <summary>
    /// Starts a run on a save holding the given crystals. When scoreFirst is set, it flies until
    /// one point is scored, so the final screen has a score above zero. It then steers 90 degrees
    /// off the gap, so the ship hits the next obstacle. The returned session stands just after the
    /// crash, before the lose panel appears.
    /// </summary>
    static Session CrashedGame(int crystals, bool scoreFirst = false)
    {
        var game = Game.Start(1, Game.Prefs(("hasChosenControls", 1), ("crystals", crystals)));
        game.Do("click Play");
        if (scoreFirst) game.Fly(5, () => SpinAceManager.GameEngine.Points >= 1);
        game.CrashIntoNextObstacle();
        return game;
    }

    [Fact]
    public void ACrashOffersASecondChanceThatResumesAtTheCheckpointAfterACountdown()
    {
        var game = CrashedGame(25);
        // At 0.4 s after the crash the lose panel is still hidden. By 0.6 s it shows a countdown
        // of 5, and one second more brings that countdown to 4.
        game.scene.Run(0.4f);
        Assert.False(game.Shows("panel LoseUI"));
        game.scene.Run(0.2f);
        Assert.Equal("5", game.Text("LoseUI/SecondChance/Countdown"));
        game.scene.Run(1f);
        Assert.Equal("4", game.Text("LoseUI/SecondChance/Countdown"));

        // Paying takes 10 crystals, from 25 down to 15. It puts the ship 0.6 units before the
        // first active obstacle and starts a 3-second countdown, during which the game stays
        // Paused. The game plays again once that countdown ends.
        game.Do("click PayCrystals");
        Assert.Equal(15, SpinAceManager.PlayerSave.crystals);
        Assert.Equal("3", game.Text("PointsUI/Countdown"));
        Assert.Equal(SpinAceManager.ObstacleManager.activeObstacles[0].transform.position - new Vector3(0, 0, 0.6f), Game.Player.tr.position);
        game.scene.Run(1.1f);
        Assert.Equal("2", game.Text("PointsUI/Countdown"));
        Assert.Equal(GameState.Paused, SpinAceManager.GameState);
        game.scene.Run(2f);
        Assert.Equal(GameState.Playing, SpinAceManager.GameState);
        Assert.False(Game.Player.lost);

        // A second crash in the same run shows no PayCrystals button. The final score is 0 because
        // this run never scored, and Retry starts play again.
        game.CrashIntoNextObstacle();
        game.scene.Run(0.6f);
        Assert.Equal(GameState.Lost, SpinAceManager.GameState);
        Assert.False(game.Shows("button PayCrystals"));
        Assert.Equal("0", game.Text("LoseUI/Final/Score"));
        game.Do("click Retry");
        Assert.Equal(GameState.Playing, SpinAceManager.GameState);
    }

    [Fact]
    public void AWatchedAdResumesTheRunAndCrystalsMustCoverThePrice()
    {
        // With 9 crystals the 10-crystal price cannot be met, so the button is greyed. Watching
        // the ad still resumes the run after one frame, with no crystals spent and no ad left
        // playing.
        var game = CrashedGame(9);
        game.scene.Run(0.6f);
        Assert.Equal(" \"10 crystals\" (greyed)", " " + game.Snapshot()["button PayCrystals"]);
        game.Do("click WatchAd");
        game.scene.Frame();
        Assert.Equal("3", game.Text("PointsUI/Countdown"));
        Assert.False(SpinAceManager.UIManager.isAdPlaying);
        Assert.Equal(9, SpinAceManager.PlayerSave.crystals);
    }

    [Fact]
    public void AFailedAdShowsTheErrorWindowAndASkippedOneNothing()
    {
        // Advertisement.testResult and testReady choose how the ad ends. A skipped ad leaves the
        // lose panel as it was, with no countdown and the second chance unused. A failed one opens
        // the AdError window, which AdErrorOK closes. An ad that is not ready opens that window at
        // once, with no frame passing.
        var game = CrashedGame(0);
        game.scene.Run(0.6f);
        Advertisement.testResult = ShowResult.Skipped;
        game.Do("click WatchAd");
        game.scene.Frame();
        Assert.False(game.Shows("panel AdError"));
        Assert.False(game.Shows("text PointsUI/Countdown"));
        Assert.False(SpinAceManager.GameEngine.secondChanceUsed);

        game = CrashedGame(0);
        game.scene.Run(0.6f);
        Advertisement.testResult = ShowResult.Failed;
        game.Do("click WatchAd");
        game.scene.Frame();
        Assert.True(game.Shows("panel AdError"));
        game.Do("click AdErrorOK");
        Assert.False(game.Shows("panel AdError"));

        game = CrashedGame(0);
        game.scene.Run(0.6f);
        Advertisement.testReady = false;
        game.Do("click WatchAd");
        Assert.True(game.Shows("panel AdError"));
    }

    [Fact]
    public void TheCountdownRunningOutOrNoThanksGivesTheFinalScreenWithTheRecord()
    {
        // The first 0.6 s brings up the panel, and 5.2 s more runs past the 5-second countdown, so
        // the run ends on its own. The single point scored first becomes the high score and is
        // shown as a new record.
        var game = CrashedGame(0, true);
        game.scene.Run(0.6f + 5.2f);
        Assert.Equal(GameState.Lost, SpinAceManager.GameState);
        Assert.Equal("1", game.Text("LoseUI/Final/Score"));
        Assert.Equal("High Score: 1", game.Text("LoseUI/Final/HighScore"));
        Assert.Equal("New record!", game.Text("LoseUI/Final/NewHighScore"));

        game.Do("click Retry");
        game.CrashIntoNextObstacle();
        game.scene.Run(0.6f);
        // NoThanks ends the second run at once. Its 0 points do not beat the record, so no New
        // record line shows. Home returns to the start screen, which keeps the high score of 1.
        game.Do("click NoThanks");
        Assert.Equal(GameState.Lost, SpinAceManager.GameState);
        Assert.False(game.Shows("text LoseUI/Final/NewHighScore"));
        game.Do("click Home");
        Assert.Equal(GameState.Waiting, SpinAceManager.GameState);
        Assert.Equal("1", game.Text("StartUI/HighScore"));
    }

    [Fact]
    public void TheSecondChanceIsOfferedOncePerRunAndResumesAtThatRunsOwnCheckpoint()
    {
        // Flies until the obstacle just before the next one is a rotator turning up or down, then
        // crashes, so returnToRotator is set for that run. After NoThanks and Retry, the new run
        // must offer the second chance again. The ad must then resume 0.6 units before that run's
        // first active obstacle.
        var game = Game.Start(1, Game.Prefs(("hasChosenControls", 1)));
        game.Do("click Play");
        game.Fly(60, () =>
        {
            // nextObstacleID is private, so it is read by reflection. The obstacle at index next -
            // 1 is the one just before the ship's next obstacle.
            int next = GameScene.Get<int>(Game.Player, "nextObstacleID");
            var rotator = next > 0 ? SpinAceManager.ObstacleManager.activeObstacles[next - 1].GetComponent<Rotator>() : null;
            return rotator && (rotator.direction == RotatorDirection.Up || rotator.direction == RotatorDirection.Down);
        });
        game.CrashIntoNextObstacle();
        game.scene.Run(0.6f);
        Assert.NotNull(SpinAceManager.ObstacleManager.returnToRotator);
        game.Do("click NoThanks");

        game.Do("click Retry");
        game.CrashIntoNextObstacle();
        game.scene.Run(0.6f);
        Assert.True(game.Shows("button WatchAd"));
        game.Do("click WatchAd");
        game.scene.Frame();
        Assert.Equal(SpinAceManager.ObstacleManager.activeObstacles[0].transform.position - new Vector3(0, 0, 0.6f), Game.Player.tr.position);
        game.Fly(3.5f);
        Assert.Equal(GameState.Playing, SpinAceManager.GameState);
    }

    [Fact]
    public void CrashingIntoAnObstacleAlreadyCountedTakesThePointBack()
    {
        var game = Game.Start(1, Game.Prefs(("hasChosenControls", 1)));
        game.Do("click Play");
        game.Fly(5, () => SpinAceManager.GameEngine.Points >= 1);
        // After one point is scored, the ship is placed 0.3 units before the obstacle already
        // counted and turned 90 degrees off its gap, so it hits that obstacle. Losing that point
        // brings Points back to 0, and the high score stays at 0.
        var passed = SpinAceManager.ObstacleManager.activeObstacles[0].transform;
        Game.Player.tr.position = passed.position - passed.forward * 0.3f;
        Game.Player.tr.rotation = Quaternion.Euler(0, 0, passed.eulerAngles.z + 90);
        game.scene.Run(0.4f);

        Assert.True(Game.Player.lost);
        Assert.Equal(0, SpinAceManager.GameEngine.Points);
        Assert.Equal(0, SpinAceManager.GameEngine.HighScore);
    }
}
