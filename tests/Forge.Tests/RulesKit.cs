using System;
using UnityEngine;

// Shared set-up for the rule tests: campaigns with relics, a balance asset with its defaults and bare swords.
static class RulesKit
{
    public static readonly Func<double> Never = () => .99;

    public static ForgeCampaign Campaign(params string[] relics)
    {
        var c = new ForgeCampaign();
        for (int i = 0; i < relics.Length; i++) c.relics[i] = new ForgeRelic { id = relics[i], rank = 1 };
        return c;
    }

    public static ForgeEnhancementBalance Balance() => ScriptableObject.CreateInstance<ForgeEnhancementBalance>();

    public static ForgeSword Sword(ForgeEnhancementBalance b, int grade = 0)
    {
        var s = new GameObject("Rule sword").AddComponent<ForgeSword>();
        s.Initialize(1, null, b);
        s.grade = grade;
        return s;
    }

    // The per-mille share of each outcome, read back through Roll.
    public static int[] Shares(ForgeChances chances)
    {
        var shares = new int[5];
        for (int roll = 0; roll < 1000; roll++) shares[(int)chances.Roll(roll)]++;
        return shares;
    }
}
