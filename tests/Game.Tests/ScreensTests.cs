/*
 * Seeds player prefs, rebuilds the scene and taps through the activity, profile, settings and home
 * screens. It checks colours, texts, saved settings, the order in which back closes screens, and
 * the printed sound lines. Prefs written before Start are the ones the scene reads, and a second
 * Start within a Fact shows what survives a restart. Find sees only active objects, so each lookup
 * comes after the taps that open its panel.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 6, 7, 8, 14 and 17: activity, profile, settings, the back key and sound.</summary>
public class ScreensTests : PlayTest
{
    static Transform Find(string name) => Engine.FindActive(name).transform;

    [Fact]
    public void ActivityColoursBadgesAndLevelsFromTheStatsAndShowsTodaysFigures()
    {
        PlayerPrefs.SetInt("speedRunHighScore", 20);
        PlayerPrefs.SetFloat("TotalDistanceTravelled", 300);
        PlayerPrefs.SetInt("todayGamesPlayed", 2);
        // A last login of today keeps todayGamesPlayed at 2, which the stats row later shows.
        PlayerPrefs.SetString("LastLoginDate", System.DateTime.Today.ToString());
        Start();
        Run("tap ContinueButton", "wait 3", "tap ActivityButton", "wait 1");
        var row = Find("Row0").Find("Parent");
        // With a speed-run best of 20, the first badge takes colour 0 and the second does not.
        Assert.Equal(Scene.PlayerColors[0], row.GetChild(1).GetChild(0).GetComponent<Image>().color);
        Assert.NotEqual(Scene.PlayerColors[0], row.GetChild(2).GetChild(0).GetComponent<Image>().color);

        string levels = Run("swipe left", "wait 1", "show");
        // 300 m of total distance shows on the levels page and gives the mask a width of 180.
        Assert.Contains("| 300.00 m |", levels);
        Assert.DoesNotContain("TIK TOK MINUTE", levels);
        Assert.Equal(180f, ((RectTransform)Find("Mask")).sizeDelta.x, 1);
        Assert.Equal(Scene.PlayerColors[1], Find("Level1").GetChild(0).GetChild(0).GetComponent<Image>().color);

        string stats = Run("tap STATSTab", "wait 1", "show");
        Assert.Contains("BADGES | LEVELS | STATS | 300.00 m | 0 sec | 0 | 0 | 0 | 0.00 m | 0 sec | 2 | CLOSE", stats);
        // Two swipes right return to the page that lists the modes.
        Assert.Contains("TIK TOK MINUTE", Run("swipe right", "wait 1", "swipe right", "wait 1", "show"));
    }

    [Fact]
    public void ProfileSplitsTheDeviceNameAndTogglesColourAndFigure()
    {
        Run("tap ContinueButton", "wait 3", "tap SettingsButton", "wait 1", "tap ProfileButton", "wait 1");
        // The device name is shown as GUEST plus four digits, with RUNNER beneath it.
        Assert.Matches(@"\| GUEST\d{4} \| RUNNER \|", Screen());
        var handler = ProfileHandler.instance;
        Assert.Equal(Scene.PlayerColors[0], handler.colorButton.color);
        // Tapping colour steps from colour 0 to 1; the name and the figure sprite follow it.
        Run("tap ColorButton");
        Assert.Equal(Scene.PlayerColors[1], handler.colorButton.color);
        Assert.Equal(Scene.PlayerColors[1], handler.playerName.color);
        Assert.Equal(handler.sprites[1], handler.Image.sprite);
        // The figure button flips the sprite back to 0 without changing the colour.
        Run("tap FigureButton");
        Assert.Equal(handler.sprites[0], handler.Image.sprite);
        Assert.DoesNotContain("[ProfilePanel]", Run("tap CloseProfileButton", "wait 1", "show"));
    }

    [Fact]
    public void MuteIsKeptAcrossRunsAndTheLinksAndPanelsOpen()
    {
        Run("tap ContinueButton", "wait 3", "tap SettingsButton", "wait 1");
        // Mute pauses the audio listener, and the button then offers UNMUTE.
        Assert.Contains("| UNMUTE |", Run("tap MuteButton", "show"));
        Assert.True(AudioListener.pause);
        string links = Run("tap TwitterButton", "tap FacebookButton", "tap MoreGamesButton");
        Assert.Contains("[phone] open URL https://twitter.com/examplegames", links);
        Assert.Contains("[phone] open URL https://www.facebook.com/examplegames", links);
        Assert.Contains("[phone] open URL https://play.google.com/store/apps/dev?id=0000000000000000000", links);
        Assert.Contains("[BuyPremiumPanel] GO PREMIUM: NO ADS, YOUR RUN'S DETAILS | 1.99 USD", Run("tap BuyPremiumButton", "wait 1", "show"));
        Assert.DoesNotContain("[BuyPremiumPanel]", Run("tap ClosePremiumButton", "wait 1", "show"));

        Start();
        // The mute choice is read back on restart, so the listener starts paused.
        Assert.True(AudioListener.pause);
        Assert.Contains("| UNMUTE |", Run("tap ContinueButton", "wait 3", "tap SettingsButton", "wait 1", "show"));
        Run("tap MuteButton");
        Assert.False(AudioListener.pause);
    }

    [Fact]
    public void BackClosesEachScreenInTurnAndQuitsFromHome()
    {
        Run("tap ContinueButton", "wait 3", "tap SettingsButton", "wait 1", "tap ProfileButton", "wait 1");
        // Each back press prints the screen it closes and returns one level up.
        Assert.Contains("Share Stats Back Button", Run("back", "wait 1"));
        Assert.Contains("[SettingsPanel]", Screen());
        Assert.Contains("Settings Back Button", Run("back", "wait 1"));
        Run("tap StartButton", "wait 1");
        Assert.Contains("Help Back Button", Run("back", "wait 1"));
        Assert.Contains("Mode Selection Back Button", Run("back", "wait 1"));
        Run("tap StartButton", "wait 1", "tap PlayButton", "wait 1");
        Assert.Contains("Detection Panel Back Button", Run("back", "wait 1"));
        Assert.Contains("[ModeSelectionPanel]", Screen());
        Run("back", "wait 1");
        Assert.Contains("[HomePanel]", Screen());
        // Back on the home panel quits the application.
        Assert.Contains("[phone] application quit", Run("back"));
    }

    [Fact]
    public void MenuMusicGameMusicCheersTapsAndSwipesPlay()
    {
        // The constructor's Start printed the menu music, and no Run has cleared the buffer yet.
        Assert.Contains("[sound] MenuMusic: menu theme", Printed);
        Assert.Contains("[sound] Swipe: swipe", Run("tap ContinueButton", "wait 3", "swipe left"));
        Unlock();
        Start();
        Assert.Contains("[sound] ButtonTap: tap", Run("tap ContinueButton", "wait 3", "tap StartButton", "wait 1"));
        PlaceOnFloor();
        string play = Run("walk 6", "tap TapButton", "wait 4");
        Assert.Contains("[sound] GameMusic: game theme", play);
        Assert.Contains("[sound] Ambience: crowd", play);
        // two points between the five-second checks earn a cheer on the next point
        Run("wait 5");
        // Two hits come after a five-second wait, then three more seconds pass before the third
        // hit, whose output is expected to hold the cheer.
        Hit();
        Hit();
        Run("wait 3");
        Assert.Contains("[sound] Cheer: cheer", Hit());
        // Leaving a finished game switches back to the menu music.
        Assert.Contains("[sound] MenuMusic: menu theme", Run("wait 61", "tap GameOverHomeButton", "wait 1"));
    }
}
