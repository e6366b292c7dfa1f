using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// A saved run resumed from the start screen (its first Success), optionally with cold swords lying on the floor.
static class StationRun
{
    public static ForgeRoom Resume(ForgeCampaign campaign, params Vector3[] floorSwords)
    {
        var run = new ForgeSavedRun { campaign = campaign, ordersLeft = 3 };
        for (int i = 0; i < floorSwords.Length; i++)
            run.swords.Add(new ForgeSavedSword { serial = i + 1, active = true, place = ForgeSword.Place.Floor, position = floorSwords[i],
                rotation = Quaternion.Euler(90, 90, 0), value = 320, effects = new ForgeSwordEffects() });
        return JobKit.Resume(1, run);
    }
}

// Job 4: a floor sword goes to the hand (its label shows), to a resting floor pose on a right click, and onto
// and off a rack hook.
public class Job04CarryRackTests
{
    [Fact]
    public void ASwordIsCarriedDroppedToTheFloorAndRackedAndTakenBack()
    {
        var room = StationRun.Resume(new ForgeCampaign { starterRelicState = 2 }, new Vector3(0, .05f, -2.4f));
        var sword = room.Swords.Single();
        JobKit.Do("walk Restored sword 1", "key e", "wait 1");
        Assert.Same(sword, room.Held);
        Assert.Same(room.carrySocket, sword.transform.parent);
        Assert.Contains(sword.DisplayLabel, JobKit.Do("screen"));

        JobKit.Do("look 0 250", "rclick", "wait 1.5");
        Assert.Null(room.Held);
        Assert.Equal(ForgeSword.Place.Floor, sword.place);
        Assert.InRange(sword.transform.position.y, 0, .2f);
        Assert.Equal(Vector3.zero, sword.body.linearVelocity);

        JobKit.Do("walk Restored sword 1", "key e", "wait 1", "walk Rack slot 4", "key e", "wait 1");
        Assert.Same(sword, room.rackSlots[3].sword);
        Assert.Equal(ForgeSword.Place.Rack, sword.place);
        Assert.Contains("Rack slot 4 label: " + sword.DisplayLabel, JobKit.Do("world"));
        JobKit.Do("key e", "wait 1");
        Assert.Same(sword, room.Held);
        Assert.Null(room.rackSlots[3].sword);
        Assert.DoesNotContain("Rack slot 4 label", JobKit.Do("world"));
    }
}
