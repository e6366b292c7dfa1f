/*
 * Checks the campaign's round rules without a scene. Settle judges a tribute against the round's
 * quota and counts wins or misses, and NextRound advances only once the payout is no longer
 * pending. The dragonpardon relic forgives a third miss once, and clearing the deadline round lets
 * play continue in endless mode.
 */
using Xunit;

public class RulesRoundTests
{
    /// <summary>
    /// Builds a campaign with the given relics, sets the round and calls BeginRound; the miss count
    /// is assigned afterward so it holds whatever BeginRound does.
    /// </summary>
    static ForgeCampaign Day(int round, int missed = 0, params string[] relics)
    {
        var c = RulesKit.Campaign(relics);
        c.round = round; c.BeginRound(); c.missedTributes = missed;
        return c;
    }

    [Fact]
    public void SettleJudgesTheTributeAgainstTheQuota()
    {
        var paid = Day(1);
        Assert.Equal(1500, paid.Quota);
        // 1500 equals the quota exactly and counts as paid, while 1499 below is a miss.
        Assert.True(paid.Settle(1500, RulesKit.Never));
        Assert.True(paid.won);
        Assert.Equal((1, 0, 1500.0), (paid.successfulTributes, paid.missedTributes, paid.wallet));
        Assert.True(paid.NextRound());
        Assert.Equal(2, paid.round);

        var missed = Day(1);
        missed.Settle(1499, RulesKit.Never);
        Assert.False(missed.won || missed.finished);
        Assert.Equal(1, missed.missedTributes);

        var deferred = Day(1);
        deferred.Settle(1500, RulesKit.Never, deferPayout: true);
        Assert.False(deferred.NextRound());               // refused while the payout is pending
    }

    [Fact]
    public void DragonpardonForgivesTheThirdMissOnce()
    {
        // Round 4 with two misses already recorded, so a zero tribute would be the third.
        var c = Day(4, 2, "dragonpardon");
        c.Settle(0, RulesKit.Never);
        Assert.False(c.finished);
        Assert.True(c.pardonTriggered);
        Assert.Equal(2, c.missedTributes);
        // Triggering the pardon uses up the relic, leaving its rank at 0.
        Assert.Equal(0, c.Rank("dragonpardon"));
    }

    [Fact]
    public void TheDeadlineClearsTheContractAndPlayMayContinue()
    {
        // Round 21 is the deadline here: paying its quota finishes the campaign with the contract
        // cleared.
        var clear = Day(21);
        clear.Settle(clear.Quota, RulesKit.Never);
        Assert.True(clear.finished && clear.won && clear.contractCleared);
        Assert.True(clear.ContinueContract());
        Assert.Equal(22, clear.round);
        Assert.True(clear.endless);
    }
}
