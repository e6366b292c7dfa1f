using System;
using System.Globalization;
using UnityEngine;

// The balance asset: grade cap, sword value growth, and whether blows draw from the relic deck or the fixed table.
public sealed class ForgeEnhancementBalance : ScriptableObject
{
    public int maxGrade = 20;
    public double baseValue = 320, gradeMultiplier = 1.5;
    public bool useRelicDeck = true;

    static readonly ForgeCampaign Plain = new ForgeCampaign();
    static readonly string[] LabelKeys = { "outcome.break", "outcome.damage", "outcome.hold", "outcome.success", "outcome.great" };

    // The fixed table: the economy's base deck at this grade's break rate, with no relics, fever or consumables.
    public ForgeChances GetChances(int grade, ForgeProbabilityModifiers modifiers) =>
        ForgeEconomy.Chances(Math.Clamp(grade, 0, maxGrade), Plain);

    public static string Label(ForgeOutcome outcome) =>
        ForgeLocalization.T(LabelKeys[(int)outcome]);

    // Whole gold with grouped thousands, e.g. 1,234,567; callers append " G".
    public static string Money(double amount) => amount.ToString("#,0", CultureInfo.InvariantCulture);
}
