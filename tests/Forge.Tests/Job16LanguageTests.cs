/*
 * From the Home menu, switches the language to Korean and checks that menu and world labels change
 * and that the interface font becomes the one named ko. It then reopens Home and expects the
 * Korean choice and labels to remain.
 */
using Xunit;

// Job 16: Home → Language → a language relabels the menu and the scene, changes the font and persists.
public class Job16LanguageTests
{
    [Fact]
    public void ChoosingKoreanRelabelsMenuAndSceneAndPersists()
    {
        string data = MenuKit.Home();
        MenuKit.Click("Language"); MenuKit.Click("English");
        // In English the ticket title shows the Korean text beside the English one; after the
        // switch both halves read in Korean.
        Assert.Contains("추 첨 표: DRAW TABLE", JobKit.Do("world"));
        Assert.Equal("scene.ticket_title", ForgeLocalization.KeyForKorean("추 첨 표"));

        MenuKit.Click("한국어");
        string screen = JobKit.Do("screen"), world = JobKit.Do("world");
        Assert.Contains("] 언어", screen);
        Assert.Contains("] 뒤로", screen);
        Assert.Contains("추 첨 표: 추 첨 표", world);
        Assert.Contains("Anvil tile 4: 성공", world);
        Assert.Equal("ko", JobKit.Room.interfaceFont.name);

        // Reopening Home with the data taken before the switch still shows Korean, so the choice
        // outlives the restart.
        MenuKit.Home(1, data);
        Assert.Equal("ko", ForgeLocalization.LanguageCode);
        Assert.Contains("Anvil tile 5: 대성공", JobKit.Do("world"));
        Assert.Contains("] 설정", JobKit.Do("screen"));
    }
}
