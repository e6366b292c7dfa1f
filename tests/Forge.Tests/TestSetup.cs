using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The engine stand-in keeps one global scene and clock, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
    // Saves, settings and PlayerPrefs of a test run go to a fresh folder.
    [ModuleInitializer]
    internal static void UseTemporaryData() =>
        Environment.SetEnvironmentVariable("FORGE_DATA", Path.Combine(Path.GetTempPath(), "forge-tests-" + Guid.NewGuid().ToString("N")));
}
