using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The anvil board in the host scene: the deck's per-mille shares as whole or one-decimal percentages on the tiles,
// and an empty board without a sword.
public class AnvilTests
{
    [Fact]
    public void TheBoardShowsTheDeckAsPercentagesAndEmptiesWithoutASword()
    {
        PlayerLoop.Reset();
        ForgeRoom room = null;
        SceneManager.RegisterScene(() => room = ForgeScene.Build());
        PlayerLoop.Step();
        var board = room.anvilDisplay;
        board.SetStartScreen(false);

        var deck = new ForgeChances(new[] { 125, 75, 300, 400, 100 });
        board.Present(room.OnAnvil, deck, true);         // the start screen's sword
        Assert.Equal(new[] { "12.5%", "7.5%", "30%", "40%", "10%" }, board.tiles.Select(t => t.chance.text));

        board.Present(null, deck, false);
        Assert.All(board.tiles, t => Assert.Equal("", t.chance.text));
        Assert.Equal("", board.valueText.text);
    }
}
