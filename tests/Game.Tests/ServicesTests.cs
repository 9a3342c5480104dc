/*
 * Exercises the store, cloud save, game-services sign-in, sharing, ads and analytics by reading
 * the lines each service prints. Prefs, a cloud_store.txt file in the data folder and an
 * environment variable are set up before Start, so the rebuilt scene picks them up. The file holds
 * one tab-separated key and value per line. Billing.RecordPurchaseForTest seeds a purchase, and
 * setting GAME_SERVICES to offline makes sign-in fail. Capture clears the output with an empty Run
 * before calling an action directly, so the returned text holds only that action's lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Events;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

/// <summary>Jobs 9 to 13 and the profile's share: store, cloud, game services, ads and analytics.</summary>
public class ServicesTests : PlayTest
{
    [Fact]
    public void TheUnpaidStoreFailsThePurchaseAndFindsNothingToRestore()
    {
        Run("tap ContinueButton", "wait 3", "tap RemoveAdsButton", "wait 1");
        Assert.Contains("[BuyPremiumPanel] GO PREMIUM: NO ADS, YOUR RUN'S DETAILS | 1.99 USD", Screen());
        string buy = Run("tap PurchaseButton", "wait 1");
        // With no recorded purchase, buying prints a failure alert.
        Assert.Contains("[alert] Purchase Failed: Try again later! [Okay]", buy);
        // The extra two seconds check that no further error follows the failure.
        Assert.DoesNotContain("couldn't be started", Run("wait 2"));
        Assert.Contains("[alert] Failed!: Purchase was not found [Okay]", Run("tap RestoreButton", "wait 1"));
        // BoughtPremium is stored as the string False, not as a bool.
        Assert.Equal("False", PlayerPrefs.GetString("BoughtPremium"));
        Assert.Contains("REMOVE ADS", Run("tap ClosePremiumButton", "wait 1", "show"));
    }

    [Fact]
    public void ARecordedPurchaseGivesPremiumStatsAndNoAds()
    {
        Unlock();
        Start();
        // The purchase is recorded after Start but before the tap, so PurchaseButton finds it and
        // reports it as restored.
        Billing.RecordPurchaseForTest("premium_upgrade");
        Assert.Contains("[alert] Success!: Purchase restored [Okay]", Run("tap ContinueButton", "wait 3", "tap RemoveAdsButton", "wait 1", "tap PurchaseButton", "wait 2"));
        Assert.Equal("True", PlayerPrefs.GetString("BoughtPremium"));
        Assert.DoesNotContain("REMOVE ADS", Screen());
        Run("tap StartButton", "wait 1", "tap PlayButton", "wait 1", "tap OkButton", "wait 2", "tap OkButton", "tap PlaceButton", "wait 3", "tap OkButton");
        Run("walk 6", "tap TapButton", "wait 4", "walk 12");
        string over = Run("wait 61", "show");
        // Premium replaces the GO PREMIUM prompt with the run's figures; the walk from tile 6 to
        // 12 is recorded as 6M.
        Assert.Contains("[GameOverPanel] DISTANCE | 6M | DURATION | 60s | CALORIES | PLAY AGAIN", over);
        // Neither game over nor PLAY AGAIN prints any ad line.
        Assert.DoesNotContain("[ads]", over + Run("tap PlayAgain", "wait 1"));
    }

    [Fact]
    public void CloudSyncMergesEachStatTheLargerWinsAndTheShorterRescueTime()
    {
        // The folder must exist before the file is written, since Start has not created it for
        // this file.
        Directory.CreateDirectory(dataFolder);
        File.WriteAllLines(Path.Combine(dataFolder, "cloud_store.txt"), new[] { "TIK_TOK_MINUTE\t40", "RESCUE_TIME\t20", "PICK_KWIK\t3" });
        // Local pick quick is 12 against the cloud's 3, and local rescue time is 30 against the
        // cloud's 20.
        PlayerPrefs.SetInt("pickQuickHighScore", 12);
        PlayerPrefs.SetFloat("restoreTimeMinDuration", 30);
        Start();
        Run("tap ContinueButton", "wait 3", "tap SettingsButton", "wait 1");
        Assert.Contains("| CLOUD SYNC ON |", Run("tap CloudSyncButton", "show"));
        // The file's TIK_TOK_MINUTE entry is read back through GetSpeedRunHighScore, and the
        // larger 40 wins.
        Assert.Equal(40, FitnessHandler.instance.GetSpeedRunHighScore());
        Assert.Equal(20f, FitnessHandler.instance.GetRestoreTimeDuration());
        // The local 12 beat the cloud's 3, so it is written back to the file.
        Assert.Contains("PICK_KWIK\t12", File.ReadAllText(Path.Combine(dataFolder, "cloud_store.txt")));

        File.WriteAllLines(Path.Combine(dataFolder, "cloud_store.txt"), new[] { "DEFUSE_RUN\t33" });
        // Sync stays on across the restart, so DEFUSE_RUN 33 is merged at Start while the earlier
        // merged values remain.
        Start();
        Assert.Equal(33, FitnessHandler.instance.GetDefuseRunHighScore());
        Assert.Equal(40, FitnessHandler.instance.GetSpeedRunHighScore());
        Assert.Equal(20f, FitnessHandler.instance.GetRestoreTimeDuration());
        Assert.Contains("| CLOUD SYNC OFF |", Run("tap ContinueButton", "wait 3", "tap SettingsButton", "wait 1", "tap CloudSyncButton", "show"));
        // With sync turned off, the cloud's 50 is ignored and 33 stays.
        File.WriteAllLines(Path.Combine(dataFolder, "cloud_store.txt"), new[] { "DEFUSE_RUN\t50" });
        Start();
        Assert.Equal(33, FitnessHandler.instance.GetDefuseRunHighScore());
    }

    [Fact]
    public void SignInReportsEachBestToItsBoardAndTheViewsNeedASignedInPlayer()
    {
        PlayerPrefs.SetInt("defuseRunHighScore", 12);
        PlayerPrefs.SetInt("tickTockHighScore", 30);
        PlayerPrefs.SetInt("turningDialHighScore", 14);
        PlayerPrefs.SetFloat("restoreTimeMinDuration", 25);
        Start();
        // Bests are reported during sign-in at Start, before any Run clears the output.
        Assert.Contains("[game services] score 12 to defuse_run", Printed);
        Assert.Contains("[game services] score 30 to ticking_clock", Printed);
        // The rescue time of 25 is reported as 2500.
        Assert.Contains("[game services] score 2500 to restore_time", Printed);
        Assert.Contains("[game services] score 14 to turning_dial", Printed);
        string views = Run("tap ContinueButton", "wait 3", "tap LeaderboardButton", "tap AchievementsButton");
        // Modes with no stored best are listed at 0.
        Assert.Contains("[game services] leaderboards (default, ALL_TIME): speed_run 0, pick_quick 0, ticking_clock 30, restore_time 2500, turning_dial 14, defuse_run 12", views);
        Assert.Contains("[game services] achievements:", views);
        try
        {
            // Parallel runs are disabled for the assembly, so no other Fact sees this variable
            // while it is set.
            Environment.SetEnvironmentVariable("GAME_SERVICES", "offline");
            Start();
            Assert.Contains("[game services] sign-in failed", Printed);
            // After a failed sign-in, opening the leaderboard shows a toast and saves loginDenied
            // as True.
            Assert.Contains("[phone] toast: Game Center NA", Run("tap ContinueButton", "wait 3", "tap LeaderboardButton"));
            Assert.Equal("True", PlayerPrefs.GetString("loginDenied"));
        }
        finally
        {
            // Clearing the variable in finally lets later Facts in the same process sign in again.
            Environment.SetEnvironmentVariable("GAME_SERVICES", null);
        }
    }

    [Fact]
    public void SharingPrintsTheSheetAndBringsThePanelsBack()
    {
        Run("tap ContinueButton", "wait 3", "tap SettingsButton", "wait 1", "tap ProfileButton", "wait 1");
        Assert.Contains("[share sheet] Hey! Check out my profile in RushARound!", Run("tap ShareButton"));
        // After the share sheet, the profile panel is back with its buttons.
        Assert.Contains("| SHARE | FIGURE | CLOSE", Screen());
        Run("tap CloseProfileButton", "wait 1");

        var fitness = FitnessHandler.instance;
        // Called directly; after two seconds its share carries a screenshot and the popup's first
        // child is still shown.
        fitness.ShowAchievementUnlocked(true);
        Run("wait 2");
        Assert.Contains("[share sheet] I unlocked an achievement in RushARound! [screenshot]", Run("tap ShareButton"));
        Assert.True(fitness.achievementUnlocked.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void AnAdIsRequestedAtGameOverAndShownWhenLeaving()
    {
        Unlock();
        Start();
        StartGame(3);
        // FOUR GO's short timer ends within five seconds, and the ad is requested then but shown
        // only on leaving.
        Assert.Contains("[ads] interstitial requested", Run("wait 5"));
        Assert.Contains("[ads] interstitial showing", Run("tap GameOverHomeButton", "wait 1"));
        // isAdPlaying must be false again once the ad is done.
        Assert.False(AndroidHandler.instance.isAdPlaying);
    }

    [Fact]
    public void AnalyticsSendsTheDesignAndProgressionEventIds()
    {
        Unlock();
        Start();
        // Three swipes select FOUR GO; backing out of detection sends a fail event.
        string single = Run("tap ContinueButton", "wait 3", "tap StartButton", "wait 1", "swipe left", "swipe left", "swipe left", "tap PlayButton", "wait 1", "back", "wait 1");
        Assert.Contains("[analytics] design SinglePlayer:Fourgo:Select", single);
        Assert.Contains("[analytics] design SinglePlayer:Fourgo:Fail:Game", single);
        PlaceOnFloor();
        Assert.Contains("[analytics] design SinglePlayer:Fourgo:Start", Printed);
        // Nine seconds cover the start delay and FOUR GO's timer, so the completion event is sent.
        Assert.Contains("[analytics] design SinglePlayer:Fourgo:Complete", Run("walk 6", "tap TapButton", "wait 9"));

        Assert.Contains("[analytics] progression Complete world1:level2 score 40", Capture(() => GA_Progression.NewEvent(GAProgressionStatus.Complete, "world1", "level2", 40, new Dictionary<string, object>())));
        // With no score or further levels, the line must end right after world1; Capture strips
        // carriage returns so the newline check holds on any platform.
        Assert.Contains("[analytics] progression Start world1\n", Capture(() => GA_Progression.NewEvent(GAProgressionStatus.Start, "world1", null)));
    }

    string Capture(Action action)
    {
        // An empty Run clears the buffer without sending any command.
        Run();
        action();
        return Printed.Replace("\r", "");
    }
}
