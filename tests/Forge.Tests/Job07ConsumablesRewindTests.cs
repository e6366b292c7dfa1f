/*
 * Resumes a run holding one rewind charge, one chalk and one starshard, then carries a sword to
 * the anvil. It checks that digit keys and brackets move the selection and that Q uses the
 * selected consumable. It then strikes until the sword breaks, waits until the room is no longer
 * busy, and presses R. The asserts expect the sword back on the anvil with the grade and value
 * from just before the fatal blow, and the delivery, offering and rewind charge all cleared.
 */
using Xunit;

// Job 7: consumables are selected and used at the anvil, and R rewinds the blow that broke the sword.
public class Job07ConsumablesRewindTests
{
    [Fact]
    public void UsesArmAtTheAnvilAndRewindUndoesABreak()
    {
        var room = SavedSwordRun.Resume(3, c =>
        {
            c.relics[0] = new ForgeRelic { id = "shard", rank = 1 };
            c.rewindCharges = 1; c.AddUses("chalk", 1); c.AddUses("starshard", 1);
        });
        JobKit.Do("walk Restored sword 1", "key e", "wait 1", "walk Furnace", "key e", "wait 2.3", "walk Anvil", "key e", "wait 1");
        var sword = room.OnAnvil;
        JobKit.Do("key digit2", "key q");                              // rewind, chalk, starshard: 2 is chalk
        Assert.True(sword.effects.chalkArmed);
        Assert.Equal(0, room.Campaign.Uses("chalk"));
        JobKit.Do("key rightBracket");
        Assert.Equal("starshard", room.SelectedConsumable);
        JobKit.Do("key q");
        // After the starshard the charge reads 3, before any blow has been struck.
        Assert.Equal(3, sword.effects.charge);
        JobKit.Do("key leftBracket");
        Assert.Equal("rewind", room.SelectedConsumable);
        int grade = 0; double value = 0;
        // grade and value are overwritten before every click, so after the loop they hold the
        // state from just before the breaking blow, which the rewind must bring back.
        while (room.OnAnvil && sword.strikes < 40) { grade = sword.grade; value = sword.value; JobKit.Do("click", "wait 0.7"); }
        Assert.True(sword.broken);
        Assert.Equal(sword.value, room.delivered);
        // R is pressed only once the room reports it is not busy, so the rewind is not sent while
        // the break is still being handled.
        Assert.True(JobKit.WaitFor(() => !room.Busy, 1));
        JobKit.Do("key r", "wait 1");
        Assert.Same(sword, room.OnAnvil);
        Assert.False(sword.broken);
        Assert.Equal((grade, value), (sword.grade, sword.value));
        // The single rewind charge is spent down to 0 and the delivered amount is taken back to 0.
        Assert.Equal((0d, 3, 0), (room.delivered, room.ordersLeft, room.Campaign.rewindCharges));
        Assert.Empty(room.Offered);
        Assert.Contains("Tribute meter offered: Offered 0 G", JobKit.Do("world"));
    }
}
