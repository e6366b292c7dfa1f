using System.Collections.Generic;
using Steamworks;
using UnityEngine;

// Reports each earned achievement to the Steam store once per session.
public sealed class ForgeSteamAchievements : MonoBehaviour
{
    readonly HashSet<string> reported = new HashSet<string>();

    void Update()
    {
        bool changed = false;
        foreach (var definition in ForgeAchievements.Definitions)
            if (ForgeAchievements.Has(definition.id) && reported.Add(definition.id)) changed |= SteamUserStats.SetAchievement(definition.id);
        if (changed) SteamUserStats.StoreStats();
    }
}
