/*
 * Keeps the player's per-mode records, lifetime and daily play totals, day streaks and walked
 * distance in PlayerPrefs, and turns finished games into leaderboard posts, achievement tiers and
 * distance levels shown on animated panels. Start registers the singleton, and InitializeStats
 * loads every value, clears the daily counters on a new day and hands off to the CloudSyncHandler
 * on the same GameObject. ResetValues must run before a game so that UpdateCurrentDistance has a
 * start point, and SetStats runs after the game to fold in the results. The public setters change
 * only memory; UpdateSyncedValues then writes everything back to PlayerPrefs and to the activity
 * view.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI.ProceduralImage;
using UnityEngine.UI;
using System;
using System.Globalization;

    public class FitnessHandler : MonoBehaviour
    {
/// <summary>
/// Set by Start only when still null, so a later FitnessHandler leaves the first one in place.
/// </summary>
public static FitnessHandler instance = null;
        private int speedRunHighScore;
        private int tickTockHighScore;
        private int pickQuickHighScore;
        private int defuseRunHighScore;
        /// <summary>
        /// Best Restore Time result, where lower is better; -1 means no run has been recorded yet,
        /// which InitializeStats uses as its default and SetStats tests for.
        /// </summary>
        private float restoreTimeMinDuration;
        private int turningDialHighScore;

        private int totalGames;
        private int totalMultiplayerGames;

        private float totalGameDuration;

        private float totalDistanceTravelled;
        /// <summary>
        /// Distance for the game in progress: summed by UpdateCurrentDistance, zeroed by
        /// ResetValues and InitializeStats, and added to the total and daily sums in SetStats.
        /// </summary>
        private float currentdistanceTravelled;

        private int totalNumberOfDaysPlayed;
        private int trackingStreak;
        private int bestStreak;
        /// <summary>
        /// Holds DateTime.Today formatted with the invariant culture; InitializeStats and
        /// EvaluateDays compare it as a string with today's date in the same format to detect a new
        /// day.
        /// </summary>
        private String LastLoginDate;
        /// <summary>
        /// Daily counters; InitializeStats zeroes these three when at least one day has passed
        /// since LastLoginDate.
        /// </summary>
        private float todayDistanceTravelled;
        private float todayDuration;
        private int todayGamesPlayed;


        /// <summary>
        /// Name of the last activator child reached; "6" is the activator ResetValues uses as the
        /// start point.
        /// </summary>
        public String prevTag = "6";
        /// <summary>
        /// World position of the activator named by prevTag, the start of the next distance
        /// segment.
        /// </summary>
        private Vector3 pos1;

        /// <summary>
        /// Result that GetHighScore returns, set by the single-player branch of SetStats: the
        /// mode's record, or the shortest duration for Restore Time.
        /// </summary>
        private float returnValue;


        /// <summary>
        /// Four ascending tiers per score mode, indexed 0 to 3; the matching next* field holds the
        /// lowest tier not yet reached, or int.MaxValue once all four are reached.
        /// </summary>
        private int[] SpeedRunAchievement = { 15, 20, 25, 30 };
        private int[] PickQuickAchievement = { 10, 15, 20, 25 };
        private int[] DefuseRunAchievement = { 10, 20, 30, 40 };
        private int[] TickingClockAchievement = { 25, 50, 100, 150 };
        /// <summary>
        /// Descending, because shorter Restore Time runs are better; after the last tier
        /// nextRestoreTimeAchievement becomes 0f.
        /// </summary>
        private float[] RestoreTimeAchievement = { 40f, 30f, 25f, 20f };
        private int[] TurningDialAchievement = { 10, 15, 20, 25 };

        /// <summary>
        /// Cumulative distance thresholds in the same units as totalDistanceTravelled; values from
        /// 1609 up are shown as miles by dividing by 1609, so 4022.5 shows as 2.5 MILE.
        /// </summary>
        private float[] levels = { 100f, 250f, 500f, 1609f, 4022.5f, 8045f, 16090f, 40225f };
        private int[] MultiplayerGamesPlayedAchievement = { 10, 25, 50, 100 };
        private int[] OverallGamesPlayedAchievement = { 50, 100, 250, 500 };

        /// <summary>
        /// Tier thresholds for bestStreak, counted in consecutive days.
        /// </summary>
        private int[] BestStreakAchievement = { 3, 7, 14, 30 };
        /// <summary>
        /// Parallel to levels: levelNames[i] is the title shown and reported when levels[i] is
        /// reached.
        /// </summary>
        private String[] levelNames = { "BABY'S OUT", "AMAZE-RUNNER	", "'FEET'S OF FURY", "LONG WALK HOME" , "SOLE SURVIVOR" , "HOLY FIT", "LONG DISTANCE RELAY-TIONSHIP", "A RUN TO REMEMBER" };

        private int nextSpeedRunAchievement;
        private int nextPickQuickAchievement;
        private int nextDefuseRunAchievement;
        private int nextTickingClockAchievement;
        private float nextRestoreTimeAchievement;
        private int nextTurningDialAchievement;
        /// <summary>
        /// Distance threshold of the next level; set to -1 after the last level, which
        /// CheckLevelUpgrade's check for a value above 0 relies on.
        /// </summary>
        private float nextLevel;

        public GameObject levelUpgraded;
        public GameObject achievementUnlocked;
        public ActivityHandler activityHandler;
        public Boolean hasInitialized;
        /// <summary>
        /// Stops EvaluateDays from counting the same day more than once; InitializeStats clears it.
        /// </summary>
        private bool evaluatedDays;
        void Start()
    {
        if (instance == null)
        {
            instance = this;

        }
    }
    /// <summary>
    /// Loads every stat from PlayerPrefs, using 0 or the first tier when a key is missing (-1 for
    /// Restore Time). It then zeroes the daily counters if the stored date is at least a day old,
    /// and hands off to cloud sync. The streak and the stored date are not changed here;
    /// EvaluateDays does that when the first game ends.
    /// </summary>
    public void InitializeStats()
        {
        hasInitialized = true;
        speedRunHighScore = PlayerPrefs.HasKey("speedRunHighScore") ? PlayerPrefs.GetInt("speedRunHighScore") : 0;
        pickQuickHighScore = PlayerPrefs.HasKey("pickQuickHighScore") ? PlayerPrefs.GetInt("pickQuickHighScore") : 0;
        defuseRunHighScore = PlayerPrefs.HasKey("defuseRunHighScore") ? PlayerPrefs.GetInt("defuseRunHighScore") : 0;
        tickTockHighScore = PlayerPrefs.HasKey("tickTockHighScore") ? PlayerPrefs.GetInt("tickTockHighScore") : 0;
        restoreTimeMinDuration = PlayerPrefs.HasKey("restoreTimeMinDuration") ? PlayerPrefs.GetFloat("restoreTimeMinDuration") : -1f;
        turningDialHighScore = PlayerPrefs.HasKey("turningDialHighScore") ? PlayerPrefs.GetInt("turningDialHighScore") : 0;
        // Runs after the high scores are loaded and before the totals, streak and tier fields are
        // read.
        transform.GetComponent<IntegrationHandler>().CheckAndAuthenticate();

        totalGames = PlayerPrefs.HasKey("totalGames") ? PlayerPrefs.GetInt("totalGames") : 0;
        totalMultiplayerGames = PlayerPrefs.HasKey("totalMultiplayerGames") ? PlayerPrefs.GetInt("totalMultiplayerGames") : 0;
        totalGameDuration = PlayerPrefs.HasKey("totalGameDuration") ? PlayerPrefs.GetFloat("totalGameDuration") : 0f;
        totalDistanceTravelled = PlayerPrefs.HasKey("TotalDistanceTravelled") ? PlayerPrefs.GetFloat("TotalDistanceTravelled") : 0f;
        currentdistanceTravelled = 0f;

        totalNumberOfDaysPlayed = PlayerPrefs.HasKey("totalNumberOfDaysPlayed") ? PlayerPrefs.GetInt("totalNumberOfDaysPlayed") : 0;
        trackingStreak = PlayerPrefs.HasKey("trackingStreak") ? PlayerPrefs.GetInt("trackingStreak") : 0;
        bestStreak = PlayerPrefs.HasKey("bestStreak") ? PlayerPrefs.GetInt("bestStreak") : 0;
        // On first launch this defaults to today, so the day check below is skipped and
        // EvaluateDays later starts both the streak and the day count at 1.
        LastLoginDate = PlayerPrefs.HasKey("LastLoginDate") ? PlayerPrefs.GetString("LastLoginDate") : DateTime.Today.ToString(CultureInfo.InvariantCulture);
        evaluatedDays = false;

        todayDistanceTravelled  = PlayerPrefs.HasKey("todayDistanceTravelled") ? PlayerPrefs.GetFloat("todayDistanceTravelled") : 0f;
        todayDuration           = PlayerPrefs.HasKey("todayDuration") ? PlayerPrefs.GetFloat("todayDuration") : 0f;
        todayGamesPlayed        = PlayerPrefs.HasKey("todayGamesPlayed") ? PlayerPrefs.GetInt("todayGamesPlayed") : 0;

        nextLevel = PlayerPrefs.HasKey("nextLevel") ? PlayerPrefs.GetFloat("nextLevel") : levels[0];

        nextSpeedRunAchievement         = PlayerPrefs.HasKey("nextSpeedRunAchievement") ? PlayerPrefs.GetInt("nextSpeedRunAchievement") : SpeedRunAchievement[0];
        nextPickQuickAchievement        = PlayerPrefs.HasKey("nextPickQuickAchievement") ? PlayerPrefs.GetInt("nextPickQuickAchievement") : PickQuickAchievement[0];
        nextDefuseRunAchievement        = PlayerPrefs.HasKey("nextDefuseRunAchievement") ? PlayerPrefs.GetInt("nextDefuseRunAchievement") : DefuseRunAchievement[0];
        nextTickingClockAchievement     = PlayerPrefs.HasKey("nextTickingClockAchievement") ? PlayerPrefs.GetInt("nextTickingClockAchievement") : TickingClockAchievement[0];
        nextRestoreTimeAchievement      = PlayerPrefs.HasKey("nextRestoreTimeAchievement") ? PlayerPrefs.GetFloat("nextRestoreTimeAchievement") : RestoreTimeAchievement[0];
        nextTurningDialAchievement      = PlayerPrefs.HasKey("nextTurningDialAchievement") ? PlayerPrefs.GetInt("nextTurningDialAchievement") : TurningDialAchievement[0];


        DateTime myDate = DateTime.Today;
        if (!LastLoginDate.Equals(myDate.ToString(CultureInfo.InvariantCulture)))
        {
            try
            {
                Debug.Log(LastLoginDate);

                // The return value is ignored: if the stored text does not parse, lastLogin stays
                // DateTime.MinValue, the span is huge and the daily counters are reset.
                DateTime.TryParse(LastLoginDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastLogin);
                TimeSpan span = myDate - lastLogin;
                // Example: stored date yesterday, today's date now gives span.Days = 1, so the
                // daily counters go back to 0. A same-day string that differs only in format also
                // gives 0 days and resets nothing.
                if (span.Days >= 1)
                {
                    // Only memory changes here; the zeroed counters reach PlayerPrefs when
                    // UpdateIndices next runs.
                    ResetTodayStats();
                }
            }
            catch (Exception)
            {

            }

        }

            // Runs after all fields are loaded, so the sync handler sees complete local values.
            SyncAndUpdateIndices();
       
    }
    /// <summary>
    /// Writes each tracked value back under the same keys InitializeStats reads, so a renamed key
    /// here would stop that value loading. It then pushes the values to activityHandler slots 0 to
    /// 8, which follow the same numbering as the leaderboard and achievement ids in SetStats.
    /// </summary>
    private void UpdateIndices()
        {
        PlayerPrefs.SetInt("speedRunHighScore", speedRunHighScore);
        PlayerPrefs.SetInt("pickQuickHighScore", pickQuickHighScore);
        PlayerPrefs.SetInt("defuseRunHighScore", defuseRunHighScore);
        PlayerPrefs.SetInt("tickTockHighScore", tickTockHighScore);
        PlayerPrefs.SetFloat("restoreTimeMinDuration", restoreTimeMinDuration);
        PlayerPrefs.SetInt("turningDialHighScore", turningDialHighScore);

        PlayerPrefs.SetInt("totalGames", totalGames);
        PlayerPrefs.SetInt("totalMultiplayerGames", totalMultiplayerGames);
        PlayerPrefs.SetFloat("totalGameDuration", totalGameDuration);
        PlayerPrefs.SetFloat("TotalDistanceTravelled", totalDistanceTravelled);
        PlayerPrefs.SetInt("totalNumberOfDaysPlayed", totalNumberOfDaysPlayed);
        PlayerPrefs.SetInt("trackingStreak", trackingStreak);
        PlayerPrefs.SetInt("bestStreak", bestStreak);
        PlayerPrefs.SetString("LastLoginDate", LastLoginDate);

        PlayerPrefs.SetFloat("nextLevel", nextLevel);

        PlayerPrefs.SetInt("nextSpeedRunAchievement", nextSpeedRunAchievement);
        PlayerPrefs.SetInt("nextPickQuickAchievement", nextPickQuickAchievement);
        PlayerPrefs.SetInt("nextDefuseRunAchievement", nextDefuseRunAchievement);
        PlayerPrefs.SetInt("nextTickingClockAchievement", nextTickingClockAchievement);
        PlayerPrefs.SetFloat("nextRestoreTimeAchievement", nextRestoreTimeAchievement);
        PlayerPrefs.SetInt("nextTurningDialAchievement", nextTurningDialAchievement);

        PlayerPrefs.SetFloat("todayDistanceTravelled",  todayDistanceTravelled);
        PlayerPrefs.SetFloat("todayDuration",           todayDuration);
        PlayerPrefs.SetInt  ("todayGamesPlayed",        todayGamesPlayed);

        activityHandler.SetByHighScore( speedRunHighScore, 0, false, 0f);
        activityHandler.SetByHighScore( pickQuickHighScore, 1, false, 0f);
        activityHandler.SetByHighScore( defuseRunHighScore, 2, false, 0f);
        activityHandler.SetByHighScore( tickTockHighScore, 3, false, 0f);
        // Restore Time is passed as a float duration with the flag set and score 0, unlike the
        // integer slots.
        activityHandler.SetByHighScore( 0, 4, true, restoreTimeMinDuration);
        activityHandler.SetByHighScore( turningDialHighScore, 5, false, 0f);

        activityHandler.SetByHighScore( totalMultiplayerGames, 6, false, 0f);
        activityHandler.SetByHighScore( totalGames, 7, false, 0f);
        activityHandler.SetByHighScore( bestStreak, 8, false, 0f);

    }
    /// <summary>
    /// Calls the two CloudSyncHandler methods in this order; it does not call UpdateIndices itself.
    /// </summary>
    private void SyncAndUpdateIndices() {
        transform.GetComponent<CloudSyncHandler>().InitializeCloudSyncHandler();
        transform.GetComponent<CloudSyncHandler>().ResolveConflict();
    }

        /// <summary>
        /// Adds the straight-line distance from the last activator to the one just reached, but
        /// only while a game is playing and only when the tag changes, so repeated hits on the same
        /// activator add nothing. Each segment is rounded to a whole number: pos1 (0,0,0) to pos2
        /// (3,0,4.4) is about 5.44 and adds 5; Math.Round sends a midpoint such as 2.5 to the even
        /// value 2.
        /// </summary>
        public void UpdateCurrentDistance(String currentTag, Vector3 pos2)
        {
            if (ARGameManager.instance.isPlaying)
            {
                if (!prevTag.Equals(currentTag))
                {

                    float distance = Vector3.Distance(pos1, pos2);
                    currentdistanceTravelled += (int)Math.Round(distance);

                    // Advancing the start point here makes the next segment measure from this
                    // activator.
                    pos1 = pos2;
                    prevTag = currentTag;

                }


            }
        }
    /// <summary>
    /// Zeroes the three daily counters in memory only.
    /// </summary>
    private void ResetTodayStats()
    {
        todayDuration = 0f;
        todayDistanceTravelled = 0f;
        todayGamesPlayed = 0;


    }
    /// <summary>
    /// Counts a new active day once per session. A gap of exactly one day extends trackingStreak,
    /// and a longer gap restarts it at 1. Example: last login Monday, today Wednesday gives
    /// span.Days = 2, so totalNumberOfDaysPlayed goes up by 1 and trackingStreak becomes 1.
    /// bestStreak is then raised to trackingStreak if the streak has passed it.
    /// </summary>
    private void EvaluateDays()
    {
        if (!evaluatedDays)
        {

            DateTime myDate = DateTime.Today;
            if (!LastLoginDate.Equals(myDate.ToString(CultureInfo.InvariantCulture)))
            {
                DateTime.TryParse(LastLoginDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastLogin);
                TimeSpan span = myDate - lastLogin;
                if (span.Days >= 1)
                {
                    totalNumberOfDaysPlayed++;
                    if (span.Days == 1)
                    {
                        trackingStreak++;
                    }
                    else
                    {
                        trackingStreak = 1;
                    }
                    // Stored in the same invariant format it is compared with, so later calls on
                    // the same day see equal strings.
                    LastLoginDate = myDate.ToString(CultureInfo.InvariantCulture);
                }
            }
            // First ever play: with no recorded day, the streak and the day count both start at 1.
            if (trackingStreak == 0 && totalNumberOfDaysPlayed == 0)
            {
                trackingStreak = 1;
                totalNumberOfDaysPlayed = 1;
            }
            if (trackingStreak > bestStreak)
            {
                bestStreak = trackingStreak;
            }
        }
        // Set even when no day was counted, so later games in the same session skip the date
        // check.
        evaluatedDays = true;
    }
        /// <summary>
        /// Call before each game: it places the start point at the activator named "6" under the
        /// arena's first child and clears the per-game distance. It requires
        /// ARGameManager.instance.gameArena and that hierarchy to exist.
        /// </summary>
        public void ResetValues()
        {
            prevTag = "6";
        pos1 = ARGameManager.instance.gameArena.transform.GetChild(0).Find("Activators").Find(prevTag).position;;
            currentdistanceTravelled = 0;
        }
        /// <summary>
        /// Call once when a game ends. Multiplayer games only add to the multiplayer count.
        /// Single-player games update the mode's record and leaderboard entry and unlock any score
        /// tiers reached, each mode with its own theme colour and mode title. Every game then adds
        /// to the totals, the day and streak counts, the cumulative achievements and the distance
        /// level, and finally sync runs.
        /// </summary>
        public void SetStats()
        {
            float duration = ARGameManager.instance.GetCurrentGameDuration();
            Debug.Log(duration);
            if (ARGameManager.instance.isMultiPlayerMode)
            {
                totalMultiplayerGames++;



            }
            else
            {
                // Score of the game just ended; every mode except Restore Time compares it against
                // its record and its tiers.
                int currentScore = ARGameManager.instance.GetSinglePlayerScore();

                switch (ARGameManager.instance.ARGameMode)
                {



                    case (ARGameManager.GameMode.SPEED_RUN):

                        // The leaderboard is posted only when the record improves; leaderboard and
                        // achievement id 0 belongs to this mode.
                        if (currentScore > speedRunHighScore)
                        {
                            speedRunHighScore = currentScore;
                            IntegrationHandler.instance.SendLeaderBoardStat(0, speedRunHighScore);
                        }
                        returnValue = speedRunHighScore;


                        // The panel appears only when this game reaches the stored next tier, not
                        // for tiers passed earlier.
                        if (currentScore >= nextSpeedRunAchievement)
                        {

                                Color themeColor = ARGameManager.instance.playerColors[0];
                            ChangeAchievementColor(themeColor);

                            Transform achievementPanelTransform = achievementUnlocked.transform.GetChild(1).GetChild(0);
                            Transform iconTransform = achievementPanelTransform.Find("Icon").GetChild(0).GetChild(0);

                            iconTransform.GetChild(0).GetComponent<Text>().text = "SCORE";
                                // Position of the stored next tier in the table; the loop below
                                // walks up from there, reporting every tier this score reaches and
                                // keeping the highest. Example: next 15, score 26 gives index 0,
                                // unlocks tiers 0 to 2 (15, 20 and 25), moves next to 30, and the
                                // panel shows 25.
                                int index = Array.IndexOf(SpeedRunAchievement, nextSpeedRunAchievement);


                                int nextGamesPlayed = 0;
                                for (int i = index; i < 4; i++)
                                {
                                    if (SpeedRunAchievement[i] <= currentScore)
                                    {
                                        nextGamesPlayed = i;
                                        IntegrationHandler.instance.AchievementUnlocked(0, i);
                                    }
                                }
                                // Tier 3 is the last, so the next target becomes int.MaxValue and
                                // no score can show this panel again.
                                if (nextGamesPlayed == 3)
                                    nextSpeedRunAchievement = int.MaxValue;

                                else
                                    nextSpeedRunAchievement = SpeedRunAchievement[nextGamesPlayed + 1];
                            // The panel shows the highest tier reached in this game, not the
                            // record.
                            iconTransform.GetChild(1).GetComponent<Text>().text = SpeedRunAchievement[nextGamesPlayed].ToString();
                            achievementPanelTransform.Find("AchievementText").GetComponent<TextMeshProUGUI>().text = "SCORED " + SpeedRunAchievement[nextGamesPlayed] + " IN <color=#" + ColorUtility.ToHtmlStringRGBA(themeColor) + ">TIK TOK MINUTE</color> MODE";

                            ShowAchievementUnlocked(true);
                        }
                        break;
                    case (ARGameManager.GameMode.PICK_QUICK):
                        // Same flow as Speed Run, using id 1, theme colour 1 and the PickQuick
                        // tiers.
                        if (currentScore > pickQuickHighScore)
                        {
                            pickQuickHighScore = currentScore;
                            IntegrationHandler.instance.SendLeaderBoardStat(1, pickQuickHighScore);
                        }
                        returnValue = pickQuickHighScore;

                        if (currentScore >= nextPickQuickAchievement)
                        {

                            Color themeColor = ARGameManager.instance.playerColors[1];
                            ChangeAchievementColor(themeColor);

                            Transform achievementPanelTransform = achievementUnlocked.transform.GetChild(1).GetChild(0);
                            Transform iconTransform = achievementPanelTransform.Find("Icon").GetChild(0).GetChild(0);

                            iconTransform.GetChild(0).GetComponent<Text>().text = "SCORE";
                            int index = Array.IndexOf(PickQuickAchievement, nextPickQuickAchievement);


                            // Because the enclosing check guarantees the tier at index is reached,
                            // this always ends at index or higher when the stored tier is one of
                            // the table's values.
                            int nextGamesPlayed = 0;
                            for (int i = index; i < 4; i++)
                            {
                                if (PickQuickAchievement[i] <= currentScore)
                                {
                                    nextGamesPlayed = i;
                                    IntegrationHandler.instance.AchievementUnlocked(1, i);
                                }
                            }
                            if (nextGamesPlayed == 3)
                                nextPickQuickAchievement = int.MaxValue;

                            else
                                nextPickQuickAchievement = PickQuickAchievement[nextGamesPlayed + 1];
                            iconTransform.GetChild(1).GetComponent<Text>().text = PickQuickAchievement[nextGamesPlayed].ToString();
                            achievementPanelTransform.Find("AchievementText").GetComponent<TextMeshProUGUI>().text = "SCORED " + PickQuickAchievement[nextGamesPlayed] + " IN <color=#" + ColorUtility.ToHtmlStringRGBA(themeColor) + ">PICK KWIK</color> MODE";

                            ShowAchievementUnlocked(true);
                        }
                        break;
                    case (ARGameManager.GameMode.DEFUSE):
                        // Same flow with id 2, theme colour 2 and the DefuseRun tiers.
                        if (currentScore > defuseRunHighScore)
                        {
                            defuseRunHighScore = currentScore;
                            IntegrationHandler.instance.SendLeaderBoardStat(2, defuseRunHighScore);
                        }
                        returnValue = defuseRunHighScore;
                        if (currentScore >= nextDefuseRunAchievement)
                        {

                            Color themeColor = ARGameManager.instance.playerColors[2];
                            ChangeAchievementColor(themeColor);

                            Transform achievementPanelTransform = achievementUnlocked.transform.GetChild(1).GetChild(0);
                            Transform iconTransform = achievementPanelTransform.Find("Icon").GetChild(0).GetChild(0);

                            iconTransform.GetChild(0).GetComponent<Text>().text = "SCORE";
                            int index = Array.IndexOf(DefuseRunAchievement, nextDefuseRunAchievement);


                            int nextGamesPlayed = 0;
                            for (int i = index; i < 4; i++)
                            {
                                if (DefuseRunAchievement[i] <= currentScore)
                                {
                                    nextGamesPlayed = i;
                                    IntegrationHandler.instance.AchievementUnlocked(2, i);
                                }
                            }
                            if (nextGamesPlayed == 3)
                                nextDefuseRunAchievement = int.MaxValue;

                            else
                                nextDefuseRunAchievement = DefuseRunAchievement[nextGamesPlayed + 1];
                            iconTransform.GetChild(1).GetComponent<Text>().text = DefuseRunAchievement[nextGamesPlayed].ToString();
                            achievementPanelTransform.Find("AchievementText").GetComponent<TextMeshProUGUI>().text = "SCORED " + DefuseRunAchievement[nextGamesPlayed] + " IN <color=#" + ColorUtility.ToHtmlStringRGBA(themeColor) + ">DEFUSE RUN</color> MODE";

                            ShowAchievementUnlocked(true);
                        }
                        break;
                    case (ARGameManager.GameMode.TICKING_CLOCK):
                        // Same flow with id 3, theme colour 3 and the TickingClock tiers, which
                        // run up to 150.
                        if (currentScore > tickTockHighScore)
                        {
                            tickTockHighScore = currentScore;
                            IntegrationHandler.instance.SendLeaderBoardStat(3, tickTockHighScore);
                        }
                        returnValue = tickTockHighScore;
                        if (currentScore >= nextTickingClockAchievement)
                        {

                            Color themeColor = ARGameManager.instance.playerColors[3];
                            ChangeAchievementColor(themeColor);

                            Transform achievementPanelTransform = achievementUnlocked.transform.GetChild(1).GetChild(0);
                            Transform iconTransform = achievementPanelTransform.Find("Icon").GetChild(0).GetChild(0);

                            iconTransform.GetChild(0).GetComponent<Text>().text = "SCORE";
                            int index = Array.IndexOf(TickingClockAchievement, nextTickingClockAchievement);


                            int nextGamesPlayed = 0;
                            for (int i = index; i < 4; i++)
                            {
                                if (TickingClockAchievement[i] <= currentScore)
                                {
                                    nextGamesPlayed = i;
                                    IntegrationHandler.instance.AchievementUnlocked(3, i);
                                }
                            }
                            if (nextGamesPlayed == 3)
                                nextTickingClockAchievement = int.MaxValue;

                            else
                                nextTickingClockAchievement = TickingClockAchievement[nextGamesPlayed + 1];
                            iconTransform.GetChild(1).GetComponent<Text>().text = TickingClockAchievement[nextGamesPlayed].ToString();
                            achievementPanelTransform.Find("AchievementText").GetComponent<TextMeshProUGUI>().text = "SCORED " + TickingClockAchievement[nextGamesPlayed] + " IN <color=#" + ColorUtility.ToHtmlStringRGBA(themeColor) + ">FOUR GO</color> MODE";

                            ShowAchievementUnlocked(true);
                        }
                        break;
                    case (ARGameManager.GameMode.RESTORE_TIME):
                        // Casting the -1 sentinel gives -1, while any recorded duration of 0 or
                        // more casts to 0 or higher, so this branch runs only before the first
                        // recorded run.
                        if ((int)restoreTimeMinDuration == -1)
                        {
                            restoreTimeMinDuration = duration;
                            TimeSpan timeSpan = TimeSpan.FromSeconds(restoreTimeMinDuration);
                            // The leaderboard gets hundredths of a second: 23.456 s gives 23456
                            // ms, then 2345 after integer division by 10.
                            long milliseconds = (long)timeSpan.TotalMilliseconds / 10;
                            Debug.Log("" + timeSpan.TotalSeconds + "/" + timeSpan.TotalMilliseconds + "/" + milliseconds);
                            IntegrationHandler.instance.SendLeaderBoardStat(4, milliseconds);
                            returnValue = duration;
                        }
                        else
                        {
                            // Lower is better here, so only a shorter run replaces the record and
                            // posts to the leaderboard.
                            if (duration < restoreTimeMinDuration)
                            {
                                restoreTimeMinDuration = duration;
                                TimeSpan timeSpan = TimeSpan.FromSeconds(restoreTimeMinDuration);

                                IntegrationHandler.instance.SendLeaderBoardStat(4, (long)timeSpan.TotalMilliseconds / 10);
                            }
                            returnValue = restoreTimeMinDuration;
                        }
                        // The tier test is reversed: a run counts when its duration is at or under
                        // the next threshold.
                        if (duration <= nextRestoreTimeAchievement)
                        {

                            Color themeColor = ARGameManager.instance.playerColors[4];
                            ChangeAchievementColor(themeColor);

                            Transform achievementPanelTransform = achievementUnlocked.transform.GetChild(1).GetChild(0);
                            Transform iconTransform = achievementPanelTransform.Find("Icon").GetChild(0).GetChild(0);

                            iconTransform.GetChild(0).GetComponent<Text>().text = "DURATION";
                            int index = Array.IndexOf(RestoreTimeAchievement, nextRestoreTimeAchievement);


                            int nextGamesPlayed = 0;
                            // With descending thresholds a tier is reached when it is at or above
                            // the duration. Example: next 40 and duration 24 gives tiers 40, 30
                            // and 25, so the highest is tier 2, next becomes 20 and the panel
                            // reads "UNDER 25s".
                            for (int i = index; i < 4; i++)
                            {
                                if (RestoreTimeAchievement[i] >= duration)
                                {
                                    nextGamesPlayed = i;
                                    IntegrationHandler.instance.AchievementUnlocked(4, i);
                                }
                            }
                            // After the last tier the target becomes 0f, so only a duration of 0
                            // or less would show the panel again.
                            if (nextGamesPlayed == 3)
                                nextRestoreTimeAchievement = 0f;

                            else
                                nextRestoreTimeAchievement = RestoreTimeAchievement[nextGamesPlayed + 1];
                            iconTransform.GetChild(1).GetComponent<Text>().text = RestoreTimeAchievement[nextGamesPlayed].ToString();
                            achievementPanelTransform.Find("AchievementText").GetComponent<TextMeshProUGUI>().text = "YOU RAN UNDER " + RestoreTimeAchievement[nextGamesPlayed] + "s IN <color=#" + ColorUtility.ToHtmlStringRGBA(themeColor) + ">RESCUE TIME</color> MODE";

                            ShowAchievementUnlocked(true);
                        }
                        break;
                    case (ARGameManager.GameMode.TURNING_DIAL):
                        // Same flow as the score modes with id 5, theme colour 5 and the
                        // TurningDial tiers.
                        if (currentScore > turningDialHighScore)
                        {
                            turningDialHighScore = currentScore;
                            IntegrationHandler.instance.SendLeaderBoardStat(5, turningDialHighScore);
                        }
                        returnValue = turningDialHighScore;
                        if (currentScore >= nextTurningDialAchievement)
                        {

                            Color themeColor = ARGameManager.instance.playerColors[5];
                            ChangeAchievementColor(themeColor);

                            Transform achievementPanelTransform = achievementUnlocked.transform.GetChild(1).GetChild(0);
                            Transform iconTransform = achievementPanelTransform.Find("Icon").GetChild(0).GetChild(0);

                            iconTransform.GetChild(0).GetComponent<Text>().text = "SCORE";
                            int index = Array.IndexOf(TurningDialAchievement, nextTurningDialAchievement);


                            int nextGamesPlayed = 0;
                            for (int i = index; i < 4; i++)
                            {
                                if (TurningDialAchievement[i] <= currentScore)
                                {
                                    nextGamesPlayed = i;
                                    IntegrationHandler.instance.AchievementUnlocked(5, i);
                                }
                            }
                            if (nextGamesPlayed == 3)
                                nextTurningDialAchievement = int.MaxValue;

                            else
                                nextTurningDialAchievement = TurningDialAchievement[nextGamesPlayed + 1];
                            iconTransform.GetChild(1).GetComponent<Text>().text = TurningDialAchievement[nextGamesPlayed].ToString();
                            achievementPanelTransform.Find("AchievementText").GetComponent<TextMeshProUGUI>().text = "SCORED " + TurningDialAchievement[nextGamesPlayed] + " IN <color=#" + ColorUtility.ToHtmlStringRGBA(themeColor) + ">KRAZY KLOK</color> MODE";

                            ShowAchievementUnlocked(true);
                        }
                        break;

                }
            }

            // Runs for both single-player and multiplayer games.
            totalGames++;

            totalDistanceTravelled += currentdistanceTravelled;
            // Counts the day before the daily counters are added to, so the first game of a
            // session also updates the streak and bestStreak used by the checks below.
            EvaluateDays();
            todayGamesPlayed ++;
            todayDuration += duration;
            totalGameDuration += duration;
            todayDistanceTravelled += currentdistanceTravelled;

        
            
            // All four tiers of each cumulative achievement (6 multiplayer games, 7 total games, 8
            // best streak) are checked after every game, so tiers already reached are reported
            // again. These show no panel.
            for (int i = 0; i < 4; i++)
            {
                if (totalMultiplayerGames >= MultiplayerGamesPlayedAchievement[i])
                {
                    IntegrationHandler.instance.AchievementUnlocked(6, i);
                }
                if (totalGames >= OverallGamesPlayedAchievement[i])
                {
                    IntegrationHandler.instance.AchievementUnlocked(7, i);
                }
                if (bestStreak >= BestStreakAchievement[i])
                {
                    IntegrationHandler.instance.AchievementUnlocked(8, i);
                }

            }

            // Runs after totalDistanceTravelled includes this game's distance.
            CheckLevelUpgrade();

            SyncAndUpdateIndices();
        }

        

        /// <summary>
        /// Moves nextLevel past every threshold the total distance has reached and shows one panel
        /// for the highest of them. Example: nextLevel 250 with a total of 1700 finds index 1; 250,
        /// 500 and 1609 are met but 4022.5 is not, so nextLevelIndex is 3, nextLevel becomes 4022.5
        /// and the panel shows 1 MILE with the fourth name.
        /// </summary>
        private void CheckLevelUpgrade()
        {
            // A value of -1 means every level has been reached, so no check runs.
            if (nextLevel > 0)
            {
                if (totalDistanceTravelled >= nextLevel)
                {
                  
                // loop through level achievements and show next
                int index = Array.IndexOf(levels, nextLevel);
                int nextLevelIndex = 0;
                for (int i = index; i < levels.Length; i++)
                {
                    if (levels[i] <= totalDistanceTravelled)
                    {
                        nextLevelIndex = i;
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                // After the last level (index 7) there is no following entry, so nextLevel becomes
                // -1.
                nextLevel = nextLevelIndex + 1 <= levels.Length - 1 ? levels[nextLevelIndex + 1] : -1;


                // text handling 

                Color themeColor = ARGameManager.instance.playerColors[nextLevelIndex % 5];
                // Colours cycle over five player colours, so levels 5 to 7 reuse colours 0 to 2.
                ChangeLevelColor(themeColor);

                Transform levelPanelTransform = levelUpgraded.transform.GetChild(1).GetChild(0);
                Transform iconTransform = levelPanelTransform.Find("Icon").GetChild(0).GetChild(0);

                // From one mile up, the figure is shown as a mile count with the MILE label; below
                // that it is shown as a plain figure with METERS.
                if (levels[nextLevelIndex] >= 1609)
                {
                    iconTransform.GetChild(0).GetComponent<Text>().text = (levels[nextLevelIndex]/1609).ToString();
                    iconTransform.GetChild(1).GetComponent<Text>().text = "MILE";
                }
                else
                {
                    iconTransform.GetChild(0).GetComponent<Text>().text = levels[nextLevelIndex].ToString();
                    iconTransform.GetChild(1).GetComponent<Text>().text = "METERS";
                }
                levelPanelTransform.Find("AchievementText").GetComponent<TextMeshProUGUI>().text =  "<color=#" + ColorUtility.ToHtmlStringRGBA(themeColor) + ">"+ levelNames[nextLevelIndex] + "</color>";
                // show level upgrade Panel 
                ShowlevelUpgraded(true);

                GACustomEvents.instance.ReportLevelUnlocked(levelNames[nextLevelIndex]);
            }
            }
        }

        /// <summary>
        /// Tints every coloured part of the achievement panel with one colour. It uses fixed child
        /// indices and the names "Record" and "Icon", so a change to the panel's hierarchy breaks
        /// these lookups.
        /// </summary>
        public void ChangeAchievementColor ( Color color)
        {
            Transform achievementPanelTransform = achievementUnlocked.transform.GetChild(1);
            achievementPanelTransform.GetComponent<UnityEngine.UI.Image>().color = color;
            Transform iconTransform = achievementPanelTransform.GetChild(0).GetChild(0);
            foreach (UnityEngine.UI.Image image in iconTransform.GetComponentsInChildren<UnityEngine.UI.Image>())
            {
                image.color = color;
            }
            achievementPanelTransform.GetChild(0).Find("Record").GetComponent<TextMeshProUGUI>().color = color;
            achievementPanelTransform.GetChild(1).GetComponent<ProceduralImage>().color = color;
            Transform gameLogoTransform = achievementPanelTransform.GetChild(0).Find("Icon");
            gameLogoTransform.GetComponent<Image>().color = color;
            gameLogoTransform.GetChild(0).GetChild(0).GetComponent<Image>().color = color;

        }
        /// <summary>
        /// Level-panel counterpart of ChangeAchievementColor, with the text child named "Level"
        /// instead of "Record".
        /// </summary>
        private void ChangeLevelColor(Color color)
        {
            Transform levelPanelTransform = levelUpgraded.transform.GetChild(1);
            levelPanelTransform.GetComponent<UnityEngine.UI.Image>().color = color;
            Transform iconTransform = levelPanelTransform.GetChild(0).GetChild(0);
            foreach (UnityEngine.UI.Image image in iconTransform.GetComponentsInChildren<UnityEngine.UI.Image>())
            {
                image.color = color;
            }
            levelPanelTransform.GetChild(0).Find("Level").GetComponent<TextMeshProUGUI>().color = color;
            levelPanelTransform.GetChild(1).GetComponent<ProceduralImage>().color = color;
            Transform gameLogoTransform = levelPanelTransform.GetChild(0).Find("Icon");
            gameLogoTransform.GetComponent<Image>().color = color;
            gameLogoTransform.GetChild(0).GetChild(0).GetComponent<Image>().color = color;
        }

        /// <summary>
        /// Value from the last single-player SetStats; multiplayer games leave it unchanged, and it
        /// is 0 before any single-player game.
        /// </summary>
        public float GetHighScore()
        {
            return returnValue;
        }
        public float GetDistanceTravelled()
        {
            return totalDistanceTravelled;
        }
        public int  GetSpeedRunHighScore()
        {
            return speedRunHighScore;
        }
        public int  GetPickQuickHighScore()
        {
            return pickQuickHighScore;
        }
        public int  GetDefuseRunHighScore()
        {
            return defuseRunHighScore;
        }
        public int  GetTickingClockHighScore()
        {
            return tickTockHighScore;
        }
        /// <summary>
        /// Returns -1 when no Restore Time run has been recorded.
        /// </summary>
        public float GetRestoreTimeDuration()
        {
            return restoreTimeMinDuration;
        }
        public int  GetTurningDialHighScore()
        {
            return turningDialHighScore;
        }
        public float GetDuration()
        {
            return totalGameDuration;
        }
        public int  GetGamesPlayed()
        {
            return totalGames;
        }
        public int  GetMultiplayerGamesPlayed()
        {
            return totalMultiplayerGames;
        }
        public int GetTotalNumberOfDaysPlayed()
        {
            return totalNumberOfDaysPlayed;
}
        public int  GetBestStreak()
        {
            return bestStreak;
        }
        /// <summary>
        /// Distance of the current or most recent game, before it is added to the total.
        /// </summary>
        public float GetCurrentDistance()
        {
            return currentdistanceTravelled;
        }

        /// <summary>
        /// Showing sets the back-button and animating flags, activates the parent, waits 1 second
        /// and then grows the panel to full size over 0.25 s. isAnimating stays true afterwards,
        /// because the completion callback is empty. Hiding shrinks the panel to 0 and only then
        /// deactivates the parent and clears both flags. The grow starts from the current scale,
        /// which the hide path leaves at 0.
        /// </summary>
        public void ShowAchievementUnlocked(bool value)
        {

            if (!value)
            {
                Sequence mySequence = DOTween.Sequence();
                mySequence.Append(achievementUnlocked.transform.GetComponent<RectTransform>().DOScale(0f, 0.25f).SetEase(Ease.InQuint)).OnComplete(() =>
                {
                    achievementUnlocked.transform.parent.gameObject.SetActive(value);
                    AndroidHandler.instance.achievementUnlockedBackButton = value;
                    AndroidHandler.instance.isAnimating = false;
                }
            );
            }
            else
            {
                AndroidHandler.instance.achievementUnlockedBackButton = value;
                AndroidHandler.instance.isAnimating = true;
                achievementUnlocked.transform.parent.gameObject.SetActive(value);
                Sequence mySequence = DOTween.Sequence();
                mySequence.AppendInterval(1f);


                mySequence.Append(achievementUnlocked.transform.GetComponent<RectTransform>().DOScale(1f, 0.25f).SetEase(Ease.OutQuint)).OnComplete(() =>
                {

                }
                );
            }
        }

        /// <summary>
        /// Same show and hide sequence as ShowAchievementUnlocked, but for the level panel and its
        /// own back-button flag.
        /// </summary>
        public void ShowlevelUpgraded(bool value)
        {

            if (!value)
            {
                Sequence mySequence = DOTween.Sequence();
                mySequence.Append(levelUpgraded.transform.GetComponent<RectTransform>().DOScale(0f, 0.25f).SetEase(Ease.InQuint)).OnComplete(() =>
                {
                    levelUpgraded.transform.parent.gameObject.SetActive(value);
                    AndroidHandler.instance.levelUpgradedBackButton = value;
                    AndroidHandler.instance.isAnimating = false;
                }
            );
            }
            else
            {
                AndroidHandler.instance.levelUpgradedBackButton = value;
                AndroidHandler.instance.isAnimating = true;
                levelUpgraded.transform.parent.gameObject.SetActive(value);
                Sequence mySequence = DOTween.Sequence();
                mySequence.AppendInterval(1f);


                mySequence.Append(levelUpgraded.transform.GetComponent<RectTransform>().DOScale(1f, 0.25f).SetEase(Ease.OutQuint)).OnComplete(() =>
                {

                }
                
                );
            }
        }

        public float GetTodayDuration()
        {
            return todayDuration;
        }

        public float GetTodayDistanceTravelled()
        {
            return todayDistanceTravelled;
        }

        public	int GetTodayGamesPlayed()
        {
            return todayGamesPlayed;
        }

        /// <summary>
        /// Switches the panel's first child and the second child of its second child on or off
        /// together.
        /// </summary>
        public void ShareAchievementPanel(Boolean enable)
        {

            if (enable)
            {
                achievementUnlocked.transform.GetChild(0).gameObject.SetActive(true);
                achievementUnlocked.transform.GetChild(1).GetChild(1).gameObject.SetActive(true);
            }
            else
            {
                achievementUnlocked.transform.GetChild(0).gameObject.SetActive(false);
                achievementUnlocked.transform.GetChild(1).GetChild(1).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Does the same for the level panel's children.
        /// </summary>
        public void ShareLevelPanel(Boolean enable)
        {
            if (enable)
            {
                levelUpgraded.transform.GetChild(0).gameObject.SetActive(true);
                levelUpgraded.transform.GetChild(1).GetChild(1).gameObject.SetActive(true);
            }
            else
            {
                levelUpgraded.transform.GetChild(0).gameObject.SetActive(false);
                levelUpgraded.transform.GetChild(1).GetChild(1).gameObject.SetActive(false);
            }
        }
    /// <summary>
    /// These setters change only the in-memory values; nothing reaches PlayerPrefs or the activity
    /// view until UpdateSyncedValues runs.
    /// </summary>
    public void SetSpeedRunHighScore(int score)
    {
        speedRunHighScore = score;
    }
    public void SetPickQuickHighScore(int score)
    {
        pickQuickHighScore = score;
    }
    public void SetDefuseRunHighScore(int score)
    {
        defuseRunHighScore = score;
    }
    public void SetTickingClockHighScore(int score)
    {
        tickTockHighScore = score;
    }
    /// <summary>
    /// Passing -1 marks Restore Time as having no recorded run, which SetStats then treats as the
    /// first result.
    /// </summary>
    public void SetRestoreTimeScore(float score)
    {
        restoreTimeMinDuration = score;
    }
    public void SetTurningDialHighScore(int score)
    {
        turningDialHighScore = score;
    }
    public void SetTotalDistance(float distance)
    {
        totalDistanceTravelled = distance;
    }
    public void SetTotalDuration(float duration)
    {
        totalGameDuration = duration;
    }

    public void SetTotalGames (int value)
    {
        totalGames = value;
    }
    public void SetTotalMultiplayerGames(int value)
    {
        totalMultiplayerGames = value;
    }
    public void SetTotalDaysActive(int value)
    {
        totalNumberOfDaysPlayed = value;
    }
    public void SetBestStreak(int value)
    {
        bestStreak = value;
    }
    /// <summary>
    /// Public entry point that persists all current values and refreshes the activity view after
    /// the setters above have been applied.
    /// </summary>
    public void UpdateSyncedValues()
    {
        UpdateIndices();
    }
}
