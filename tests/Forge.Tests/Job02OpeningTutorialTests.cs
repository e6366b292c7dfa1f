/*
 * Plays a new player's whole opening tutorial through JobKit's scripted input, one PlayerLoop
 * frame at a time, and records each stage change along with the checkpoint saved at that moment.
 * It then checks the stations visited, the line the choices led to, the saved checkpoints, the
 * relic on the shelf, three swords and that skipping is allowed afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Job 2: a new player's opening, played with clicks, A + space and the free relic taken at the machine.
public class Job02OpeningTutorialTests
{
    [Fact]
    public void AFullOpeningTypesLinesVisitsStationsSavesCheckpointsGivesARelicAndIssuesSwords()
    {
        JobKit.Start(1);
        JobKit.Do("wait 3", "click 700 750");                 // privacy page: No
        // This allows at most 30 clicks, each followed by half a second; if the tutorial has not
        // started by then, the assertions below fail.
        for (int i = 0; i < 30 && !JobKit.Room.TutorialActive; i++) JobKit.Do("click", "wait 0.5");
        var tutorial = JobKit.Room.OpeningTutorial;
        Assert.False(tutorial.CanSkip);
        var stages = new List<string>(); var checkpoints = new List<int>();
        // A stage change with no readable saved run records checkpoint 0.
        tutorial.StageChanged += stage => { stages.Add(stage); checkpoints.Add(ForgeSaveStore.Read<ForgeSavedRun>(JobKit.Room.RunDocument)?.openingCheckpoint ?? 0); };
        bool typing = false;
        // The cap is 14400 frames, which is four minutes of game time at 1/60 s per frame.
        for (int frame = 0; tutorial.Active && frame < 60 * 240; frame++)
        {
            // This turns true once any frame shows a line only partly revealed, which proves that
            // lines are typed out rather than shown whole.
            typing |= tutorial.VisibleCharacters > 0 && tutorial.VisibleCharacters < tutorial.CurrentLine.Length;
            // Choices are checked before plain Ready, so they are answered with A and space
            // instead of being clicked past. The asserts below expect this to lead to
            // Line/yes_threat and never to Line/no_once.
            if (tutorial.Choosing && tutorial.Ready) JobKit.Do("key a", "key space");
            else if (tutorial.SelectingRelic) JobKit.Do("aim Shop slot 1", "key e");
            else if (tutorial.Ready) JobKit.Do("click");
            else PlayerLoop.Step();
        }
        Assert.Equal("Complete", tutorial.Stage);
        Assert.True(typing);
        foreach (var station in new[] { "Furnace", "Anvil", "Tickets", "Tribute", "Quota", "Bell", "Rack", "Vending", "Calendar" })
            Assert.Contains("Camera/" + station, stages);
        Assert.Contains("Line/yes_threat", stages);
        Assert.DoesNotContain("Line/no_once", stages);
        Assert.Contains(1, checkpoints);
        Assert.Contains(2, checkpoints);
        Assert.Contains("Shelf slot 1 relic: ", JobKit.Do("world"));
        Assert.True(JobKit.WaitFor(() => JobKit.Room.Swords.Count == 3, 5));
        Assert.True(ForgeTutorialProgress.CanSkip);
    }

    [Fact]
    public void TheStarterChoiceGoesOnWhenAShopSlotIsEmpty()
    {
        Job17CodexTests.ReturningPlayerAtTheOpening();        // skips to the choice below
        // Index 2 is emptied after the shortcut has brought the run to the starter choice.
        JobKit.Room.shopSlots[2] = null;
        JobKit.Do("wait 1", "key p");
        Assert.True(JobKit.WaitFor(() => JobKit.Room.StarterChoiceActive));
    }
}
