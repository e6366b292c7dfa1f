using Xunit;

// Job 8: a held sword laid in the tribute window counts toward the day; taking it back reverses the offering.
public class Job08OfferTributeTests
{
    [Fact]
    public void AnOfferedSwordLiesInAFreeRestAndTakingItBackReversesTheTotals()
    {
        var room = JobDay.Begin(8);
        var first = room.Swords[0];
        var second = room.Swords[1];
        JobKit.Do("walk " + first.name, "key e", "wait 1", "walk Tribute window", "key e", "wait 1");
        Assert.Equal(ForgeSword.Place.Tribute, first.place);
        Assert.Equal(first.value, room.delivered);
        Assert.Equal(2, room.ordersLeft);
        Assert.Contains("Swords offered: 1 · 320 G", JobKit.Do("screen"));
        Assert.Contains("Tribute meter offered: Offered 320 G", JobKit.Do("world"));

        JobKit.Do("walk " + second.name, "key e", "wait 1", "walk Tribute window", "key e", "wait 1");
        Assert.Equal(new[] { first, second }, room.Offered);
        Assert.NotEqual(first.transform.parent, second.transform.parent);
        Assert.Contains("Swords offered: 2 · 640 G", JobKit.Do("screen"));

        JobKit.Do("aim " + first.name, "key e", "wait 1");
        Assert.Same(first, room.Held);
        Assert.Equal(new[] { second }, room.Offered);
        Assert.Equal(second.value, room.delivered);
        Assert.Equal(2, room.ordersLeft);
        Assert.Contains("Tribute meter offered: Offered 320 G", JobKit.Do("world"));
    }
}

// A returning player (the opening already watched) skips it with P and takes the first free relic: day 1 begins.
static class JobDay
{
    public static ForgeRoom Begin(int seed)
    {
        JobKit.Start(seed);
        ForgeTutorialProgress.Complete();
        JobKit.Do("wait 3", "click 700 750");
        for (int i = 0; i < 30 && !JobKit.Room.TutorialActive; i++) JobKit.Do("click", "wait 0.5");
        JobKit.Do("key p", "wait 2", "aim Shop slot 1", "key e");
        var room = JobKit.Room;
        Assert.True(JobKit.WaitFor(() => !room.TutorialActive && room.Swords.Count == 3 && !room.IssuingSwords && !room.Busy, 15));
        return room;
    }
}
