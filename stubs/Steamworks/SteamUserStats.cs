// Stand-in for the Steam store's achievement API (Steamworks): a store service is not rebuilt here. It records
// what the game tells it and logs each call.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly List<string> achieved = new List<string>();
        public static IReadOnlyList<string> Achieved => achieved;
        public static int StoreCount { get; private set; }

        public static bool SetAchievement(string name)
        {
            if (!achieved.Contains(name)) achieved.Add(name);
            Console.WriteLine("[store stand-in] achievement set: " + name);
            return true;
        }

        public static bool StoreStats()
        {
            StoreCount++;
            Console.WriteLine("[store stand-in] stats stored");
            return true;
        }
    }
}
