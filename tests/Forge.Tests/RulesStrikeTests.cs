/*
 * Applies outcomes to a sword directly through ForgeEconomy.Apply, using a balance, campaign and
 * sword from RulesKit, with each test starting from PlayerLoop.Reset. The first test follows grade
 * and value through success, hold, damage and great success. The second breaks a grade 5 sword
 * again and again: an armed ward, cornerstone, insurance and phoenix each turn one break aside in
 * turn before the sword finally breaks and the shard sets its value.
 */
using UnityEngine;
using Xunit;

public class RulesStrikeTests
{
    [Fact]
    public void EachOutcomeMovesGradeAndValue()
    {
        PlayerLoop.Reset();
        var b = RulesKit.Balance(); var c = RulesKit.Campaign();
        var s = RulesKit.Sword(b);
        ForgeEconomy.Apply(s, ForgeOutcome.Success, c, b, RulesKit.Never);
        // Success lifts grade 0 to 1 at 480, and damage then drops it back to 0 at 320.
        Assert.Equal((1, 480.0), (s.grade, s.value));
        ForgeEconomy.Apply(s, ForgeOutcome.Hold, c, b, RulesKit.Never);
        Assert.Equal(1, s.grade);
        ForgeEconomy.Apply(s, ForgeOutcome.Damage, c, b, RulesKit.Never);
        Assert.Equal((0, 320.0), (s.grade, s.value));
        // A great success jumps two grades and ends at 2.5 times the value before it.
        ForgeEconomy.Apply(s, ForgeOutcome.GreatSuccess, c, b, RulesKit.Never);
        // 320 × 2.5 = 800, at grade 0 + 2.
        Assert.Equal((2, 800.0), (s.grade, s.value));
        Assert.Equal(ForgeOutcome.GreatSuccess, s.lastOutcome);
        // Of the four outcomes, only the damage was counted as a damage event.
        Assert.Equal(1, c.damageEvents);
    }

    [Fact]
    public void GuardsTurnBreaksAsideUntilTheSwordBreaks()
    {
        PlayerLoop.Reset();
        var b = RulesKit.Balance(); var c = RulesKit.Campaign("cornerstone", "insurance", "phoenix", "shard");
        // A grade 5 sword, whose value with these relics refreshes to 2430, the peak the shard
        // uses at the end.
        var s = RulesKit.Sword(b, 5);
        ForgeEconomy.RefreshValue(s, c, b);
        Assert.Equal(2430, s.value);
        s.effects.wardArmed = true;
        // The armed ward absorbs the first break: it is recorded in procs and the grade stays 5.
        ForgeEconomy.Apply(s, ForgeOutcome.Break, c, b, RulesKit.Never);
        Assert.Contains(s.effects.procs, p => p.item == "ward");
        Assert.Equal(5, s.grade);
        // The second break is turned into a one-grade drop by the cornerstone, which records one
        // use.
        ForgeEconomy.Apply(s, ForgeOutcome.Break, c, b, RulesKit.Never);
        Assert.Equal((4, 1), (s.grade, s.effects.cornerstoneUses));
        // The third break drops one more grade and marks the campaign insured.
        ForgeEconomy.Apply(s, ForgeOutcome.Break, c, b, RulesKit.Never);
        Assert.Equal(3, s.grade);
        Assert.True(c.insured);
        // Phoenix keeps the sword at 60% of its value.
        ForgeEconomy.Apply(s, ForgeOutcome.Break, c, b, RulesKit.Never);
        Assert.False(s.broken);
        Assert.Equal(648, s.value);
        ForgeEconomy.Apply(s, ForgeOutcome.Break, c, b, RulesKit.Never);
        // The fifth break is no longer turned aside, and the campaign counts one broken sword.
        Assert.True(s.broken);
        Assert.Equal(1, c.brokenSwords);
        // The shard keeps 30% of the peak (2430).
        Assert.Equal(729, s.value);
    }
}
