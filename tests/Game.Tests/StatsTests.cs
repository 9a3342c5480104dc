/*
 * Plays rounds through the shared play helpers and checks what the game saves and reports
 * afterwards: the end screen, the game services and analytics lines, and the achievement and level
 * popups. It also checks stats that survive a restart, and the alert shown when the AR session
 * starts in an error state.
 */
using System;
using System.Globalization;
using GoogleARCore;
using UnityEngine;
using Xunit;

/// <summary>Job 5: stats, achievements and levels kept across runs; job 19: the AR error alert.</summary>
public class StatsTests : PlayTest
{
    [Fact]
    public void AScoreOfFifteenUnlocksTheAchievementAndTheNextModeOnTheNextRun()
    {
        StartGame(0);
        Run("tap OkButton");
        Hit();
        Run("tap OkButton");
        Hit();
        Run("wait 3.5");
        // Two hits after the OK taps plus thirteen in this loop make the score of 15 asserted
        // below.
        for (int i = 0; i < 13; i++) Hit();
        // Waiting 61 seconds runs past the 60-second round, so the game-over screen is shown.
        string over = Run("wait 61", "show");
        Assert.Contains("SCORE | 15 | BEST 15", over);
        Assert.Contains("[AchievementPopup] SHARE | SCORE | 15 | SCORED 15 IN TIK TOK MINUTE MODE | NEW ACHIEVEMENT", over);
        Assert.Contains("[game services] score 15 to speed_run", over);
        Assert.Contains("[game services] achievement speed_run_bronze 100%", over);
        Assert.Contains("[analytics] design AchievementUnlocked:GameModes:speed_run_bronze", over);
        Assert.DoesNotContain("[AchievementPopup]", Run("tap ClosePopupButton", "wait 1", "show"));

        // Start relaunches with the saved preferences, so the best score and the count of games
        // played must already have been stored by the round above.
        Start();
        Assert.Equal(15, FitnessHandler.instance.GetSpeedRunHighScore());
        Assert.Equal(1, FitnessHandler.instance.GetGamesPlayed());
        Run("tap ContinueButton", "wait 3", "tap StartButton", "wait 1");
        Assert.Contains("PICK KWIK | PLAY", Run("swipe left", "show"));
    }

    [Fact]
    public void RunningPastAHundredMetresLevelsUpAndAnotherDayExtendsTheStreak()
    {
        // Seeds a total of 95 metres, so 12 more in this round crosses the 100-metre level and
        // gives the 107 asserted after the restart.
        PlayerPrefs.SetFloat("TotalDistanceTravelled", 95);
        // A last login of yesterday makes this start a new consecutive day: days played and the
        // streaks go from 3 to 4, and today's distance of 40 is reset to 0.
        PlayerPrefs.SetString("LastLoginDate", DateTime.Today.AddDays(-1).ToString(CultureInfo.InvariantCulture));
        PlayerPrefs.SetInt("totalNumberOfDaysPlayed", 3);
        PlayerPrefs.SetInt("trackingStreak", 3);
        PlayerPrefs.SetInt("bestStreak", 3);
        PlayerPrefs.SetFloat("todayDistanceTravelled", 40);
        Unlock();
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("en-GB");
        try
        {
            Start();
            Assert.Equal(0, FitnessHandler.instance.GetTodayDistanceTravelled());
            StartGame(0);
            // Only the first walk is expected to count, since today's distance is checked as 12
            // rather than 18.
            Run("walk 12", "walk 6");
            string over = Run("wait 61", "show");
            Assert.Equal(12f, FitnessHandler.instance.GetTodayDistanceTravelled());
            Assert.Contains("[LevelPopup] SHARE | 100 | METERS | BABY'S OUT | LEVEL UP", over);
            Assert.Contains("[analytics] design AchievementUnlocked:Levels:BABY'S OUT", over);
        }
        finally
        {
            // Restores the previous culture even if an assertion fails, so later tests do not run
            // under en-GB.
            CultureInfo.CurrentCulture = culture;
        }

        Start();
        Assert.Equal(107f, FitnessHandler.instance.GetDistanceTravelled());
        Assert.Equal(4, FitnessHandler.instance.GetTotalNumberOfDaysPlayed());
        Assert.Equal(4, FitnessHandler.instance.GetBestStreak());
    }

    [Fact]
    public void AnArSessionErrorShowsTheToastAndTheAlertThatOpensTheAppSettings()
    {
        try
        {
            // Forces the AR session to report a missing camera permission before start-up. It is
            // reset to null in the finally block so other tests get a normal session.
            Session.simulatedStatus = SessionStatus.ErrorPermissionNotGranted;
            Start();
            Assert.Contains("[phone] toast: Camera permission is needed to run this application.", Printed);
            string start = Run("show");
            Assert.Contains("[CameraAlert] CAMERA PERMISSION NEEDED", start);
            string close = Run("tap OpenSettingsButton", "wait 1");
            // The settings button opens this app's details page and also closes the alert.
            Assert.Contains("[phone] start activity android.settings.APPLICATION_DETAILS_SETTINGS package:com.example.rusharound", close);
            Assert.DoesNotContain("[CameraAlert]", Screen());
        }
        finally
        {
            Session.simulatedStatus = null;
        }
    }
}
