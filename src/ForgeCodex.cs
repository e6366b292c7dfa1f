/*
 * Keeps a static, lazily loaded record of discovered sword forms, their best grades and found
 * relic ids, stored under the "codex" save key. Each change sets a dirty flag and bumps a revision
 * counter. A deferred save clears the flag only if the revision is unchanged when it completes, so
 * newer changes stay marked unsaved. Display entries come from a catalogue asset loaded from
 * Resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Discoveries record only identity and the highest grade reached. Encyclopedia art
// and names are resolved from the shipped catalogue, never from a player save file.
// Every asynchronous save keeps its snapshot; a failed disk write never erases truth.
[Serializable] public sealed class ForgeCodexEntry
{
    public int id, grade, family;
    public string name, image;
    public Texture2D picture;
}
[Serializable] public sealed class ForgeCodexCatalogue { public ForgeCodexEntry[] entries; }
/// <summary>
/// best is the highest sword grade observed for this id. seen is set by Seen.
/// </summary>
[Serializable] public sealed class ForgeDiscovery { public int id, best; public bool seen; }
[Serializable] public sealed class ForgeDiscoveries
{
    public List<ForgeDiscovery> entries = new();
    public List<string> relics = new();
}

public static class ForgeCodex
{
    static ForgeDiscoveries discoveries;
    static ForgeCodexCatalogueAsset catalogue;
    static bool dirty;
    /// <summary>
    /// Counts every change and reload, so deferred-save callbacks can tell whether their snapshot
    /// is still current.
    /// </summary>
    static int revision;
    static string root;
    readonly static System.Collections.Generic.Dictionary<int, Texture2D> textures = new();

    public static event Action<ForgeCodexEntry> Discovered;

    public static ForgeDiscoveries Discoveries
    {
        get
        {
            // A profile switch or test-time root redirection must never leak the
            // other profile's entries; the root changes the save path and cache.
            if (discoveries == null || root != ForgeSaveStore.Root)
            {
                root = ForgeSaveStore.Root;
                discoveries = ForgeSaveStore.Read<ForgeDiscoveries>("codex") ?? new ForgeDiscoveries();
                discoveries.entries ??= new();
                discoveries.relics ??= new();
                dirty = false;
                revision++;
            }
            return discoveries;
        }
    }
    public static bool FoundRelic(string id) => Discoveries.relics.Contains(id);
    public static void DiscoverRelic(string id)
    {
        // Ids unknown to the economy, and relics already found, are ignored.
        if (ForgeEconomy.Item(id) == null || FoundRelic(id)) return;
        Discoveries.relics.Add(id);
        dirty = true;
        revision++;
    }
    public static bool KnownRelic(ForgeItemDefinition item) =>
        item != null && (FoundRelic(item.id) ||
                         (!string.IsNullOrEmpty(item.unlock) && ForgeAchievements.Has(item.unlock)));
    public static void SaveDiscoveryDeferred()
    {
        // Skips saving while another deferred write is running. The dirty flag stays set, so a
        // later call saves the change.
        if (!dirty || ForgeSaveStore.DeferredBusy) return;
        int captured = revision;
        ForgeSaveStore.WriteDeferred("codex", Discoveries, ok =>
        {
            if (ok && revision == captured) dirty = false;
        });
    }
    public static void ObserveMerchant(ForgeCampaign run)
    {
        if (run?.merchantOffers == null) return;
        foreach (var o in run.merchantOffers)
            if (o != null && !o.IsSword && !o.sold) DiscoverRelic(o.id);
        SaveDiscoveryDeferred();
    }
    public static bool RelicUnlocked(ForgeItemDefinition item) =>
        string.IsNullOrEmpty(item.unlock) || ForgeAchievements.Has(item.unlock);
    public static void ObserveRelics(ForgeCampaign run)
    {
        if (run == null) return;
        foreach (var relic in run.relics)
            if (relic != null && relic.rank > 0) DiscoverRelic(relic.id);
        foreach (var item in ForgeEconomy.Data.items)
            if (item.consumable && run.Uses(item.id) > 0) DiscoverRelic(item.id);
        // These two ids are discovered from campaign counters rather than relic entries.
        if (run.oblivionUsed > 0) DiscoverRelic("oblivion");
        if (run.deliveryBonus > 0) DiscoverRelic("delivery");
    }

    public static ForgeCodexEntry[] Entries
    {
        get
        {
            if (catalogue == null)
            {
                catalogue = Resources.Load<ForgeCodexCatalogueAsset>("Forge/Codex/Catalogue");
                // A missing asset leaves the cache empty, so each later access tries the load
                // again.
                if (!catalogue) return Array.Empty<ForgeCodexEntry>();
            }
            return catalogue.entries;
        }
    }
    public static ForgeDiscovery Find(int id) => Discoveries.entries.Find(e => e.id == id);
    public static Texture2D Picture(ForgeCodexEntry e)
    {
        return e.picture;
    }

    public static int Id(ForgeSword s)
    {
        // Special families use a fixed base plus half the grade, clamped to 0–10. Grade 7 gives
        // 3003, and grade 25 gives 3010.
        if (s.funerary) return 3000 + Mathf.Clamp(Mathf.Max(s.highestVisualGrade, s.grade) / 2, 0, 10);
        if (s.seafood) return 200 + Mathf.Clamp(Mathf.Max(s.highestVisualGrade, s.grade) / 2, 0, 10);
        if (s.worldTree) return 100 + Mathf.Clamp(Mathf.Max(s.highestVisualGrade, s.grade) / 2, 0, 10);
        return ForgeSwordEvolution.ResolveId(Mathf.Max(s.highestVisualGrade, s.grade), s.visualParent, s.visualBranch);
    }

    public static void Discover(ForgeSword sword, bool notify = true)
    {
        if (!sword || sword.broken || sword.debugSpawned) return;
        int id = Id(sword);
        ForgeAchievements.Observe(sword, notify);
        var found = Find(id);
        if (found == null)
        {
            // The id uses the highest visual grade, but best records only the current grade.
            Discoveries.entries.Add(new ForgeDiscovery { id = id, best = sword.grade });
            dirty = true;
            revision++;
            // Id 1 and ids missing from the catalogue never raise Discovered.
            if (notify && id != 1)
            {
                var entry = System.Array.Find(Entries, e => e.id == id);
                if (entry != null) Discovered?.Invoke(entry);
            }
        }
        else if (found.best < sword.grade) { found.best = sword.grade; dirty = true; revision++; }
        if (dirty && !ForgeSaveStore.DeferredBusy)
        {
            int captured = revision;
            ForgeSaveStore.WriteDeferred("codex", Discoveries, ok =>
            {
                if (ok && revision == captured) dirty = false;
            });
        }
    }

    public static void Seen(int id)
    {
        var found = Find(id);
        // Marking an entry seen is saved at once, through a synchronous write.
        if (found != null && !found.seen) { found.seen = true; dirty = true; revision++; Flush(); }
    }
    public static bool Flush()
    {
        if (!dirty) return true;
        bool ok = ForgeSaveStore.Write("codex", Discoveries);
        // On a failed write, the change stays marked dirty for a later attempt.
        if (ok) dirty = false;
        return ok;
    }

    public static void Reload()
    {
        // Deferred writes are flushed and unsaved changes written before the cache is dropped. The
        // next access then reloads from disk.
        ForgeSaveStore.FlushDeferred();
        Flush();
        discoveries = null;
        // Any changes that failed to save are discarded here, and the next access reloads from
        // disk.
        dirty = false;
        revision++;
    }


    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset() { discoveries = null; catalogue = null; dirty = false; textures.Clear(); Discovered = null; }
}

public sealed class ForgeCodexCatalogueAsset : ScriptableObject { public ForgeCodexEntry[] entries; }
