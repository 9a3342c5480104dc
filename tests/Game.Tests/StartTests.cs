/*
 * Drives the app through scripted taps, swipes and waits, then checks the text of the panels
 * shown, from the start-up warning through the home carousel to mode selection. Start relaunches
 * the app mid-test so later checks see what the first run saved in the preferences.
 */
using UnityEngine;
using Xunit;

/// <summary>Jobs 1 to 3: start-up, the home screen, and mode selection.</summary>
public class StartTests : GameTest
{
    [Fact]
    public void StartUpShowsTheWarningThenTheHomeIntro()
    {
        Assert.Contains("[WarningPanel] Be aware of your surroundings", Screen());
        // Tapping Continue and then waiting 3 seconds is the prefix every test here uses to get
        // from the warning to the home screen.
        string home = Run("tap ContinueButton", "wait 3", "show");
        Assert.Contains("[HomePanel] RUSH | AROUND | THE AR RUNNING GAME | SINGLE", home);
        Assert.DoesNotContain("[WarningPanel]", home);
    }

    [Fact]
    public void HomeSwipesBetweenSingleAndMultiAndStartShowsHelpOnlyOnFirstStart()
    {
        Run("tap ContinueButton", "wait 3");
        Assert.Contains("| MULTI |", Run("swipe left", "show"));
        Assert.Contains("| SINGLE |", Run("swipe right", "show"));
        // The help panel shows on this first start. After Start relaunches below, the same path
        // must leave it hidden, so the record that help was seen has to survive the restart.
        string modes = Run("tap StartButton", "wait 1", "show");
        Assert.Contains("[ModeSelectionPanel] SINGLE PLAYER | TIK TOK MINUTE | PLAY", modes);
        Assert.Contains("[HelpPanel]", modes);
        Assert.DoesNotContain("[HelpPanel]", Run("tap CloseHelpButton", "wait 1", "show"));

        Start();
        Assert.DoesNotContain("[HelpPanel]", Run("tap ContinueButton", "wait 3", "tap StartButton", "wait 1", "show"));
    }

    [Fact]
    public void ModeSelectionShowsLockHintsAndUnlocksFromTheBestScore()
    {
        Run("tap ContinueButton", "wait 3", "tap StartButton", "wait 1", "tap CloseHelpButton", "wait 1");
        string pickKwik = Run("swipe left", "show");
        Assert.Contains("PICK KWIK | BEST | 0 | SCORE 15 IN  TIK TOK MINUTE TO UNLOCK", pickKwik);
        Assert.DoesNotContain("| PLAY |", pickKwik);
        // Four more swipes from Pick Kwik reach the mode whose lock depends on a Rescue Time under
        // 40 seconds. One swipe back shows Rescue Time itself, with NA as its best because it was
        // never played.
        Assert.Contains("FINISH RESCUE TIME UNDER 40s TO UNLOCK", Run("swipe left", "swipe left", "swipe left", "swipe left", "show"));
        Assert.Contains("RESCUE TIME | BEST | NA |", Run("swipe right", "show"));
        Assert.Contains("[HomePanel]", Run("back", "wait 1", "show"));

        // A saved Tik Tok Minute best of exactly 15 meets the threshold named in the Pick Kwik
        // hint, so after the restart Pick Kwik shows PLAY and no lock text.
        PlayerPrefs.SetInt("speedRunHighScore", 15);
        Start();
        Run("tap ContinueButton", "wait 3", "tap StartButton", "wait 1");
        Assert.Contains("TIK TOK MINUTE | PLAY | Run to as many numbers as you can in 60 seconds | BEST | 15", Screen());
        string unlocked = Run("swipe left", "show");
        Assert.Contains("PICK KWIK | PLAY", unlocked);
        Assert.DoesNotContain("TO UNLOCK", unlocked);
    }
}
