using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The anvil board in the host scene: the deck's per-mille shares as percentages on the tiles, the sword's value,
// and an empty board without a sword.
public class AnvilTests
{
    [Fact]
    public void TheBoardShowsTheDeckAsPercentagesAndTheSwordsValue()
    {
        PlayerLoop.Reset();
        GPT6ForgeRoom room = null;
        SceneManager.RegisterScene(() => room = ForgeScene.Build());
        PlayerLoop.Step();
        var board = room.anvilDisplay;
        var sword = room.OnAnvil;                        // the start screen's sword
        board.SetStartScreen(false);
        sword.grade = 3; sword.value = 1234;

        var deck = new ForgeChances(new[] { 125, 75, 300, 400, 100 });
        board.Present(sword, deck, true);
        Assert.Equal(new[] { "12.5%", "7.5%", "30%", "40%", "10%" }, board.tiles.Select(t => t.chance.text));
        Assert.Equal("+3   " + ForgeEnhancementBalance.Money(1234) + " G", board.valueText.text);

        board.Present(null, deck, false);
        Assert.All(board.tiles, t => Assert.Equal("", t.chance.text));
        Assert.Equal("", board.valueText.text);
    }
}
