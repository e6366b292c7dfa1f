using System;
using System.IO;
using UnityEngine;
using Xunit;

// Job 12: settling day 21 clears the contract (result, record, finish); a third miss loses it.
public class Job12ContractEndTests
{
    [Fact]
    public void Day21ClearsAndFinishesWhileAThirdMissLosesTheRun()
    {
        var room = Resume(21, 0);
        JobKit.Do("walk Restored sword 1", "key e", "wait 1", "walk Tribute window", "key e", "wait 1", "walk Bell", "key e");
        Assert.True(JobKit.WaitFor(() => room.dragon.ResultVisible, 15));
        string screen = JobKit.Do("wait 0.1", "screen");
        Assert.Contains("Contract cleared", screen);
        Assert.Contains("Days served: 21", screen);
        JobKit.Do("click 1135 638", "wait 0.5");                       // Finish the contract
        Assert.Equal(1, ForgeSaveStore.Read<ForgeContractHistory>("contracts").clears);
        Assert.False(ForgeSaveStore.Read<ForgeSavedRun>("run").active);
        Assert.True(JobKit.Room.StartScreenActive);

        room = Resume(5, 2);
        JobKit.Do("walk Bell", "key e");                                   // nothing offered: the third miss
        Assert.True(JobKit.WaitFor(() => room.dragon.TailDeath.FreeMovement, 15));
        Assert.False(ForgeSaveStore.Read<ForgeSavedRun>("run").active);
        Assert.Contains("Contract lost", JobKit.Do("screen"));
        var before = room.player.transform.position;
        JobKit.Do("hold s 1");
        Assert.True(Vector3.Distance(before, room.player.transform.position) > .5f);
    }

    // A run saved on the given day with a grade-20 sword on the floor, resumed from the start screen.
    static ForgeRoom Resume(int round, int missed)
    {
        var campaign = new ForgeCampaign { round = round, starterRelicState = 2, missedTributes = missed };
        campaign.BeginRound();
        var sword = new ForgeSavedSword { serial = 1, grade = 20, active = true, position = new Vector3(0, .05f, -2.4f), rotation = Quaternion.identity, effects = new() };
        return JobKit.Resume(12, new ForgeSavedRun { campaign = campaign, swords = { sword } });
    }
}
