using UnityEngine;
using Xunit;

// Job 21: the boards (`world`) and the HUD (`screen`) during day 1: wallet, prompts and first-use hints,
// tribute meter, calendar, ticket paper with the sword's own changes in purple, and the consumable bar.
public class Job21BoardsAndHudTests
{
    [Fact]
    public void BoardsAndHudShowTheDayTheSwordAndItsDeck()
    {
        var room = JobDay.Begin(21);
        var sword = room.Swords[0];
        string screen = JobKit.Do("walk " + sword.name, "screen");
        Assert.Contains("] 0 G", screen);
        Assert.Contains("Sword credits: 0", screen);
        Assert.Contains("Old Sword  +0  ·  320 G", screen);           // the aimed sword's label
        Assert.Contains("] E", screen);                                // first-use hint of day 1
        string world = JobKit.Do("world");
        Assert.Contains("Tribute meter required: Required 1,500 G", world);
        Assert.Contains("Calendar date 15: START", world);
        Assert.Contains("Calendar merchant mark 17: ◆", world);
        Assert.Contains("Contract outlook: 20 days left in the contract", world);
        Assert.Contains("Shelf slot 1 relic: Holdfast", world);
        Assert.Contains("Ticket total 3: 7", world);                  // the starter relic's two Hold tickets
        Assert.Contains("Ticket summary: Total 32 tickets", world);

        Assert.Contains("Right click: drop", JobKit.Do("key e", "wait 1", "screen"));
        room.Campaign.AddUses("chalk", 1);
        JobKit.Do("walk Furnace", "key e", "wait 3", "walk Anvil", "key e", "wait 1.5");
        screen = JobKit.Do("screen");
        Assert.Contains("Number keys select, Q uses", screen);
        Assert.Contains("×1", screen);
        world = JobKit.Do("key q", "wait 0.2", "world");
        Assert.Contains("Current sword marker: Current sword", world);
        Assert.Contains("Ticket total 5: 4", world);                  // chalk doubles this sword's great successes
        var paper = Object.FindFirstObjectByType<ForgeTicketPaper>();
        Assert.Equal(ForgeTicketPaper.SwordInk, paper.totals[4].color);
        Assert.NotEqual(ForgeTicketPaper.SwordInk, paper.totals[3].color);
    }
}
