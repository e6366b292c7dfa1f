/*
 * Serializable economy data, made of item definitions plus a config whose Quota gives the target
 * for each round.
 */
using System;

[Serializable]
public sealed class ForgeItemDefinition
{
    public string id,name,group,family,desc,visual;
    public int min,max,tier,price,rarity,quantity=1;
    public bool consumable;
    public double goldFraction,goldMinimum;
    public string unlock;
    public string LocalizedName=>ForgeLocalization.T("item."+id+".name",name);
    public string LocalizedDescription=>ForgeLocalization.T("item."+id+".description",desc);
    /// <summary>
    /// Cap always returns 1, and Price ignores ownedRank and returns price.
    /// </summary>
    public int Cap(int shopRound) { return 1; }
    public double Price(int ownedRank) { return price; }
}
[Serializable]
public sealed class ForgeEconomyConfig
{
    public double[] quotas;
    public int endingGrade=20,contractRound=21,maxForgeGrade=99;
    public double greatMultiplier=2.5,endlessGrowth=1.2;
    public double[] breakCurve;
    /// <summary>
    /// Rounds within the table read quotas[round-1], and rounds below 1 read the first entry. Later
    /// rounds multiply the last entry by endlessGrowth for each extra round, so two rounds past the
    /// end give 1.2²=1.44 times it.
    /// </summary>
    public double Quota(int round){return round<=quotas.Length?quotas[Math.Max(0,round-1)]:ForgeEconomy.Round(quotas[quotas.Length-1]*Math.Pow(endlessGrowth,round-quotas.Length));}
}
[Serializable]
public sealed class ForgeEconomyData{public ForgeEconomyConfig config;public ForgeItemDefinition[] items;}
