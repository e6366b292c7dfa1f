using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// Job 19: the privacy page's yes queues a round's entries on disk and POSTs them to the receiver: removed on 204,
// kept and retried after RetryDelay when refused; revoking consent clears the queue.
public class Job19PrivacyTelemetryTests
{
    [Fact]
    public void WithConsentEntriesReachTheReceiverRefusedOnesAreRetriedAndRevokingClears()
    {
        using var receiver = TelemetryReceiver.Start(0, 429, 1);
        Environment.SetEnvironmentVariable("FORGE_HOST_MAP", "telemetry.example=127.0.0.1:" + receiver.Port);
        string queue = Path.Combine(JobKit.Start(1), "Save", "anonymous_queue.json");
        ForgeTutorialProgress.Complete();
        JobKit.Do("wait 2.5");
        MenuKit.Click("Yes, send");
        for (int i = 0; i < 30 && !JobKit.Room.TutorialActive; i++) JobKit.Do("click", "wait 0.5");
        JobKit.Do("key p", "wait 2", "aim Shop slot 1", "key e");
        var room = JobKit.Room; var telemetry = room.GetComponent<ForgeBalanceTelemetry>();

        // Frames take real time while waiting on the receiver, so its replies arrive within the simulated seconds.
        Assert.True(JobKit.WaitFor(() => { Thread.Sleep(2); return telemetry.LastResponse == 429; }, 60));
        float refused = Time.unscaledTime;
        Assert.Contains("\"kind\":\"start\"", File.ReadAllText(queue));
        receiver.Status = 204;
        Assert.True(JobKit.WaitFor(() => { Thread.Sleep(1); return receiver.Bodies.Count == 1; }, 120));
        Assert.True(Time.unscaledTime - refused >= 60);                             // RetryDelay(1 failure) ≥ 60 s
        Assert.True(JobKit.WaitFor(() => File.ReadAllText(queue) == "{\"entries\":[]}", 10));

        JobKit.Do("walk Bell", "key e");
        Assert.True(JobKit.WaitFor(() => { Thread.Sleep(1); return receiver.Bodies.Any(b => b.Contains("\"kind\":\"settle\"")); }, 60));
        receiver.Status = 500;                                                      // day 2's "start" stays queued
        Assert.True(JobKit.WaitFor(() => { Thread.Sleep(1); return receiver.Refused == 2 && telemetry.PendingCount == 1 && !room.Busy && !room.IssuingSwords; }, 60));
        JobKit.Do("key escape");
        MenuKit.Click("Settings"); MenuKit.Click("Anonymous statistics"); MenuKit.Click("No");
        Assert.Equal(2, ForgeUserSettings.Data.anonymousLogs);
        Assert.True(JobKit.WaitFor(() => { Thread.Sleep(1); return telemetry.PendingCount == 0 && File.ReadAllText(queue) == "{\"entries\":[]}"; }, 1));
    }
}
