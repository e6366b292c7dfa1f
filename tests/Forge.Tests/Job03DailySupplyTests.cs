/*
 * Two tests: one plays a missed day through the live room and measures how far the issued swords
 * land from the hatch across the floor; the other calls the campaign's round rules directly,
 * without a scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Job 3: each day the hatch feeds out the day's swords; after a missed tribute they are thrown, and supply relics
// add swords and grade.
public class Job03DailySupplyTests
{
    [Fact]
    public void AMissedDayThrowsTheNextSupplyWithItsRelicsSwordsAndGrade()
    {
        var room = JobDay.Begin(3);                             // day 1: three swords slide out calmly
        JobKit.Do("wait 2");
        // The farthest calm day-1 slide is the baseline that the thrown supply must beat by more
        // than one unit.
        float calm = room.Swords.Max(s => Distance(room, s));

        room.Campaign.relics[1] = new ForgeRelic { id = "supply", rank = 1 };
        room.Campaign.relics[2] = new ForgeRelic { id = "lifecontract", rank = 1 };
        JobKit.Do("walk Bell", "key e");                       // nothing offered: the day is missed
        Assert.True(JobKit.WaitFor(() => JobKit.Do("screen").Contains("Today's supply: 4 swords  ·  all arrive at +7"), 30));
        Assert.True(JobKit.WaitFor(() => room.Campaign.round == 2 && room.Swords.Count == 7 && !room.IssuingSwords, 30));
        JobKit.Do("wait 2");
        // The first three swords are day 1's, so skipping them leaves only the new supply.
        var issued = room.Swords.Skip(3).ToList();
        Assert.All(issued, s => Assert.Equal(7, s.grade));
        Assert.True(issued.Min(s => Distance(room, s)) > calm + 1);
    }

    [Fact]
    public void AfterAPaidDayBadgeRaisesEverySwordAndTestamentOnlyTheFirst()
    {
        var campaign = RulesKit.Campaign("badge", "testament", "supply");
        // Paying the full quota on round 4 makes the next supply one sword larger, with grade 3
        // for the first sword and grade 2 for every sword.
        campaign.round = 4; campaign.BeginRound(); campaign.roundOfferedGrade = 12;
        campaign.Settle(campaign.Quota, RulesKit.Never); campaign.NextRound();
        Assert.Equal((ForgeSlotsMod.DailySupply() + 1, 3, 2), (campaign.SwordSupply, campaign.supplyGrade, campaign.supplyAllGrade));
        // A day settled with nothing paid then clears both grade bonuses.
        campaign.Settle(0, RulesKit.Never); campaign.NextRound();
        Assert.Equal((0, 0), (campaign.supplyGrade, campaign.supplyAllGrade));
    }

    /// <summary>
    /// Projecting onto the floor plane drops height, so swords compare only by their spread from
    /// the hatch.
    /// </summary>
    static float Distance(ForgeRoom room, ForgeSword sword) =>
        Vector3.ProjectOnPlane(sword.transform.position - room.issuePoint.position, Vector3.up).magnitude;
}
