/*
 * Builds one anonymous gameplay and frame-timing record per round, but only while the anonymous
 * logs setting is 1. Strike events, purchase calls and per-frame sampling feed the live Entry.
 * Enqueue copies it into a queue of at most 64 entries, which is written to disk after each
 * change. Send posts the oldest queued entry, one request at a time, and either drops it or backs
 * off. Turning consent off aborts any request in flight and empties the queue on disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

// Small and conservative: one anonymous round aggregate, durably coalesced until accepted.
public sealed class ForgeBalanceTelemetry : MonoBehaviour
{
    public const string Endpoint = "https://telemetry.example/v1/round";
    [Serializable] public sealed class Entry
    {
        public int schema = 1, round;
        public string revision = "contract21-hotfix3";
        public string eventId, runId, kind;
        public string[] relics;
        public double quota, tribute, wallet, seconds;
        public double strikes, breaks, damage, hold, success, great;
        public double fevers, rerolls, swords, peakGrade, misses;
        public double merchantPurchases, relicPurchases, uses;
        public double slowFrames, worstFrameMs, activeFrames, activeFrameMs, framesOver33;
        public double feverFrames, feverSlowFrames, feverWorstMs;
        public double breakFrames, breakSlowFrames, breakWorstMs;
    }
    [Serializable] sealed class Pending { public List<Entry> entries = new(); }

    ForgeRoom room;
    ForgeCampaign campaign;
    Entry current;
    Pending pending = new();
    string path;
    /// <summary>
    /// Starts at -1, which no setting value matches, so the first Update always runs the consent
    /// check.
    /// </summary>
    int consent = -1;
    float nextSend, nextSnapshot, startSeconds;
    bool sending, prompted, settled;
    UnityWebRequest request;
    int consecutiveFailures;
    bool frameWasActive;
    int breakSampleFrames;
    /// <summary>
    /// Static and shared by all instances, so queue writes from any instance run one after another
    /// in call order.
    /// </summary>
    static Task io = Task.CompletedTask;
    public int PendingCount => pending.entries.Count;
    public long LastResponse { get; private set; }
    public bool Enabled => ForgeUserSettings.Data.anonymousLogs == 1;

    public void Initialize(ForgeRoom owner)
    {
        room = owner;
        path = Path.Combine(ForgeSaveStore.Root, "anonymous_queue.json");
        try
        {
            // A queue file of 256 KiB or more is ignored, and an unreadable one is replaced by an
            // empty queue.
            if (File.Exists(path) && new FileInfo(path).Length < 256 * 1024)
                pending = JsonUtility.FromJson<Pending>(File.ReadAllText(path)) ?? new();
        }
        catch { pending = new(); }
        pending.entries ??= new();
        // Drops entries that no longer fit the current schema or the round and GUID rules.
        pending.entries.RemoveAll(x => x == null || x.schema != 1 || x.round < 1 || x.round > 10000 || !Guid.TryParseExact(x.runId, "N", out _) || !Guid.TryParseExact(x.eventId, "N", out _));
        while (pending.entries.Count > 64) pending.entries.RemoveAt(0);
        room.StrikeResolved += OnStrike;
    }

    void Update()
    {
        int value = ForgeUserSettings.Data.anonymousLogs;
        if (value != consent)
        {
            consent = value;
            if (!Enabled)
            {
                request?.Abort();
                pending.entries.Clear();
                current = null;
                campaign = null;
                Persist();
            }
        }
        // Opens the privacy page at most once per component lifetime: when the setting is 0, on
        // the idle start screen, more than 2 s after the level loads.
        if (!prompted && value == 0 && room.StartScreenActive && !room.Busy && Time.timeSinceLevelLoad > 2f && !ForgeLanguageMenu.IsOpen)
        {
            prompted = true;
            var panel = room.GetComponent<ForgeLanguageMenu>();
            panel.Open();
            panel.ShowPage(ForgeLanguageMenu.Page.Privacy);
        }
        if (!Enabled)
        {
            frameWasActive = false;
            return;
        }
        bool activeFrame = Application.isFocused && !ForgeLanguageMenu.IsOpen && !room.StartScreenActive &&
                           !room.TutorialActive && !room.Campaign.finished;
        if (!room.StartScreenActive && !room.TutorialActive)
        {
            if (campaign != room.Campaign || current == null || current.round != room.Campaign.round) BeginRound();
            // A frame is timed only if the previous frame was also active. The first frame after a
            // pause or focus loss, with its long delta, is therefore skipped.
            if (activeFrame && frameWasActive)
            {
                // Discard app pauses and suspend/resume gaps.
                double ms = Time.unscaledDeltaTime * 1000f;
                current.activeFrames++;
                current.activeFrameMs += ms;
                // A 40 ms frame counts toward framesOver33 but not slowFrames. That needs more
                // than 50 ms.
                if (ms > 33.333) current.framesOver33++;
                if (ms > 50) current.slowFrames++;
                current.worstFrameMs = Math.Max(current.worstFrameMs, ms);
                if (room.InFever)
                {
                    current.feverFrames++;
                    if (ms > 50) current.feverSlowFrames++;
                    current.feverWorstMs = Math.Max(current.feverWorstMs, ms);
                }
                // Covers the three active frames after a strike that destroyed a sword.
                if (breakSampleFrames > 0)
                {
                    breakSampleFrames--;
                    current.breakFrames++;
                    if (ms > 50) current.breakSlowFrames++;
                    current.breakWorstMs = Math.Max(current.breakWorstMs, ms);
                }
            }
            // Queues a checkpoint every 120 unscaled seconds until the round is settled.
            if (!settled && Time.unscaledTime >= nextSnapshot) { Enqueue("checkpoint"); nextSnapshot = Time.unscaledTime + 120f; }
        }
        frameWasActive = activeFrame;
        if (!sending && pending.entries.Count > 0 && Time.unscaledTime >= nextSend) StartCoroutine(Send());
    }

    void OnApplicationFocus(bool focused) { frameWasActive = false; breakSampleFrames = 0; }
    void OnApplicationPause(bool paused) { frameWasActive = false; breakSampleFrames = 0; }

    /// <summary>
    /// Runs whenever the campaign object or its round changes. The run id is kept on the campaign,
    /// so every round of one campaign shares it.
    /// </summary>
    void BeginRound()
    {
        campaign = room.Campaign;
        if (string.IsNullOrEmpty(campaign.anonymousRunId)) campaign.anonymousRunId = Guid.NewGuid().ToString("N");
        current = new Entry { runId = campaign.anonymousRunId, round = campaign.round };
        startSeconds = campaign.Record.seconds;
        settled = false;
        breakSampleFrames = 0;
        nextSnapshot = Time.unscaledTime + 120f;
        Enqueue("start");
    }

    void OnStrike(ForgeStrikeResult result)
    {
        if (!Enabled || room.StartScreenActive || room.TutorialActive) return;
        if (campaign != room.Campaign || current == null || current.round != room.Campaign.round) BeginRound();
        current.strikes++;
        // Starts the three-frame break timing window read in Update.
        if (result.destroyed) { current.breaks++; breakSampleFrames = 3; }
        switch (result.outcome)
        {
            case ForgeOutcome.Damage: current.damage++; break;
            case ForgeOutcome.Hold: current.hold++; break;
            case ForgeOutcome.Success: current.success++; break;
            case ForgeOutcome.GreatSuccess: current.great++; break;
        }
    }

    public void RecordSettlement()
    {
        if (!Enabled) return;
        // Starts a round record first if none matches, so a settlement always produces a "settle"
        // entry. The flag then stops checkpoints until the next round begins.
        if (current == null || campaign != room.Campaign || current.round != room.Campaign.round) BeginRound();
        Enqueue("settle");
        settled = true;
    }
    public void Purchase(bool merchant)
    {
        if (!Enabled || current == null) return;
        if (merchant) current.merchantPurchases++; else current.relicPurchases++;
    }
    public void Used() { if (Enabled && current != null) current.uses++; }

    void Enqueue(string kind)
    {
        if (current == null || !Enabled) return;
        // Copies the entry through a JSON round trip, so later counter changes do not alter the
        // queued snapshot.
        var e = JsonUtility.FromJson<Entry>(JsonUtility.ToJson(current));
        e.eventId = Guid.NewGuid().ToString("N");
        e.kind = kind;
        e.quota = room.quota;
        e.tribute = room.delivered;
        e.wallet = campaign.wallet;
        // Seconds played since the round began, clamped at zero.
        e.seconds = Math.Max(0f, campaign.Record.seconds - startSeconds);
        e.fevers = campaign.feverEvents;
        e.rerolls = campaign.rerolls;
        e.swords = room.Swords.Count(s => s && !s.broken);
        e.peakGrade = Math.Max(0, campaign.Record.highestGrade);
        e.misses = campaign.missedTributes;
        e.relics = campaign.relics.Where(r => r != null && !string.IsNullOrEmpty(r.id))
            .Select(relic => relic.id).ToArray();
        // A new checkpoint replaces an older queued checkpoint for the same run and round, so each
        // round has at most one.
        if (kind == "checkpoint")
            pending.entries.RemoveAll(x => x.runId == e.runId && x.round == e.round && x.kind == "checkpoint");
        if (pending.entries.Count >= 64) pending.entries.RemoveAt(0);
        pending.entries.Add(e);
        Persist();
    }

    void Persist()
    {
        // The JSON is built here, before the chained write runs, so that write saves the queue as
        // it was at this call.
        string json = JsonUtility.ToJson(pending);
        string file = path;
        if (string.IsNullOrEmpty(file)) return;
        io = io.ContinueWith(_ =>
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                // Writes to a side file, then replaces or moves it into place, so the file on disk
                // holds a complete queue. Errors are ignored, and the queue stays in memory.
                File.WriteAllText(file + ".tmp", json);
                if (File.Exists(file)) File.Replace(file + ".tmp", file, null);
                else File.Move(file + ".tmp", file);
            }
            catch { }
        });
    }

    IEnumerator Send()
    {
        sending = true;
        var entry = pending.entries[0];
        using var web = new UnityWebRequest(Endpoint, "POST");
        request = web;
        web.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(entry)));
        web.downloadHandler = new DownloadHandlerBuffer();
        web.timeout = 8;
        web.SetRequestHeader("Content-Type", "application/json");
        yield return web.SendWebRequest();
        LastResponse = web.responseCode;
        request = null;
        // A 204, or a 4xx other than 408 and 429, removes the entry and resets the backoff.
        // Anything else, including an aborted request, keeps it for a retry.
        if (web.responseCode == 204 || (web.responseCode >= 400 && web.responseCode < 500 &&
            web.responseCode != 408 && web.responseCode != 429))
        {
            // 4xx means this aggregate itself is invalid; retrying cannot succeed.
            pending.entries.Remove(entry);
            Persist();
            consecutiveFailures = 0;
            nextSend = Time.unscaledTime + 3f;
        }
        else
        {
            // The count is capped at 6, which is also where RetryDelay stops growing.
            consecutiveFailures = Math.Min(6, consecutiveFailures + 1);
            nextSend = Time.unscaledTime + RetryDelay(consecutiveFailures,
                web.GetResponseHeader("Retry-After"), (float)retryRandom.NextDouble());
        }
        sending = false;
    }

    public static float RetryDelay(int failures, string retryAfter, float jitter)
    {
        // Base delay is 30·2^failures: 1 failure gives 60 s, 3 give 240 s, and 6 give 1920 s,
        // capped to 1800 s.
        float delay = Mathf.Min(1800f, 30f * Mathf.Pow(2f, Mathf.Clamp(failures, 1, 6)));
        // A positive Retry-After in seconds can only raise the delay, up to 3600 s. For example,
        // "600" after 1 failure gives 600 s.
        if (double.TryParse(retryAfter, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) &&
            !double.IsNaN(seconds) && seconds > 0) delay = Mathf.Max(delay, (float)Math.Min(3600, seconds));
        else if (DateTimeOffset.TryParse(retryAfter, CultureInfo.InvariantCulture,
                 DateTimeStyles.AssumeUniversal, out var when))
            delay = Mathf.Max(delay, (float)Math.Min(3600, Math.Max(0, (when - DateTimeOffset.UtcNow).TotalSeconds)));
        // Jitter from 0 to 1 adds up to 20%. For example, 2 failures with jitter 0.5 give 120 ×
        // 1.1 = 132 s, and the result never passes 3600 s.
        return Mathf.Min(3600f, delay * (1f + Mathf.Clamp01(jitter) * .2f));
    }

    /// <summary>
    /// An unsettled round is queued as "quit" so its partial data is kept.
    /// </summary>
    void OnApplicationQuit() { if (Enabled && !settled && current != null) Enqueue("quit"); }
    void OnDestroy()
    {
        if (room) room.StrikeResolved -= OnStrike;
        request?.Abort();
    }
    static readonly System.Random retryRandom = new();
}
