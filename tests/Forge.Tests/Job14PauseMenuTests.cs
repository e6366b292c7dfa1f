/*
 * Starts a run and steps through the pause menu's actions, clicking the on-screen labels, then
 * checks the effect of each one. Pausing must freeze Time.time across a one-second wait. Return to
 * title must leave the held sword in the saved run, and Quit must stop the player loop. After a
 * fresh start from the first run's data, Restart must deactivate the saved run and make the
 * opening unskippable again.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static System.FormattableString;

// Job 14: Escape pauses on the Home page; resume, return to title, quit and restart act after confirming.
public class Job14PauseMenuTests
{
    /// <summary>
    /// Clicks each label in order at the center of the last drawn GUI text equal to it, so the most
    /// recently drawn copy wins when a label repeats; Last throws if the text was not drawn at all.
    /// </summary>
    static void Press(params string[] texts)
    {
        foreach (string text in texts)
        {
            var rect = GUIDriver.Texts.Last(drawn => drawn.Text == text).Rect;
            // Invariant formatting keeps a period as the decimal separator whatever the current
            // culture, so the click command's coordinates read the same everywhere.
            JobKit.Do(Invariant($"click {rect.center.x} {rect.center.y}"));
        }
    }

    [Fact]
    public void PauseStopsTimeAndTheHomePageResumesReturnsToTitleQuitsAndRestarts()
    {
        // The returned data is kept and passed back to Start after Quit to launch the game again.
        string data = JobKit.Start(4);
        JobKit.Do("wait 3", "click 700 750");
        Job13SaveResumeTests.StrikeIn();
        JobKit.Do("key escape");
        float paused = Time.time;
        Assert.Contains("Return to title", JobKit.Do("wait 1", "screen"));
        Assert.Equal(paused, Time.time);
        Press("Resume");
        Assert.False(ForgeLanguageMenu.IsOpen);
        Assert.Equal(1, Time.timeScale);

        // A sword is picked up before pausing so that returning to title has a held sword to save.
        JobKit.Do("walk Round sword 1", "key e", "wait 1", "key escape");
        Press("Return to title", "Confirm");
        Assert.True(JobKit.WaitFor(() => JobKit.Room && JobKit.Room.StartScreenActive, 1));
        Assert.Contains(ForgeSaveStore.Read<ForgeSavedRun>("run").swords, sword => sword.place == ForgeSword.Place.Held);

        var room = Job13SaveResumeTests.StrikeIn();
        Assert.NotNull(room.Held);
        JobKit.Do("key escape");
        Press("Quit", "Confirm");
        Assert.False(PlayerLoop.Running);

        JobKit.Start(4, data);
        JobKit.Do("wait 3");
        Job13SaveResumeTests.StrikeIn();
        JobKit.Do("key escape");
        Press("Restart", "Confirm");
        Assert.True(JobKit.WaitFor(() => JobKit.Room && JobKit.Room.StartScreenActive, 1));
        Assert.False(ForgeSaveStore.Read<ForgeSavedRun>("run").active);
        Assert.False(ForgeTutorialProgress.CanSkip);                       // the opening is watched through again
    }
}
