using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 17: a returning player skips the opening, takes the free relic, then reads the codex.
public class Job17CodexTests
{
    // A returning player struck in from the start screen: the opening runs and may be skipped.
    internal static string ReturningPlayerAtTheOpening()
    {
        string data = JobKit.Start(1);
        ForgeTutorialProgress.Complete();                            // the opening was watched once before
        JobKit.Do("wait 3", "click 700 750");                        // privacy page: No
        for (int i = 0; i < 30 && !JobKit.Room.TutorialActive; i++) JobKit.Do("click", "wait 0.5");
        return data;
    }

    [Fact]
    public void TheCodexShowsTheDiscoveredSwordAndTheOwnedRelicWithTheirDetails()
    {
        string data = ReturningPlayerAtTheOpening();
        JobKit.Do("wait 1", "key p");
        Assert.True(JobKit.WaitFor(() => JobKit.Room.StarterChoiceActive));
        JobKit.Do("aim Shop slot 1", "key e");
        Assert.True(JobKit.WaitFor(() => !JobKit.Room.TutorialActive && JobKit.Room.Swords.Count == 3 && !JobKit.Room.IssuingSwords));
        string relic = JobKit.Room.Campaign.relics.First(r => r != null && r.rank > 0).id;

        JobKit.Do("key escape"); MenuKit.Click("Codex");
        string screen = JobKit.Do("screen");
        Assert.Contains("] 1 / 78", screen);
        Assert.Contains("] Old Sword", screen);
        Assert.Contains("] Best grade  +0", screen);
        MenuKit.Click("All swords");                                 // family filter → the plain line
        MenuKit.Click("+0");
        Assert.Contains("] Plain line", JobKit.Do("screen"));
        Assert.True(ForgeCodex.Find(1).seen);
        Assert.Contains("seen\\\":true", File.ReadAllText(Path.Combine(data, "Save", "codex.json")));

        MenuKit.Click("Relics"); MenuKit.Click("Show all");          // filter → found only
        screen = JobKit.Do("screen");
        var item = ForgeEconomy.Item(relic);
        Assert.Contains("] Known 3 / 99", screen);                  // the three starter offers were seen
        MenuKit.Click(item.name);
        Assert.Contains("] " + item.desc, JobKit.Do("screen"));
        MenuKit.Click("Found only"); MenuKit.Click("Unlocked only"); // → all again; a locked relic shows its condition
        for (int i = 0; i < 3; i++) MenuKit.Click("‹");
        JobKit.Do("click 645 773");                                  // Royal Nail, unlocked by a cleared contract
        Assert.Contains("Unlock condition / Clear a contract.", JobKit.Do("screen"));

        JobKit.Room.Campaign.relics[1] = new ForgeRelic { id = "ember", rank = 1 };
        ForgeCodex.ObserveRelics(JobKit.Room.Campaign);              // recorded, not yet written
        ForgeCodex.Reload();
        Assert.True(ForgeCodex.FoundRelic("ember"));
    }
}
