/*
 * Drives a resumed run through JobKit's scripted command strings to carry a restored sword from
 * the furnace to the anvil. It checks that E lifts the sword off the anvil and that right click
 * leaves it there. It then strikes until the sword breaks or reaches 40 strikes. Each loop pass
 * compares the sword's counters before and after one click and reads the world text board for the
 * value and outcome labels. Afterward it checks that the break paid the shard's share of the peak
 * into the tribute.
 */
using UnityEngine;
using Xunit;

// Job 6: blows at the anvil draw outcomes, build charge into a frenzy, and a break leaves scrap in the tribute.
public class Job06StrikeAnvilTests
{
    [Fact]
    public void BlowsBuildFrenzyAndABreakLeavesScrapInTheTribute()
    {
        // The run resumes with a rank 1 shard in the first relic slot, and the shard is what sets
        // the scrap value checked after the break.
        var room = SavedSwordRun.Resume(15, c => c.relics[0] = new ForgeRelic { id = "shard", rank = 1 });
        JobKit.Do("walk Restored sword 1", "key e", "wait 1", "walk Furnace", "key e", "wait 2.3", "walk Anvil", "key e", "wait 1");
        var sword = room.OnAnvil;
        Assert.Contains("Anvil tile 4 chance: ", JobKit.Do("world"));
        JobKit.Do("click", "wait 0.7", "key e", "wait 1");              // E leaves with the sword
        Assert.Same(sword, room.Held);
        JobKit.Do("walk Anvil", "key e", "wait 1", "rclick", "wait 1"); // right click leaves it on the anvil
        Assert.True(room.OnAnvil == sword && !room.player.working);
        JobKit.Do("walk Anvil", "key e", "wait 1");
        bool frenzy = false;
        // The 40-strike cap ends the loop if the sword never breaks, so the final assertion fails
        // instead of the test hanging.
        while (room.OnAnvil && sword.strikes < 40)
        {
            // The values are snapshotted before the click so the assertions below measure exactly
            // one blow.
            int charge = sword.effects.charge, strikes = sword.strikes;
            bool fever = room.InFever;
            JobKit.Do("click", "wait 0.7");
            Assert.Equal(strikes + 1, sword.strikes);
            frenzy |= room.InFever;
            if (sword.broken) break;
            // Charge is checked to rise by one only outside fever and below 10; during fever or at
            // the cap its change is not asserted.
            if (!fever && charge < 10) Assert.Equal(charge + 1, sword.effects.charge);
            string board = JobKit.Do("world");
            Assert.Contains($"Anvil value: +{sword.grade}   {ForgeEnhancementBalance.Money(sword.value)} G", board);
            Assert.Contains("Anvil result: " + ForgeEnhancementBalance.Label(sword.lastOutcome), board);
        }
        Assert.True(frenzy && sword.broken && sword.place == ForgeSword.Place.Tribute);
        Assert.Equal(ForgeEconomy.Round(sword.effects.peak * .3), sword.value);
        Assert.Equal(sword.value, room.delivered);
        Assert.Contains("Shard  +" + ForgeEnhancementBalance.Money(sword.value) + " G", JobKit.Do("screen"));
        Assert.Contains("Tribute meter offered: Offered " + ForgeEnhancementBalance.Money(sword.value) + " G", JobKit.Do("world"));
    }
}
