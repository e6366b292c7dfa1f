/*
 * Earned ids are read lazily into a set from one comma-separated PlayerPrefs string. Initialize
 * drops that cache and installs Has as ForgeEconomy.PermanentUnlock, so the economy asks this set
 * whether a relic's unlock is met. Observe and ObserveRun test a sword or a run and call Earn,
 * which saves the whole set and, when asked, shows the matching relic through the unlock
 * presentation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// An achievement: its id (the `unlock` of the relics it makes offerable) and its condition's text.
[Serializable]
public sealed class ForgeAchievementDefinition { public string id; public string descriptionEn; public string descriptionKo; }

// Permanent achievements, earned once per player and kept in PlayerPrefs. Each one unlocks the relics whose
// `unlock` names it.
public static class ForgeAchievements
{
    const string Key = "ForgeTax.Achievements";
    public static readonly ForgeAchievementDefinition[] Definitions =
    {
        new ForgeAchievementDefinition { id = "grade10", descriptionEn = "Forge a sword to +10.", descriptionKo = "검을 +10까지 강화하세요." },
        new ForgeAchievementDefinition { id = "worldtree", descriptionEn = "Own a world tree sword.", descriptionKo = "세계수 검을 손에 넣으세요." },
        new ForgeAchievementDefinition { id = "day7", descriptionEn = "Reach day 7 of a contract.", descriptionKo = "계약 7일차에 도달하세요." },
        new ForgeAchievementDefinition { id = "fever5", descriptionEn = "Enter Frenzy 5 times in one run.", descriptionKo = "한 번의 계약에서 신들림을 5번 일으키세요." },
        new ForgeAchievementDefinition { id = "clear", descriptionEn = "Clear a contract.", descriptionKo = "계약을 완수하세요." },
    };
    static HashSet<string> earned;

    /// <summary>
    /// An empty or missing key gives an empty set; "grade10,clear" gives two ids.
    /// </summary>
    static HashSet<string> Earned => earned ??= new HashSet<string>(PlayerPrefs.GetString(Key, "").Split(',', StringSplitOptions.RemoveEmptyEntries));

    public static void Initialize()
    {
        earned = null;
        ForgeEconomy.PermanentUnlock = Has;
    }

    /// <summary>
    /// Clears the cache when play starts, since static fields can outlive a play session when
    /// domain reload is off.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset() { earned = null; }

    public static bool Has(string unlockId) => Earned.Contains(unlockId);

    public static void Observe(ForgeSword sword, bool notify)
    {
        if (sword.grade >= 10) Earn("grade10", notify);
        if (sword.worldTree) Earn("worldtree", notify);
    }

    // Runs every frame: each check is a field test, and an earned id costs one set lookup.
    public static void ObserveRun(ForgeCampaign campaign)
    {
        if (campaign.round >= 7) Earn("day7", true);
        if (campaign.feverEvents >= 5) Earn("fever5", true);
        if (campaign.contractCleared) Earn("clear", true);
    }

    static void Earn(string id, bool notify)
    {
        // Add fails for an id already held, so repeat calls save nothing and show nothing, which
        // keeps the per-frame checks cheap.
        if (!Earned.Add(id)) return;
        PlayerPrefs.SetString(Key, string.Join(",", Earned));
        PlayerPrefs.Save();
        Debug.Log("ForgeTax achievement earned: " + id);
        if (!notify) return;
        var presentation = UnityEngine.Object.FindFirstObjectByType<ForgeUnlockPresentation>();
        var definition = Array.Find(Definitions, d => d.id == id);
        // The relic whose unlock names this id; if there is none, the achievement id itself is
        // shown.
        var relic = Array.Find(ForgeEconomy.Data.items, i => i.unlock == id);
        if (presentation) presentation.Bonus(relic?.id ?? id, "achievement.earned", ForgeLocalization.T("achievement." + id + ".description", ForgeLocalization.IsEnglish ? definition.descriptionEn : definition.descriptionKo));
    }
}
