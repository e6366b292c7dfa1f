using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// Clicks the GUI text a player reads on the screen (the first drawn with that text, or the nth from 0).
static class MenuKit
{
    public static string Click(string text, int nth = 0)
    {
        var rect = GUIDriver.Texts.Where(t => t.Text == text).ElementAt(nth).Rect;
        return JobKit.Do(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", rect.center.x, rect.center.y));
    }

    // A new player at the start screen: the privacy page that opens by itself is dismissed, then Home shows.
    public static string Home(int seed = 1, string data = null)
    {
        data = JobKit.Start(seed, data);
        JobKit.Do("wait 3", "key escape");
        return data;
    }
}

// Job 15: Home → Settings → audio / input / display tabs and the relic-slot mod; kept for the next start.
public class Job15SettingsTests
{
    [Fact]
    public void SettingsChangedInTheMenuAreSavedAndAppliedOnTheNextStart()
    {
        string data = MenuKit.Home();
        MenuKit.Click("Settings"); MenuKit.Click("›", 1);            // the mod's "Swords a day" 3 → 4
        MenuKit.Click("Audio"); JobKit.Do("click 959 433");         // the middle of the master volume track
        Assert.Contains("] 50%", JobKit.Do("screen"));
        MenuKit.Click("Back"); MenuKit.Click("Input"); MenuKit.Click("Off");
        MenuKit.Click("Back"); MenuKit.Click("Display");
        MenuKit.Click("Borderless"); MenuKit.Click("Fullscreen");    // mode 1, exclusive fullscreen, and back
        MenuKit.Click("›", 3); MenuKit.Click("›", 4);                 // after the mod's three: resolution 1920 → 1280, frame rate 60 → 90
        MenuKit.Click("Apply");
        Assert.Equal(1280, Screen.width);
        Assert.Contains("] 12 s", JobKit.Do("screen"));
        JobKit.Do("wait 12.5");                                      // unanswered: the preview reverts
        Assert.Equal(1920, Screen.width);
        MenuKit.Click("›", 3); MenuKit.Click("Apply"); MenuKit.Click("Confirm");

        MenuKit.Home(2, data);                                       // the game starts again on the same data
        var settings = ForgeUserSettings.Data;
        Assert.Equal(.5f, settings.master, 2);
        Assert.Equal(.5f, AudioListener.volume, 2);
        Assert.True(settings.invertY);
        Assert.Equal((1280, 720), (Screen.width, Screen.height));
        Assert.Equal(90, Application.targetFrameRate);
        Assert.Equal(4, ForgeSlotsMod.DailySupply());
        MenuKit.Click("Settings"); MenuKit.Click("Audio"); MenuKit.Click("Reset to defaults");
        Assert.Equal(1f, AudioListener.volume);
        Assert.Equal(1280, Screen.width);                            // the display choice stays
    }

    [Fact]
    public void AGameInAWindowStaysInItThroughAPreviewAndItsRevert()
    {
        JobKit.Start();
        Screen.fullScreenMode = FullScreenMode.Windowed;             // the player runs the game in a window
        JobKit.Do("wait 3", "key escape");
        MenuKit.Click("Settings"); MenuKit.Click("Display");
        Assert.Contains("] Windowed", JobKit.Do("screen"));
        MenuKit.Click("›", 3); MenuKit.Click("Apply");
        Assert.Equal((1280, FullScreenMode.Windowed), (Screen.width, Screen.fullScreenMode));
        JobKit.Do("wait 12.5");
        Assert.Equal((1920, FullScreenMode.Windowed), (Screen.width, Screen.fullScreenMode));
    }
}
