/*
 * Moves a running day to round 7, lets one second of frames pass, and checks that the award
 * happens exactly once by counting log lines and comparing the Steam store count against a
 * baseline. It then restarts on the same data folder to check that the award persists. Offered
 * samples the campaign's offers repeatedly, so relic availability can be compared before and after
 * the award.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using Xunit;

// Job 20: reaching day 7 earns "day7" once; it persists, shows its popup, reaches the store stand-in,
// and its relic (Ghost Ledger) becomes offerable and known in the codex.
public class Job20AchievementTests
{
    [Fact]
    public void ReachingDaySevenEarnsTheAchievementOnceAndUnlocksItsRelic()
    {
        var room = JobDay.Begin(20);
        // The folder JobKit.Start set, reused by the restart below.
        string data = Environment.GetEnvironmentVariable("FORGE_DATA");
        var ledger = ForgeEconomy.Item("ghostledger");
        // Counting rather than flagging lets a duplicate award fail the equality check below.
        int logged = 0; Action<string> count = line => logged += line.Contains("achievement earned: day7") ? 1 : 0;
        UnityEngine.Debug.Logged += count;
        int stored = SteamUserStats.StoreCount;
        room.Campaign.round = 7;
        Assert.DoesNotContain("ghostledger", Offered(room.Campaign));
        Assert.False(ForgeCodex.KnownRelic(ledger));

        JobKit.Do("wait 1");
        UnityEngine.Debug.Logged -= count;
        Assert.Equal(1, logged);
        Assert.Single(JobKit.Do("screen").Split('\n'), line => line.Contains("Ghost Ledger · Achievement: Reach day 7 of a contract."));
        Assert.Contains("day7", SteamUserStats.Achieved);
        Assert.Equal(stored + 1, SteamUserStats.StoreCount);
        Assert.Contains("ghostledger", Offered(room.Campaign));
        Assert.True(ForgeCodex.KnownRelic(ledger));

        JobKit.Do("quit");
        JobKit.Start(20, data);
        JobKit.Do("wait 1");
        Assert.True(ForgeAchievements.Has("day7"));
    }

    // Every relic GenerateOffers deals over many draws.
    static HashSet<string> Offered(ForgeCampaign campaign)
    {
        // A fixed seed makes the 300 draws repeatable.
        var random = new Random(7); var ids = new HashSet<string>();
        for (int i = 0; i < 300; i++) { campaign.GenerateOffers(random.NextDouble); ids.UnionWith(campaign.offers.Select(o => o.id)); }
        return ids;
    }
}
