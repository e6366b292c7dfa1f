using System.Collections.Generic;
using Xunit;

// Job 1: the start screen's heated sword takes blows until a Success fades into the game.
public class Job01StartScreenTests
{
    [Fact]
    public void BlowsDrawHoldOrSuccessAndASuccessFadesIntoTheOpening()
    {
        JobKit.Start(3);
        JobKit.Do("wait 3", "click 700 750");                 // privacy page: No
        var room = JobKit.Room;
        Assert.True(room.StartScreenActive);
        Assert.Contains("ESC  ·  Saves  /  Slot 1", JobKit.Do("screen"));
        Assert.Contains("Anvil tile 4 chance: 50%", JobKit.Do("world"));
        var outcomes = new List<ForgeOutcome>();
        room.StrikeResolved += result => outcomes.Add(result.outcome);
        for (int i = 0; i < 20 && !outcomes.Contains(ForgeOutcome.Success); i++) JobKit.Do("click", "wait 1");
        Assert.Equal(ForgeOutcome.Success, outcomes[^1]);
        Assert.All(outcomes, outcome => Assert.Contains(outcome, new[] { ForgeOutcome.Hold, ForgeOutcome.Success }));
        Assert.True(room.StartScreenActive);                  // still fading
        Assert.True(JobKit.WaitFor(() => !room.StartScreenActive, 3));
        Assert.True(room.TutorialActive);                     // no saved run: the opening begins
        Assert.Empty(room.Swords);
    }
}
