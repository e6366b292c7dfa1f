/*
 * Exercises the campaign's shop and merchant rules directly: relic offers paid with sword credits,
 * freeing slots, rerolls with a voucher, merchant stock and prices, migrations of retired items,
 * and fitting relics to a slot count read from PlayerPrefs. Purchase, PurchaseMerchant and Reroll
 * return null when they succeed and a value when they refuse, so each refusal is asserted as
 * NotNull. The random sources are fixed functions, so every draw is repeatable.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RulesShopTests
{
    /// <summary>
    /// A random source that always returns 0.5, so reroll draws come out the same each run.
    /// </summary>
    static readonly Func<double> Half = () => .5;

    /// <summary>
    /// A round 2 campaign with the given relics and BeginRound already called, the state every shop
    /// test starts from.
    /// </summary>
    static ForgeCampaign Shop(params string[] relics)
    {
        var c = RulesKit.Campaign(relics);
        c.round = 2; c.BeginRound();
        return c;
    }

    [Fact]
    public void PurchaseSpendsCreditsIntoTheFirstFreeSlotAndRemoveRelicFreesIt()
    {
        var c = Shop();
        c.offers = new[] { new ForgeOffer { id = "nail" }, new ForgeOffer { id = "nail" }, new ForgeOffer { id = "phoenix" } };
        // Refused while swordCredits is still zero.
        Assert.NotNull(c.Purchase(0));
        c.swordCredits = 3;
        Assert.Null(c.Purchase(0));
        // Nail costs one credit, so 3 becomes 2 and nail is owned at rank 1.
        Assert.Equal((1, 2), (c.Rank("nail"), c.swordCredits));
        // Buying one nail also marks the other nail offer as sold.
        Assert.True(c.offers[1].sold);
        // Slots 1 to 7 are filled, with grudge in slot 4, so no slot is free.
        for (int i = 1; i < 8; i++) c.relics[i] = new ForgeRelic { id = i == 4 ? "grudge" : "coin", rank = 1 };
        c.grudgeTickets = 5;
        // Refused because there is no free slot for the phoenix.
        Assert.NotNull(c.Purchase(2));
        Assert.True(c.RemoveRelic(4));
        // Removing grudge also clears its 5 tickets.
        Assert.Equal(0, c.grudgeTickets);
        // A second removal of the now empty slot is refused.
        Assert.False(c.RemoveRelic(4));
        Assert.Null(c.Purchase(2));
        // The phoenix lands in slot 4, the first free one, and spends the last 2 credits.
        Assert.Equal(("phoenix", 0), (c.relics[4].id, c.swordCredits));
    }

    [Fact]
    public void BuyingARelicKeepsTheSelectedElementWhoseRelicIsOwned()
    {
        // The campaign owns ember and tide, and buying nail leaves the Water selection in place.
        var c = Shop("ember", "tide");
        c.selectedElement = ForgeElement.Water; c.swordCredits = 1;
        c.offers = new[] { new ForgeOffer { id = "nail" }, null, null };
        Assert.Null(c.Purchase(0));
        Assert.Equal(ForgeElement.Water, c.selectedElement);
    }

    [Fact]
    public void RerollIsFreeOnceWithVoucherThenCostsEscalatingGold()
    {
        var c = Shop("voucher");
        // With the voucher the first reroll is free, the wallet stays at 0, and it draws three
        // distinct offers.
        Assert.Null(c.Reroll(Half));
        Assert.Equal(0, c.wallet);
        Assert.Equal(3, c.offers.Select(o => o.id).Distinct().Count());
        Assert.Equal(285, c.RerollPrice);
        // The next reroll costs 285 gold and is refused with an empty wallet.
        Assert.NotNull(c.Reroll(Half));
        c.wallet = 1000;
        Assert.Null(c.Reroll(Half));
        // Paying 285 leaves 1000 − 285 = 715 gold, and the following reroll price rises to 713.
        Assert.Equal((715.0, 713.0), (c.wallet, c.RerollPrice));
    }

    [Fact]
    public void MerchantStockAndPurchaseRules()
    {
        // The merchant stock is prepared straight from round 3, without calling BeginRound.
        var c = new ForgeCampaign { round = 3 };
        c.PrepareMerchantStock(() => .1);
        Assert.Equal(new[] { "sword", "seafood", "ward", "rewind" }, c.merchantOffers.Select(o => o.id));
        Assert.Equal(new[] { 2, 1, 3, 1 }, c.merchantOffers.Select(o => o.Capacity));
        Assert.Equal(new[] { 960.0, 2730, 510, 870 }, c.merchantOffers.Select(o => o.price));
        // Refused with an empty wallet.
        Assert.NotNull(c.PurchaseMerchant(2, true));
        c.wallet = 5000;
        // Refused even with gold; the final wallet shows nothing was charged for it.
        Assert.NotNull(c.PurchaseMerchant(0, false));
        Assert.Null(c.PurchaseMerchant(2, true));
        // The ward is bought for 510, leaving 2 of its 3 in stock, and its price rises to 770.
        Assert.Equal((1, 2, 770.0), (c.Uses("ward"), c.merchantOffers[2].Remaining, c.merchantOffers[2].price));
        Assert.Null(c.PurchaseMerchant(3, true));
        // The second rewind is refused because its capacity is 1.
        Assert.NotNull(c.PurchaseMerchant(3, true));
        // 5000 − 510 − 870 = 3620 gold left.
        Assert.Equal((1, 3620.0), (c.rewindCharges, c.wallet));
        // Oblivion sells only after a miss, and erases it.
        c.merchantOffers[1] = new ForgeMerchantOffer { id = "oblivion", price = 100, stock = 1 };
        // Refused while there is no miss to erase.
        Assert.NotNull(c.PurchaseMerchant(1, true));
        c.missedTributes = 1;
        // With one miss recorded it sells and erases it.
        Assert.Null(c.PurchaseMerchant(1, true));
        Assert.Equal((0, 1), (c.missedTributes, c.oblivionBought));
    }

    [Fact]
    public void MigrationsRefundRetiredItemsAndApplyInstantOnes()
    {
        // The campaign starts with one miss, so the migration has a miss for the oblivion to
        // erase.
        var c = new ForgeCampaign { missedTributes = 1 };
        c.consumables.Add(new ForgeUseStack { id = "oil", count = 2 });
        c.consumables.Add(new ForgeUseStack { id = "delivery", count = 1 });
        c.consumables.Add(new ForgeUseStack { id = "oblivion", count = 2 });
        c.consumables.Add(new ForgeUseStack { id = "chalk", count = 1 });
        c.merchantOffers = new[] { new ForgeMerchantOffer { id = "candle", stock = 1 }, new ForgeMerchantOffer { id = "chalk", stock = 3 } };
        // Oil is refunded, delivery becomes a bonus, oblivion erases the miss with the rest
        // refunded, and only chalk survives in both the consumables and the merchant stock.
        c.MigrateConsumables();
        // 2 oil at 840 and the oblivion left after erasing the miss at 6300.
        Assert.Equal(8 * 210 + 6300, c.wallet);
        Assert.Equal((2, 0, 1), (c.deliveryBonus, c.missedTributes, c.oblivionUsed));
        Assert.Equal(new[] { "chalk" }, c.consumables.Select(u => u.id));
        Assert.Equal(new[] { "chalk" }, c.merchantOffers.Select(o => o.id));
        c.relics[0] = new ForgeRelic { id = "ledger", rank = 1 };
        c.relics[1] = new ForgeRelic { id = "burial", rank = 1 };
        // The ledger and burial relics are removed, and the campaign ends with 3 sword credits and
        // every slot empty.
        c.MigrateRelics();
        Assert.Equal(3, c.swordCredits);
        Assert.All(c.relics, r => Assert.Null(r));
    }

    [Fact]
    public void SlotsModFitsTheRelicsToTheSlotCount()
    {
        var c = RulesKit.Campaign("nail");
        // Normalize reads the slot count from this PlayerPrefs key; the test sets it back to 8
        // before it finishes.
        PlayerPrefs.SetInt("ForgeTax.RelicSlots", 10);
        ForgeSlotsMod.Normalize(c);
        Assert.Equal(10, c.relics.Length);
        c.relics[9] = new ForgeRelic { id = "coin", rank = 1 };
        // Back to eight: the relic past the end moves into the first free slot.
        PlayerPrefs.SetInt("ForgeTax.RelicSlots", 8);
        ForgeSlotsMod.Normalize(c);
        Assert.Equal(8, c.relics.Length);
        // Nail still holds slot 0, so the coin from slot 9 moves into slot 1, the first free one.
        Assert.Equal("coin", c.relics[1].id);
    }
}
