using UnityEngine;
using Xunit;

// Job 11: a day-6 run (one missed tribute) resumed with the merchant present: a sword goes to the hand and its
// next price rises, the strong consumable goes to the uses, delivery and oblivion act at once, and a sold-out
// item refuses.
public class Job11MerchantTests
{
    [Fact]
    public void TheMerchantSellsEachKindAndRefusesWhenSoldOut()
    {
        UnityEngine.Random.InitState(11);
        var start = new ForgeCampaign { starterRelicState = 2, round = 6, missedTributes = 1, wallet = 20000 };
        start.BeginRound();
        // The stock stays as rolled (sword, food sword, ward or rewind), with delivery and oblivion in the last two stalls.
        start.merchantOffers[3].id = "delivery";
        start.merchantOffers[4].id = "oblivion"; start.merchantOffers[4].stock = 1;
        var room = StationRun.Resume(start);
        var c = room.Campaign; var offers = c.merchantOffers;
        Assert.True(room.merchant.Ready);

        double price = offers[0].price;
        JobKit.Do("walk Merchant item 1", "key e", "wait 1");
        Assert.Equal("Merchant purchase / sword", room.Held?.name);
        Assert.Equal(20000 - price, c.wallet);
        Assert.True(offers[0].price > price);

        string use = offers[2].id;
        JobKit.Do("walk Merchant item 3", "key e", "wait 1", "walk Merchant item 4", "key e", "wait 1");
        Assert.Equal(offers[2].quantity, c.Uses(use));
        Assert.Equal(2, c.deliveryBonus);

        JobKit.Do("walk Merchant item 5", "key e", "wait 1");
        Assert.Equal(0, c.missedTributes);
        Assert.Contains("Merchant item 5 label: Sold out", JobKit.Do("world"));
        double wallet = c.wallet;
        Assert.Contains(ForgeLocalization.T("ui.e686ee9e12"), JobKit.Do("key e", "wait 0.5", "screen"));
        Assert.Equal(wallet, c.wallet);
        Assert.Equal(1, c.oblivionBought);
    }
}
