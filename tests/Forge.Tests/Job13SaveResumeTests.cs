using System.IO;
using UnityEngine;
using Xunit;

// Job 13: a run played, quit and started again resumes as it was; a damaged slot is protected and another picked.
public class Job13SaveResumeTests
{
    // Strikes in from the start screen and plays the opening through (yes, first free relic).
    internal static ForgeRoom StrikeIn()
    {
        var room = JobKit.Room;
        for (int frame = 0; (room.StartScreenActive || room.TutorialActive || room.Busy) && frame < 60 * 240; frame++)
        {
            var tutorial = room.OpeningTutorial;
            if (room.StartScreenActive) JobKit.Do("click", "wait 1");
            else if (tutorial && tutorial.Choosing && tutorial.Ready) JobKit.Do("key a", "key space");
            else if (tutorial && tutorial.SelectingRelic) JobKit.Do("aim Shop slot 1", "key e");
            else if (tutorial && tutorial.Ready) JobKit.Do("click"); else PlayerLoop.Step();
        }
        JobKit.Do("wait 1");
        return room;
    }

    [Fact]
    public void QuitAndRestartResumesTheRunAndADamagedSlotIsProtected()
    {
        string data = JobKit.Start(2);
        JobKit.Do("wait 3", "click 700 750");
        StrikeIn();
        JobKit.Do("walk Round sword 2", "key e", "wait 1", "walk Rack slot 1", "key e", "wait 1.5", "walk Round sword 1", "key e", "wait 1", "quit");
        var saved = ForgeSaveStore.Read<ForgeSavedRun>("run");
        JobKit.Start(2, data);
        JobKit.Do("wait 3");
        var room = StrikeIn();
        Assert.Equal(saved.random, Random.state);
        Assert.Equal(saved.campaign.relics[0].id, room.Campaign.relics[0].id);
        Assert.Equal(3, room.Swords.Count);
        Assert.Equal(ForgeSword.Place.Held, room.Held.place);
        Assert.Contains("Rack slot 1 label: ", JobKit.Do("world"));
        JobKit.Do("quit");
        File.WriteAllText(Path.Combine(data, "Save", "run.json"), "{");
        File.WriteAllText(Path.Combine(data, "Save", "run.json.previous"), "{");
        JobKit.Start(2, data);
        JobKit.Do("wait 3", "click");                         // a protected slot opens the Saves page
        Assert.Contains("Unreadable save (protected)", JobKit.Do("screen"));
        JobKit.Do("click 1280 593");                          // Slot 2: Select
        Assert.Equal("run2", JobKit.Room.RunDocument);
        StrikeIn();
        Assert.True(ForgeSaveStore.Read<ForgeSavedRun>("run2").active);
        ForgeSaveStore.AllowExplicitReset("run");             // the protection lasts a session: the next test is a new one
    }

    [Fact]
    public void AFailedStartShowsTheRecoveryPanelAndRetryReturnsToTheStartScreen()
    {
        JobKit.Start(1);
        JobKit.Do("wait 3", "click 700 750", "click");       // seed 1: the first blow is a Success
        JobKit.Room.anvilDisplay = null;                      // the transition fails as it hands the anvil back
        Assert.True(JobKit.WaitFor(() => JobKit.Room.StartRecoveryRequired, 3));
        Assert.Contains("The saved run could not be started.", JobKit.Do("screen"));
        JobKit.Do("click 636 684");                           // Retry
        Assert.True(JobKit.WaitFor(() => JobKit.Room && JobKit.Room.StartScreenActive && !JobKit.Room.StartRecoveryRequired, 1));
    }
}
