using System;

// One stall of the ghost merchant: a sword or a consumable, with its stock and the price that rises per purchase.
[Serializable]
public sealed class ForgeMerchantOffer
{
    public string id;
    public double price, firstPrice;
    public int stock, grade, quantity = 1, purchases;
    public bool sold;

    public int Capacity => stock;
    public int Remaining => Math.Max(0, Capacity - purchases);
    public bool IsSword => id is "sword" or "seafood" or "worldtree" or "funerary";
    // Each unit already bought adds half of the first price.
    public double PriceMultiplier => 1 + .5 * purchases;

    public string Name
    {
        get
        {
            if (!IsSword) return ForgeEconomy.Item(id)?.LocalizedName ?? id;
            int stage = Math.Clamp(grade / 2, 0, 10);
            int look = id == "worldtree" ? 100 + stage : id == "seafood" ? 200 + stage : id == "funerary" ? 3000 + stage
                : ForgeSwordEvolution.ResolveId(grade, 0, 0);
            return ForgeSword.NameOf(look) + (grade > 0 ? "  +" + grade : "");
        }
    }

    public string Detail => IsSword
        ? ForgeLocalization.T("merchant.sword_detail", "A sword handed straight to you, ready to forge or to offer.")
        : ForgeEconomy.Item(id)?.LocalizedDescription ?? "";
}
