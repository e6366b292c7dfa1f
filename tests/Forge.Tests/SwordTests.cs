/*
 * Checks the sword evolution table: across grades 0 to 24, three parents and two branches,
 * ResolveId must cover ids 1 to 45 exactly, each with a codex entry. It also pins the ids at
 * grades 1, 12 and 20. A second test shows a live strike memory refuses to restore once the round
 * changes, and an imported one refuses once the sword's serial changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SwordTests
{
    /// <summary>
    /// Instantiates the sword prefab and initializes it with a bare balance of base value 100 and
    /// multiplier 1.5, passing null as Initialize's second argument.
    /// </summary>
    static ForgeSword NewSword(int serial)
    {
        var balance = ScriptableObject.CreateInstance<ForgeEnhancementBalance>();
        balance.baseValue = 100;
        balance.gradeMultiplier = 1.5;
        var sword = UnityEngine.Object.Instantiate(ForgeScene.CreateSwordPrefab(), Vector3.zero, Quaternion.identity);
        sword.Initialize(serial, null, balance);
        return sword;
    }

    [Fact]
    public void ResolveIdNamesEveryLookOnceAndEachLineage()
    {
        PlayerLoop.Reset();
        var ids = new HashSet<int>();
        for (int parent = 0; parent < 3; parent++)
            for (int branch = 0; branch < 2; branch++)
                for (int grade = 0; grade <= 24; grade++)
                {
                    int id = ForgeSwordEvolution.ResolveId(grade, parent, branch);
                    Assert.InRange(id, 1, 45);
                    ids.Add(id);
                }
        // 3 × 2 × 25 = 150 lookups must land on exactly 45 distinct ids.
        Assert.Equal(45, ids.Count);
        Assert.All(ids, id => Assert.Contains(ForgeCodex.Entries, e => e.id == id));
        // At grade 1 even the last parent and branch resolves to id 1.
        Assert.Equal(1, ForgeSwordEvolution.ResolveId(1, 2, 1));
        // Fortress, holy, saw, dragon, rune and split each end on their own last name.
        Assert.Equal(new[] { 12, 17, 22, 27, 32, 37 }, Enumerable.Range(0, 6).Select(line => ForgeSwordEvolution.ResolveId(20, line / 2, line % 2)));
        // Grade 12 gives one id per line, running from 40 to 45.
        Assert.Equal(new[] { 40, 41, 42, 43, 44, 45 }, Enumerable.Range(0, 6).Select(line => ForgeSwordEvolution.ResolveId(12, line / 2, line % 2)));
    }

    [Fact]
    public void AStaleMemoryCannotRestore()
    {
        PlayerLoop.Reset();
        var sword = NewSword(3);
        var campaign = new ForgeCampaign();
        var memory = new ForgeStrikeMemory(sword, campaign);
        // The loaded memory is rebuilt only from the live memory's exported before state.
        var loaded = ForgeStrikeMemory.Import(sword, new ForgeSavedMemory { before = memory.ExportBefore() });
        campaign.round++;
        Assert.False(memory.CanRestore(campaign));
        // After the round moves on the live memory refuses while the imported one still restores,
        // until the serial changes from 3 to 4.
        Assert.True(loaded.CanRestore(campaign));
        sword.serial = 4;
        Assert.False(loaded.CanRestore(campaign));
    }
}
