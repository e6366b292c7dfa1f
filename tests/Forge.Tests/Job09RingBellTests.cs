using System.Linq;
using UnityEngine;
using Xunit;

// Job 9: the bell ends the day: the dragon collects, the tribute is judged, the payout counts into the wallet,
// a miss crosses a warning mark and is punished, and day 2 begins with new swords and the relic shop.
public class Job09RingBellTests
{
    [Fact]
    public void AShortTributeIsPaidOutWarnedPunishedAndTheNextDayOpensTheShop()
    {
        var room = JobDay.Begin(9);
        var offered = room.Swords[0];
        JobKit.Do("walk " + offered.name, "key e", "wait 1", "walk Tribute window", "key e", "wait 1", "walk Bell", "key e");
        Assert.True(JobKit.WaitFor(() => room.Campaign.settled, 5));
        Assert.False(offered.gameObject.activeSelf);                 // collected into the dragon's mouth
        JobKit.Do("wait 0.1");
        Assert.Contains("Day 1: 320 G offered of 1,500 G", JobKit.Do("screen"));
        Assert.Contains("The tribute falls short. Warning 1 of 3.", JobKit.Do("screen"));
        Assert.Equal(1, Object.FindFirstObjectByType<ForgeDragonWarningMarks>().WarningCount);
        Assert.True(JobKit.WaitFor(() => room.dragon.Gate.Broken, 3));   // the dragon bends the gate

        Assert.True(JobKit.WaitFor(() => room.Campaign.round == 2, 8));
        Assert.Equal(320, room.Campaign.wallet);
        Assert.Contains("+320 G", JobKit.Do("screen"));
        Assert.True(JobKit.WaitFor(() => !room.IssuingSwords && !room.Busy, 15));
        Assert.Equal(5, room.Swords.Count(s => s));                   // two kept from day 1, three new
        string world = JobKit.Do("world");
        Assert.Contains("Tribute meter required: Required 1,900 G", world);
        Assert.Contains("Shop slot 1 price: 1", world);
        Assert.Contains("Calendar date 15: START", world);          // day 1 keeps its label, days before are crossed
        Assert.Contains("Calendar cross 14: ×", world);
        Assert.DoesNotContain("Calendar cross 16", world);
    }
}
