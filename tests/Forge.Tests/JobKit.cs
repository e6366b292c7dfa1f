using System;
using System.IO;
using System.Linq;

// Starts the host's scene as a player would, on a fresh data folder, and runs typed commands.
static class JobKit
{
    public static GPT6ForgeRoom Room => ForgeHost.Room;

    // A new player: empty saves and settings. Keep the folder to simulate a restart with Restart().
    public static string Start(int seed = 1, string data = null)
    {
        data ??= Path.Combine(Path.GetTempPath(), "forge-job-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("FORGE_DATA", data);
        ForgeSaveStore.TestRoot = null;
        ForgeHost.Start(seed);
        return data;
    }

    // Runs each line as the host would and returns everything printed.
    public static string Do(params string[] lines) => string.Concat(lines.Select(ForgeHost.Execute));

    // Runs frames until the condition holds, at most the given seconds; false on timeout.
    public static bool WaitFor(Func<bool> condition, float seconds = 10)
    {
        for (int frame = 0; frame < seconds * 60; frame++)
        {
            if (condition()) return true;
            UnityEngine.PlayerLoop.Step();
        }
        return condition();
    }
}
