/*
 * Each test first calls NewRoot, pointing ForgeSaveStore at its own temp directory, so files from
 * one test never meet another's. Write and Read go through the named document's .json file. The
 * tests then damage or hand-write that file to force the fallback and version paths. The
 * validation test changes one field at a time on a run that otherwise passes.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// ForgeSaveStore's envelope, backup and version rules, and ForgeSaveValidation's run rules.
public class SaveStoreTests
{
    /// <summary>
    /// Sets TestRoot to a unique path under the temp folder and returns it; the folder is not
    /// created here, so the version test creates it before writing its file by hand.
    /// </summary>
    static string NewRoot() => ForgeSaveStore.TestRoot = Path.Combine(Path.GetTempPath(), "forge-save-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// A run that passes ValidRun: active, one held sword, identity rotations and a field of view
    /// of 60.
    /// </summary>
    static ForgeSavedRun Run(int round)
    {
        var run = new ForgeSavedRun { active = true, campaign = new ForgeCampaign { round = round }, fov = 60, playerRotation = Quaternion.identity };
        run.swords.Add(new ForgeSavedSword { serial = 1, grade = 3, place = ForgeSword.Place.Held, rotation = Quaternion.identity, effects = new ForgeSwordEffects { duplicateRequested = true } });
        return run;
    }

    [Fact]
    public void RunRoundTripsThroughTheChecksummedEnvelope()
    {
        string root = NewRoot();
        Assert.True(ForgeSaveStore.Write("run", Run(4)));
        string file = File.ReadAllText(Path.Combine(root, "run.json"));
        Assert.Contains("\"checksum\"", file);
        var back = ForgeSaveStore.Read<ForgeSavedRun>("run");
        Assert.Equal(4, back.campaign.round);
        Assert.Equal(ForgeSword.Place.Held, back.swords[0].place);
    }

    [Fact]
    public void DamagedPrimaryFallsBackToThePreviousCopy()
    {
        string root = NewRoot();
        Assert.True(ForgeSaveStore.Write("run", Run(2)));
        Assert.True(ForgeSaveStore.Write("run", Run(3)));
        // The round 3 primary is overwritten with a bad checksum, so Read falls back to the round
        // 2 copy from the first write and sets Recovered.
        File.WriteAllText(Path.Combine(root, "run.json"), "{\"payload\":\"{}\",\"checksum\":\"bad\",\"version\":1}");
        Assert.Equal(2, ForgeSaveStore.Read<ForgeSavedRun>("run").campaign.round);
        Assert.True(ForgeSaveStore.Recovered);
    }

    [Fact]
    public void NewerVersionIsRefusedAndProtected()
    {
        string root = NewRoot();
        Directory.CreateDirectory(root);
        // A file marked version 2 makes Read return null, marks the name protected and makes Write
        // refuse it.
        File.WriteAllText(Path.Combine(root, "run2.json"), "{\"payload\":\"{}\",\"checksum\":\"x\",\"version\":2}");
        Assert.Null(ForgeSaveStore.Read<ForgeSavedRun>("run2"));
        Assert.True(ForgeSaveStore.IsProtected("run2"));
        Assert.False(ForgeSaveStore.Write("run2", Run(1)));
        ForgeSaveStore.AllowExplicitReset("run2");
    }

    [Fact]
    public void ValidRunRefusesBrokenRules()
    {
        Assert.True(ForgeSaveValidation.ValidRun(Run(1)));
        var twoHeld = Run(1);
        // A second held sword breaks the rule that only one sword can be held.
        twoHeld.swords.Add(new ForgeSavedSword { serial = 2, place = ForgeSword.Place.Held, rotation = Quaternion.identity, effects = new ForgeSwordEffects() });
        Assert.False(ForgeSaveValidation.ValidRun(twoHeld));
        var checkpointWithSwords = Run(1);
        // A set opening checkpoint is refused while the run still has swords.
        checkpointWithSwords.openingCheckpoint = 1;
        Assert.False(ForgeSaveValidation.ValidRun(checkpointWithSwords));
        var zeroRotation = Run(1);
        // The default Quaternion is all zeros rather than identity, so the run is refused.
        zeroRotation.playerRotation = default;
        Assert.False(ForgeSaveValidation.ValidRun(zeroRotation));
        // A name containing .. is refused as a document name.
        Assert.False(ForgeSaveValidation.ValidDocumentName("../run"));
    }
}
