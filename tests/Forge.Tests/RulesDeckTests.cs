using UnityEngine;
using Xunit;

public class RulesDeckTests
{
    [Fact]
    public void FillDeckAddsTheOwnedRelicsTickets()
    {
        Assert.Equal(new double[] { 9, 2, 5, 12, 2 }, ForgeEconomy.Deck(RulesKit.Campaign()));
        Assert.Equal(new double[] { 7, 1, 3, 19, 4 }, ForgeEconomy.Deck(RulesKit.Campaign("rivet", "mallet", "file", "nail", "pin")));
        Assert.Equal(new double[] { 8, 5, 5, 5, 10 }, ForgeEconomy.Deck(RulesKit.Campaign("sicklehammer", "butterfingers")));
    }

    [Fact]
    public void ChancesSplitThousandWithTheGradesBreakRate()
    {
        // Grade 5 breaks 8% of the time; the rest follows the 2:5:12:2 deck, largest remainders first.
        Assert.Equal(new[] { 80, 88, 219, 526, 87 }, RulesKit.Shares(ForgeEconomy.Chances(5, RulesKit.Campaign())));
        // The start-screen deck: half Hold, half Success, and the empty slots are never drawn.
        var start = ForgeRoom.StartScreenChances;
        Assert.Equal(ForgeOutcome.Hold, start.Roll(0));
        Assert.Equal(ForgeOutcome.Hold, start.Roll(499));
        Assert.Equal(ForgeOutcome.Success, start.Roll(500));
        Assert.Equal(ForgeOutcome.Success, start.Roll(999));
    }

    [Fact]
    public void FeverAndPowderOverrideTheDeck()
    {
        PlayerLoop.Reset();
        var b = RulesKit.Balance(); var c = RulesKit.Campaign();
        var sword = RulesKit.Sword(b, 5);
        sword.effects.powderArmed = true;
        // Powder folds Break, Damage and Hold into Break and Success into Great success.
        Assert.Equal(new[] { 387, 0, 0, 0, 613 }, RulesKit.Shares(ForgeEconomy.Chances(sword, c)));
        // A full charge deals the fever deck, which ignores powder and never breaks.
        sword.effects.charge = 10;
        Assert.Equal(new[] { 0, 95, 238, 572, 95 }, RulesKit.Shares(ForgeEconomy.Chances(sword, c)));
    }
}
