/*
 * Checks the flying itself: how obstacles and tunnels are laid, rolling the ship by swipe and
 * arrows, scoring with the speed and colour changes it brings, rotators turning ship and camera
 * and changing the theme, the grounded stage with its one-time tutorial, and the rules of the
 * obstacle plan. Tests without a save of their own start on a fresh one and accept the controls
 * choice with Confirm. Several read private state through GameScene.Get or reflection to check
 * values the HUD does not show.
 */
using System.Collections.Generic;
using System.Linq;
using SpinAce;
using UnityEngine;
using Xunit;

public class PlayTests
{
    [Fact]
    public void PlayLaysObstaclesAndTunnelsTheShipFliesAndTheHudShowsZero()
    {
        var game = Game.Start();
        // Obstacles are laid 1.5 units apart along z, starting at 1.5, and a tunnel sits at the
        // first of them.
        game.Do("click Confirm", "click Play");
        var start = Game.Player.tr.position;
        game.scene.Run(0.5f);

        Assert.Equal(GameState.Playing, SpinAceManager.GameState);
        Assert.True(Game.Player.tr.position.z > start.z + 0.4f);
        Assert.Equal("0", game.Text("PointsUI/Points"));
        Assert.Equal(new Vector3(0, 0, 1.5f), SpinAceManager.ObstacleManager.activeObstacles[0].transform.position);
        Assert.Equal(new Vector3(0, 0, 3f), SpinAceManager.ObstacleManager.activeObstacles[1].transform.position);
        Assert.Contains(game.scene.tunnels, t => t.transform.position == new Vector3(0, 0, 1.5f));
    }

    [Fact]
    public void SwipeAndArrowsRollTheShip()
    {
        var game = Game.Start();
        // A -100 swipe rolls the ship to about 30 degrees. Arrows, chosen through settings, roll
        // it to between 30 and 60 degrees while Left is held for 0.3 s.
        game.Do("click Swipe", "click Confirm", "click Play", "swipe -100");
        Assert.InRange(Game.Player.tr.eulerAngles.z, 25f, 35f);

        game.Do("click Pause", "click MainMenu", "click Settings", "click UseArrows", "click CloseSettings", "click Play", "hold Left", "wait 0.3", "release Left");
        Assert.InRange(Game.Player.tr.eulerAngles.z, 30f, 60f);
    }

    [Fact]
    public void SwipeAndArrowValuesAreReversedInTheGroundedStage()
    {
        // The save has swipe control on and the grounded tutorial already seen, so no pause
        // interrupts. With Grounded set directly, the same -100 swipe rolls the ship to about 330
        // degrees, the mirror of 30. A pressed arrow likewise gives a negative swipe value.
        var game = Game.Start(1, Game.Prefs(("tutorialGrounded", 1), ("swipeControl", 1), ("hasChosenControls", 1)));
        game.Do("click Play");
        SpinAceManager.GameMode = GameMode.Grounded;
        game.Do("swipe -100");
        Assert.InRange(Game.Player.tr.eulerAngles.z, 325f, 335f);

        SpinAceManager.Arrows.ArrowPressed(1);
        game.scene.Run(0.1f);
        Assert.True(SpinAceManager.Arrows.GetSwipeValue() < 0);
    }

    [Fact]
    public void PassingObstaclesScoresSpeedsUpBlendsColoursAndLaysTunnelsAhead()
    {
        var game = Game.Start();
        game.Do("click Confirm", "click Play");
        // Autopilot flies until six points. The speed multiplier, 1.3 plus 0.02 per point, reaches
        // 1.42, and the obstacle colour has moved off its first entry. Three distinct active
        // obstacles and more than two tunnels are laid ahead.
        game.Fly(20, () => SpinAceManager.GameEngine.Points >= 6 || Game.Player.lost);

        var engine = SpinAceManager.GameEngine;
        Assert.Equal(6, engine.Points);
        Assert.Equal("6", game.Text("PointsUI/Points"));
        Assert.Equal(6, engine.HighScore);
        Assert.Equal(1.3f + 6 * 0.02f, engine.SpeedMultiplier, 3);
        Assert.NotEqual(engine.colors[0], engine.currentObstacleColor);
        Assert.Equal(3, SpinAceManager.ObstacleManager.activeObstacles.Distinct().Count());
        Assert.True(GameScene.Get<List<GameObject>>(SpinAceManager.ObstacleManager, "activeTunnels").Count > 2);
    }

    [Fact]
    public void SpeedMultiplierIsCappedAt2Point7()
    {
        Game.Start();
        // Setting 3 reads back as 2.7, so the setter clamps the value.
        SpinAceManager.GameEngine.SpeedMultiplier = 3f;
        Assert.Equal(2.7f, SpinAceManager.GameEngine.SpeedMultiplier);
    }

    [Fact]
    public void SecondaryObstacleColourBlendsTowardTheNextEntry()
    {
        var game = Game.Start();
        game.Do("click Confirm", "click Play");
        var engine = SpinAceManager.GameEngine;
        // Eleven points put the colour at index 1, with colorT above 0 blending secondaryColors[1]
        // toward [2]. With the list cut to two entries, eleven more points reach index 2. The
        // blend then runs from entry 0 to entry 1 instead of past the end of the list.
        for (int i = 0; i < 11; i++) engine.Points++;
        float t = GameScene.Get<float>(engine, "colorT");

        Assert.Equal(1, GameScene.Get<int>(engine, "currentColorID"));
        Assert.True(t > 0);
        Assert.Equal(Color.Lerp(engine.secondaryColors[1], engine.secondaryColors[2], t), engine.currentObstacleSecondaryColor);

        engine.secondaryColors = engine.secondaryColors.Take(2).ToList();
        for (int i = 0; i < 11; i++) engine.Points++;
        Assert.Equal(2, GameScene.Get<int>(engine, "currentColorID"));
        Assert.Equal(Color.Lerp(engine.secondaryColors[0], engine.secondaryColors[1], GameScene.Get<float>(engine, "colorT")), engine.currentObstacleSecondaryColor);
    }

