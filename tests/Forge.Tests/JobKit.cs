using System;
using System.IO;
using System.Linq;

// Starts the host's scene as a player would, on a fresh data folder, and runs typed commands.
static class JobKit
{
    public static ForgeRoom Room => ForgeHost.Room;

    // A new player: empty saves and settings. Keep the folder to simulate a restart with Restart().
    public static string Start(int seed = 1, string data = null)
    {
        // The previous game ends first, so what it writes on closing stays in its own data folder.
        UnityEngine.PlayerLoop.Reset();
        ForgeSaveStore.FlushDeferred();
        data ??= Path.Combine(Path.GetTempPath(), "forge-job-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("FORGE_DATA", data);
        ForgeSaveStore.TestRoot = null;
        // A new process starts with no document protected by an earlier read.
        foreach (string document in new[] { "run", "run2", "run3", "contracts", "codex" }) ForgeSaveStore.AllowExplicitReset(document);
        ForgeHost.Start(seed);
        return data;
    }

    // A returning player whose run (active, on the floor by the spawn unless placed) is saved in slot 1: the
    // privacy question is answered No and the start screen is struck until the run is back.
    public static ForgeRoom Resume(int seed, ForgeSavedRun run)
    {
        UnityEngine.PlayerLoop.Reset();
        ForgeSaveStore.FlushDeferred();
        string data = Path.Combine(Path.GetTempPath(), "forge-job-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("FORGE_DATA", data);
        ForgeSaveStore.TestRoot = null;
        UnityEngine.Random.InitState(seed);
        run.active = true; run.random = UnityEngine.Random.state;
        run.playerEye = new UnityEngine.Vector3(0, 1.6f, -3.5f); run.playerRotation = UnityEngine.Quaternion.identity; run.fov = 60;
        ForgeSaveStore.Write("run", run);
        Start(seed, data);
        Do("wait 2.5", "click 700 750");
        for (int i = 0; i < 30 && (Room.StartScreenActive || Room.Busy || Room.Swords.Count < run.swords.Count); i++) Do("click", "wait 0.5");
        return Room;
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
