using System;
using UnityEngine;
using Xunit;

// A day-1 run saved with one cold sword on the floor; the start screen's first Success resumes it.
static class SavedSwordRun
{
    public static ForgeRoom Resume(int seed, Action<ForgeCampaign> setup = null)
    {
        var campaign = new ForgeCampaign { starterRelicState = 2 };
        campaign.BeginRound();
        setup?.Invoke(campaign);
        var sword = new ForgeSavedSword { serial = 1, active = true, position = new Vector3(0, .05f, -2.4f), rotation = Quaternion.identity, effects = new ForgeSwordEffects() };
        return JobKit.Resume(seed, new ForgeSavedRun { campaign = campaign, swords = { sword }, ordersLeft = 3 });
    }
}

// Job 5: a cold sword held at the furnace comes back heated about 2.2 s later.
public class Job05HeatSwordTests
{
    [Fact]
    public void TheFurnaceHeatsTheHeldSwordAndHandsItBack()
    {
        var room = SavedSwordRun.Resume(3);
        JobKit.Do("walk Restored sword 1", "key e", "wait 1");
        var sword = room.Held;
        Assert.False(sword.heated);
        JobKit.Do("walk Furnace", "key e", "wait 2");
        Assert.Null(room.Held);                                   // still in the furnace
        Assert.Equal(ForgeSword.Place.Heating, sword.place);
        JobKit.Do("wait 0.3");
        Assert.Same(sword, room.Held);
        Assert.True(sword.heated);
        Assert.Equal(1f, sword.ForgeHeat);
        JobKit.Do("walk Anvil", "key e", "wait 1");                // the anvil now takes it
        Assert.Same(sword, room.OnAnvil);
    }
}
