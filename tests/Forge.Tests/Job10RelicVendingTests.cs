using System.Linq;
using UnityEngine;
using Xunit;

// Job 10: on day 2 with Hook and Nail on the shelf: a reroll spends gold and deals three new offers, the untouched
// sword deposited after it earns two credits, a credit buys an offer onto the shelf, and X discards Nail, whose
// four Success tickets leave the deck on the ticket paper.
public class Job10RelicVendingTests
{
    [Fact]
    public void DepositBuyRerollAndDiscardThroughTheVendingMachine()
    {
        UnityEngine.Random.InitState(10);
        var start = new ForgeCampaign { starterRelicState = 2, round = 2, wallet = 1000 };
        start.relics[0] = new ForgeRelic { id = "hook", rank = 1 };
        start.relics[1] = new ForgeRelic { id = "nail", rank = 1 };
        start.BeginRound();
        var room = StationRun.Resume(start, new Vector3(4, .05f, 0));
        var c = room.Campaign;
        string[] dealt = c.offers.Select(o => o.id).ToArray();
        double rerollPrice = c.RerollPrice;
        JobKit.Do("walk Reroll button", "key e", "wait 1");
        Assert.Equal(1000 - rerollPrice, c.wallet);
        Assert.Equal(3, c.offers.Count(o => o != null && !o.sold));
        Assert.NotEqual(dealt, c.offers.Select(o => o.id).ToArray());

        JobKit.Do("walk Restored sword 1", "key e", "wait 1", "walk Sword intake", "key e", "wait 3");
        Assert.Empty(room.Swords);
        Assert.Equal(2, c.swordCredits);

        var offer = c.offers[0];
        JobKit.Do("walk Shop slot 1", "key e", "wait 1");
        Assert.Equal(offer.id, c.relics[2]?.id);
        Assert.Equal(2 - (int)offer.price, c.swordCredits);
        Assert.Contains("Shelf slot 3 relic: " + ForgeEconomy.Item(offer.id).LocalizedName, JobKit.Do("world"));

        int success = SuccessTickets();
        JobKit.Do("walk Shelf slot 2", "key x", "wait 0.5");
        Assert.Null(c.relics[1]);
        Assert.Equal(success - 4, SuccessTickets());
    }

    static int SuccessTickets() =>
        int.Parse(JobKit.Do("world").Split('\n').First(l => l.StartsWith("Ticket total 4: ")).Substring(16));
}