    /// <summary>
    /// Puts the first normal obstacle, a rotator, 0.2 units ahead of the ship and facing its
    /// heading. The ship is made immortal so the rotator cannot end the run. The helper sets the
    /// turn direction, with Normal as the mode after it, then runs 2.5 s to pass through.
    /// </summary>
    static void PassRotator(Session game, RotatorDirection direction)
    {
        var rotator = game.scene.normalObstacles[0].GetComponent<Rotator>();
        Game.Player.Immortal = true;
        rotator.transform.position = Game.Player.tr.position + Game.Player.tr.forward * 0.2f;
        rotator.transform.rotation = Quaternion.Euler(0, Game.Player.tr.eulerAngles.y, 0);
        rotator.direction = direction;
        rotator.nextGameMode = GameMode.Normal;
        rotator.active = true;
        game.scene.Run(2.5f);
    }

    [Fact]
    public void RotatorsTurnShipAndCameraAndEveryThirdChangesTheTheme()
    {
        var game = Game.Start();
        game.Do("click Confirm", "click Play");
        var camera = SpinAceManager.MainCamera.tr;
        var colorway = SpinAceManager.ThemeManager.Colorway;

        // Left turns the heading from 0 to 270, Right turns it back to 0, and a second Right turns
        // it to 90. The camera follows within 0.5 units. The theme holds after two rotators and
        // changes at the third, when the tunnels take a ColorwayForwardTunnel material.
        PassRotator(game, RotatorDirection.Left);
        Assert.Equal(270f, Game.Player.tr.eulerAngles.y, 1);
        Assert.Equal(270f, camera.eulerAngles.y, 1);
        PassRotator(game, RotatorDirection.Right);
        Assert.Equal(0f, Game.Player.tr.eulerAngles.y, 1);
        Assert.Same(colorway, SpinAceManager.ThemeManager.Colorway);
        PassRotator(game, RotatorDirection.Right);
        Assert.Equal(90f, Game.Player.tr.eulerAngles.y, 1);
        Assert.Equal(90f, camera.eulerAngles.y, 1);
        Assert.True(Vector3.Distance(camera.position, Game.Player.tr.position) < 0.5f);
        Assert.NotSame(colorway, SpinAceManager.ThemeManager.Colorway);
        Assert.StartsWith("ColorwayForwardTunnel", game.scene.tunnels[0].GetComponent<MeshRenderer>().sharedMaterial.name);
    }

    [Fact]
    public void GroundedStageShowsItsTutorialOnce()
    {
        var game = Game.Start();
        game.Do("click Confirm", "click Play");
        // Switching to Grounded pauses the game for its tutorial until TutorialOK is clicked.
        // After a restart on the same save, the tutorial stays hidden and play goes on.
        SpinAceManager.GameMode = GameMode.Grounded;
        game.scene.Frame();
        Assert.Equal(GameState.Paused, SpinAceManager.GameState);
        game.Do("click TutorialOK");
        Assert.Equal(GameState.Playing, SpinAceManager.GameState);

        game = game.Restart();
        game.Do("click Play");
        SpinAceManager.GameMode = GameMode.Grounded;
        game.scene.Frame();
        Assert.False(game.scene.tutorial.activeSelf);
        Assert.Equal(GameState.Playing, SpinAceManager.GameState);
    }

    [Fact]
    public void ObstaclePlanFollowsItsRules()
    {
        // For levels 1 and 3, the private CalculateObstacles plans 300 obstacles. The rotator
        // never comes first and sits only at every fifth place. From the tenth place on, such a
        // fifth place holds it whenever the one five before did not. No obstacle repeats either of
        // the two before it. Grounded mode appears only above level 2, and grounded places hold
        // only grounded obstacles or the rotator.
        foreach (var level in new[] { 1, 3 })
        {
            var game = Game.Start(level, Game.Prefs(("level", level)));
            game.Do("click Confirm", "click Play");
            var manager = SpinAceManager.ObstacleManager;
            typeof(ObstacleManager).GetMethod("CalculateObstacles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(manager, new object[] { 300 });
            var plan = GameScene.Get<List<GameObject>>(manager, "obstaclesAhead");
            var modes = GameScene.Get<List<GameMode>>(manager, "gameModesAhead");
            var rotator = game.scene.normalObstacles[0];

            Assert.NotEqual(rotator, plan[0]);
            for (int i = 0; i < plan.Count; i++)
            {
                if ((i + 1) % 5 != 0) Assert.NotEqual(rotator, plan[i]);
                if (i >= 9 && (i + 1) % 5 == 0 && plan[i - 5] != rotator) Assert.Equal(rotator, plan[i]);
                if (i >= 1) Assert.NotEqual(plan[i - 1], plan[i]);
                if (i >= 2) Assert.NotEqual(plan[i - 2], plan[i]);
            }
            Assert.Equal(level > 2, modes.Contains(GameMode.Grounded));
            Assert.All(plan.Where((o, i) => modes[i] == GameMode.Grounded && o != rotator), o => Assert.Contains(o, game.scene.groundedObstacles));
        }
    }
}
