/*
 * Builds colon-separated design-event names from a mode prefix, a game-mode name picked by index
 * and an action suffix, and sends each one to GameAnalytics. The first instance whose Start runs
 * becomes the shared static instance and initializes the SDK; later instances change neither. The
 * mapping-success report also clears the game manager's mapping flag, so the AR flow depends on it
 * for state as well as for analytics.
 */
using GameAnalyticsSDK;
using UnityEngine;

public class GACustomEvents : MonoBehaviour
{
    /// <summary>
    /// Null until the first Start runs; the AR code reaches every reporter through it.
    /// </summary>
    public static GACustomEvents instance;
    private const string singlePlayer = "SinglePlayer:";
    private const string multiPlayer = "MultiPlayer:";
    private const string select = ":Select";
    private const string start = ":Start";
    private const string host = ":Host:";
    private const string join = ":Join";
    private const string map = ":Mapping";
    private const string mapSuccess = ":Mapping:Successful";
    private const string mapFail = ":Fail:Mapping";
    private const string syncFailHost = ":Fail:Sync:Host";
    private const string syncFailJoin = ":Fail:Sync:Join";
    private const string complete = ":Complete";
    private const string fail = ":Fail:Game";
    private const string gameName = "Game:AR";
    /// <summary>
    /// Indexed directly by the gameMode argument, so valid values are 0 to 5 in this order; callers
    /// pass ARGameMode cast to int. For example, index 2 with the start suffix gives
    /// "SinglePlayer:Defuserun:Start".
    /// </summary>
    private string[] gameModes = new string[] {
        "Tiktok",
        "Pickkwik",
        "Defuserun",
        "Fourgo",
        "Rescuetime",
        "Krazyklok"
    };

    // Start is called before the first frame update
    void Start()
    {
        if (instance == null)
        {
            instance = this;
            GameAnalytics.Initialize();
        }
    }

    public void ReportSinglePlayerGameSelect(int gameMode)
    {
        GameAnalytics.NewDesignEvent(singlePlayer + gameModes[gameMode] + select);
    }

    public void ReportSinglePlayerGameStart(int gameMode)
    {
        GameAnalytics.NewDesignEvent(singlePlayer + gameModes[gameMode] + start);
    }

    public void ReportSinglePlayerGameComplete(int gameMode)
    {
        GameAnalytics.NewDesignEvent(singlePlayer + gameModes[gameMode] + complete);
    }

    public void ReportSinglePlayerGameFail(int gameMode)
    {
        GameAnalytics.NewDesignEvent(singlePlayer + gameModes[gameMode] + fail);
    }

    public void ReportMultiPlayerGameSelect(int gameMode)
    {
        GameAnalytics.NewDesignEvent(multiPlayer + gameModes[gameMode] + select);
    }

    /// <summary>
    /// Hosts append the player count after ":Host:", so mode 0 with 3 players gives
    /// "MultiPlayer:Tiktok:Start:Host:3"; joiners get ":Join" instead. The const is qualified with
    /// the class name because the host parameter hides it.
    /// </summary>
    public void ReportMultiPlayerGameStart(int gameMode, bool host, int players = 0)
    {
        if (host)
            GameAnalytics.NewDesignEvent(multiPlayer + gameModes[gameMode] + start + GACustomEvents.host + players);
        else
            GameAnalytics.NewDesignEvent(multiPlayer + gameModes[gameMode] + start + join);
    }

    public void ReportMultiPlayerGameMapping(int gameMode)
    {
        GameAnalytics.NewDesignEvent(multiPlayer + gameModes[gameMode] + map);
    }

    public void ReportMultiPlayerGameMappingDone(int gameMode, bool success)
    {
        if (success)
        {
            // The failure branch leaves this flag alone because HostCloudAnchor clears it before
            // reporting a failure.
            ARGameManager.instance.wasMapping = false;
            GameAnalytics.NewDesignEvent(multiPlayer + gameModes[gameMode] + mapSuccess);
        }
        else
        {
            GameAnalytics.NewDesignEvent(multiPlayer + gameModes[gameMode] + mapFail);
        }
    }

    /// <summary>
    /// The host flag only selects which of the two sync-fail suffixes is sent.
    /// </summary>
    public void ReportMultiPlayerGameSyncFail(int gameMode, bool host)
    {
        if (host)
            GameAnalytics.NewDesignEvent(multiPlayer + gameModes[gameMode] + syncFailHost);
        else
            GameAnalytics.NewDesignEvent(multiPlayer + gameModes[gameMode] + syncFailJoin);
    }

    public void ReportMultiPlayerGameFail(int gameMode, bool host)
    {
        GameAnalytics.NewDesignEvent(multiPlayer + gameModes[gameMode] + fail);
    }

    /// <summary>
    /// Uses the same host and join naming as the start report, with ":Complete" in place of
    /// ":Start".
    /// </summary>
    public void ReportMultiPlayerGameComplete(int gameMode, bool host, int players = 0)
    {
        if (host)
            GameAnalytics.NewDesignEvent(multiPlayer + gameModes[gameMode] + complete + GACustomEvents.host + players);
        else
            GameAnalytics.NewDesignEvent(multiPlayer + gameModes[gameMode] + complete + join);
    }

    /// <summary>
    /// This and ReportLevelUnlocked share the "AchievementUnlocked:" prefix but use separate
    /// GameModes and Levels categories, and append the name unchanged.
    /// </summary>
    public void ReportAchievementUnlocked(string achievementName)
    {
        GameAnalytics.NewDesignEvent("AchievementUnlocked:GameModes:" + achievementName);
    }

    public void ReportLevelUnlocked(string achievementName)
    {
        GameAnalytics.NewDesignEvent("AchievementUnlocked:Levels:" + achievementName);
    }
    public void ReportGAME()
    {
        Debug.Log("Reporting to game analytics");
        // Sends the fixed name "Game:AR" with no mode or action part.
        GameAnalytics.NewDesignEvent(gameName);
    }
}
