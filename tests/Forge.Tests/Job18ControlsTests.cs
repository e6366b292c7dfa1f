using Xunit;

// Job 18: Home → Controls shows the key list; its glossary button shows the item glossary and goes back.
public class Job18ControlsTests
{
    [Fact]
    public void ControlsListTheKeysAndTheGlossaryExplainsTheItems()
    {
        MenuKit.Home();
        MenuKit.Click("Controls");
        string screen = JobKit.Do("screen");
        Assert.Contains("] E\n", screen);
        Assert.Contains("] Interact\n", screen);
        Assert.Contains("] R\n", screen);
        Assert.Contains("] Rewind the last strike\n", screen);

        MenuKit.Click("Item glossary");
        screen = JobKit.Do("screen");
        Assert.Contains("] " + ForgeLocalization.T("items.glossary").Replace("\n", " / "), screen);
        Assert.Contains("Consumables are used at the anvil", screen);
        Assert.DoesNotContain("] Interact\n", screen);

        MenuKit.Click("Controls", 1);                                // the page's own button under the heading
        Assert.Contains("] Interact\n", JobKit.Do("screen"));
    }
}
