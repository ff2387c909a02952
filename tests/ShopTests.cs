/*
 * Exercises the shop through its buttons: buying spends crystals and marks ownership, selecting
 * swaps the player's jet and persists across a restart, achievement items show their progress,
 * opening the shop clears the badge count, and a colour variant stays locked until its original is
 * owned.
 */
using System.Linq;
using SpinAce;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// Reads a named GameObject field of a shop item, to check which parts are shown.
    /// </summary>
    static GameObject Part(ItemsElement item, string field) => GameScene.Get<GameObject>(item, field);

    [Fact]
    public void ShopBuysSelectsAndShowsProgressAndClearsTheBadge()
    {
        var game = Game.Start(1, Game.Prefs(("crystals", 30), ("notificationAmount", 2), ("hasChosenControls", 1)));
        Assert.Equal("2", game.Text("StartUI/Shop/NotificationBadge/Count"));
        game.Do("click Play", "click Pause", "click MainMenu", "click Shop");
        Assert.Equal(0, SpinAceManager.PlayerSave.notificationAmount);
        // Only elements with a Name count, in the order they are found in the scene.
        Assert.Equal(new[] { "Jet", "Red Jet", "Blue Red Jet", "Gold Jet", "Sky", "Colorway" },
            Host.Objects.SelectMany(g => g.GetComponents<ItemsElement>()).Where(e => e.Name != null).Select(e => e.Name));

        var red = Game.ShopItem("Red Jet");
        // Red Jet costs 25: 30 crystals leave 5, which must show in the shop and later in the play
        // HUD.
        game.Click(red.Child("Buy"));
        Assert.Equal(5, SpinAceManager.PlayerSave.crystals);
        Assert.True(red.Owned);
        Assert.Equal("5", game.Text("ShopUI/Crystals"));

        game.Click(red.GetComponent<Button>());
        game.Do("click Select");
        Assert.Equal("Red Jet", SpinAceManager.Player.name);
        Assert.Equal(1, SpinAceManager.PlayerSave.selectedAvatar);
        Assert.True(Part(red, "selectedSprite").activeSelf);
        Assert.False(Part(Game.ShopItem("Jet"), "selectedSprite").activeSelf);

        game.Do("click CloseProgress");
        game.Click(Game.ShopItem("Gold Jet").GetComponent<Button>());
        // The one game started at the top of the test gives the 1 / 3 progress.
        Assert.Equal("Play 3 games", game.Text("ShopUI/AchievementProgress/Description"));
        Assert.Equal("1 / 3", game.Text("ShopUI/AchievementProgress/Progress"));

        game.Do("click CloseProgress", "click CloseShop", "click Play");
        Assert.Equal("5", game.Text("PointsUI/Crystals"));

        game.Restart();
        Assert.Equal("Red Jet", SpinAceManager.Player.name);
    }

    [Fact]
    public void BuyingWithTooFewCrystalsChangesNothing()
    {
        var game = Game.Start(1, Game.Prefs(("crystals", 20), ("hasChosenControls", 1)));
        game.Do("click Shop");
        // 20 crystals fall short of the 25 Red Jet takes, so crystals, ownership and avatars must
        // not change.
        game.Click(Game.ShopItem("Red Jet").Child("Buy"));

        Assert.Equal(20, SpinAceManager.PlayerSave.crystals);
        Assert.False(Game.ShopItem("Red Jet").Owned);
        Assert.DoesNotContain(1, SpinAceManager.PlayerSave.avatars);
    }

    [Fact]
    public void AColourVariantCannotBeBoughtBeforeItsOriginalAndCanAfterIt()
    {
        var game = Game.Start(1, Game.Prefs(("crystals", 100), ("hasChosenControls", 1)));
        game.Do("click Shop");
        var variant = Game.ShopItem("Blue Red Jet");

        Assert.False(Part(variant, "buyButton").activeSelf);
        Assert.True(Part(variant, "unavailableLabel").activeSelf);

        game.Click(Game.ShopItem("Red Jet").Child("Buy"));
        game.Do("click CloseShop", "click Shop");
        // Once the original is owned and the shop reopened, the variant must show its buy button
        // instead of the unavailable label.
        Assert.True(Part(variant, "buyButton").activeSelf);
        Assert.False(Part(variant, "unavailableLabel").activeSelf);
    }
}
