using SpinAce;
using Xunit;

public class PlayTests
{
    [Fact]
    public void PlayStartsARunTheShipFliesAndTheHudShowsZero()
    {
        var game = Game.Start();
        game.Do("click Confirm", "click Play");
        var start = Game.Player.tr.position;
        game.scene.Run(0.5f);

        Assert.Equal(GameState.Playing, SpinAceManager.GameState);
        Assert.True(Game.Player.tr.position.z > start.z + 0.4f);
        Assert.Equal("0", game.Text("PointsUI/Points"));
        Assert.Equal(2, SpinAceManager.ObstacleManager.activeObstacles.Count);
    }
}
