/*
 * Keeps the player's fitness records in step with a cloud key-value store through the VoxelBusters
 * native plugin, and drives an on/off label for the setting. InitializeCloudSyncHandler reads the
 * saved setting from PlayerPrefs and ToggleCloudSync flips it; both go through CheckAndSet, which
 * updates the label, saves the setting and then either starts cloud services or resolves at once.
 * When the store reports it has initialised, the handler records that and calls ResolveConflict.
 * ResolveConflict merges only when the store is ready and sync is on, keeping the better of the
 * cloud and local value for each record and writing it to whichever side was behind.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using VoxelBusters.NativePlugins;

public class CloudSyncHandler : MonoBehaviour
{
    /// <summary>
    /// Set only by the store's initialise event; until it is true, ResolveConflict merges nothing.
    /// </summary>
    bool initialized;
    /// <summary>
    /// Mirrors the PlayerPrefs CloudSync entry, which is saved as the text of bool.ToString().
    /// </summary>
    bool cloudSync;
    public Color color;
    public TextMeshProUGUI CloudSyncText;

    /// <summary>
    /// Cloud store keys, one per record; renaming one means values already stored under the old key
    /// are no longer read.
    /// </summary>
    string speedRunHighScoreKey = "TIK_TOK_MINUTE";
    string pickQuickHighScoreKey = "PICK_KWIK";
    string defuseRunHighScoreKey = "DEFUSE_RUN";
    string tickingClockHighScoreKey = "FOUR_GO";
    string restoreTimeHighScoreKey = "RESCUE_TIME";
    string turningDialHighScoreKey = "KRAZY_KLOK";
    string totalDistanceKey = "DISTANCE_TRAVELLED";
    string totalDurationKey = "DURATION";
    string totalEnergyBurntKey = "ENERGY_BURNT";
    string totalGamesPlayedKey = "GAMES_PLAYED";
    string totalMultiPlayerGamesPlayedKey = "MULTIPLAYER_GAMES_PLAYED";
    string numberOfDaysActiveKey = "DAYS_ACTIVE";
    string bestStreakKey = "BEST_STREAK";

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void InitializeCloudSyncHandler()
    {
        // A missing key means off; the stored text goes through bool.Parse, so anything other than
        // a true or false string throws FormatException.
        cloudSync = PlayerPrefs.HasKey("CloudSync") ? bool.Parse(PlayerPrefs.GetString("CloudSync")) : false;
        CheckAndSet();
    }

    public void ToggleCloudSync()
    {
        // Flipping the flag is all this does; CheckAndSet then saves it and runs the initialise or
        // merge step.
        cloudSync = !cloudSync;
        CheckAndSet();
    }

    public void CheckAndSet()
    {
        // The off state uses the same colour at 0.4 alpha, so the button dims instead of changing
        // hue.
        Color newColor = color;
        newColor.a = 0.4f;
        CloudSyncText.text = cloudSync ? "CLOUD SYNC ON" : "CLOUD SYNC OFF";
        // The ProceduralImage has to be on the label's parent object.
        CloudSyncText.transform.parent.GetComponent<ProceduralImage>().color = cloudSync ? color : newColor;
        // The setting is saved on every call, so the choice survives a restart.
        PlayerPrefs.SetString("CloudSync", cloudSync.ToString());

        // Turning sync on before the store is ready only starts initialisation; the merge then
        // runs from OnKeyValueStoreInitialised.
        if (cloudSync)
        {
            if (initialized) // happens when game already running and user switches back to cloud sync on
            {
                ResolveConflict();
            }
            else
            {
                // Initialise cloud services
                NPBinding.CloudServices.Initialise();
            }
        }
        else
        {
            // With sync off, ResolveConflict skips the merge but still refreshes FitnessHandler's
            // synced values.
            ResolveConflict();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps the static plugin events from calling
    /// into a disabled handler.
    /// </summary>
    private void OnEnable()
    {
        // Register for key-value store events
        CloudServices.KeyValueStoreDidInitialiseEvent += OnKeyValueStoreInitialised;
        CloudServices.KeyValueStoreDidChangeExternallyEvent += OnKeyValueStoreChanged;
    }

    private void OnDisable()
    {
        // Un-Register for key-value store events
        CloudServices.KeyValueStoreDidInitialiseEvent -= OnKeyValueStoreInitialised;
        CloudServices.KeyValueStoreDidChangeExternallyEvent -= OnKeyValueStoreChanged;
    }

    private void OnKeyValueStoreInitialised(bool _done)
    {
        // _done is stored as given, so a failed initialise leaves initialized false and later
        // merges do nothing.
        initialized = _done;

        ResolveConflict();
    }

    private void OnKeyValueStoreChanged(eCloudDataStoreValueChangeReason _reason, string[] _changedKeys)
    {
    }

    /// <summary>
    /// Every record follows one rule: read the cloud value, copy it into FitnessHandler if it is
    /// strictly greater, and otherwise push the local value to the cloud. For example, cloud 40
    /// with local 55 writes 55 to the cloud, and cloud 60 with local 55 sets local to 60. A tie
    /// writes the local value back, which leaves the cloud value as it was.
    /// </summary>
    public void ResolveConflict()
    {
        if (initialized && cloudSync)
        {
            // The explicit long-to-int cast keeps only the low 32 bits, so a cloud value outside
            // int range turns into a different number.
            int speedRunHighScore = (int)NPBinding.CloudServices.GetLong(speedRunHighScoreKey);
            if (speedRunHighScore > FitnessHandler.instance.GetSpeedRunHighScore())
            {
                FitnessHandler.instance.SetSpeedRunHighScore(speedRunHighScore);
            }
            else
            {
                NPBinding.CloudServices.SetLong(speedRunHighScoreKey, FitnessHandler.instance.GetSpeedRunHighScore());
            }

            int pickQuickHighScore = (int)NPBinding.CloudServices.GetLong(pickQuickHighScoreKey);
            if (pickQuickHighScore > FitnessHandler.instance.GetPickQuickHighScore())
            {
                FitnessHandler.instance.SetPickQuickHighScore(pickQuickHighScore);
            }
            else
            {
                NPBinding.CloudServices.SetLong(pickQuickHighScoreKey, FitnessHandler.instance.GetPickQuickHighScore());
            }

            int defuseRunHighScore = (int)NPBinding.CloudServices.GetLong(defuseRunHighScoreKey);
            if (defuseRunHighScore > FitnessHandler.instance.GetDefuseRunHighScore())
            {
                FitnessHandler.instance.SetDefuseRunHighScore(defuseRunHighScore);
            }
            else
            {
                NPBinding.CloudServices.SetLong(defuseRunHighScoreKey, FitnessHandler.instance.GetDefuseRunHighScore());
            }

            int tickingClockHighScore = (int)NPBinding.CloudServices.GetLong(tickingClockHighScoreKey);
            if (tickingClockHighScore > FitnessHandler.instance.GetTickingClockHighScore())
            {
                FitnessHandler.instance.SetTickingClockHighScore(tickingClockHighScore);
            }
            else
            {
                NPBinding.CloudServices.SetLong(tickingClockHighScoreKey, FitnessHandler.instance.GetTickingClockHighScore());
            }

            // RESCUE_TIME is a duration where lower is better, so the comparison is reversed: a
            // cloud time below the local time wins. A cloud time of zero or less is no time, and
            // any cloud time beats a local -1 (no time yet).
            float restoreTimeHighScore = (float)NPBinding.CloudServices.GetDouble(restoreTimeHighScoreKey);
            // Example: cloud 42.5 with local 50, or with local -1, sets local to 42.5; cloud 0, or
            // cloud 60 with local 50, writes the local value to the cloud.
            if (restoreTimeHighScore > 0 && (restoreTimeHighScore < FitnessHandler.instance.GetRestoreTimeDuration() || (int)FitnessHandler.instance.GetRestoreTimeDuration() == -1))
            {
                FitnessHandler.instance.SetRestoreTimeScore(restoreTimeHighScore);
            }
            else
            {
                NPBinding.CloudServices.SetDouble(restoreTimeHighScoreKey, FitnessHandler.instance.GetRestoreTimeDuration());
            }

            int turningDialHighScore = (int)NPBinding.CloudServices.GetLong(turningDialHighScoreKey);
            if (turningDialHighScore > FitnessHandler.instance.GetTurningDialHighScore())
            {
                FitnessHandler.instance.SetTurningDialHighScore(turningDialHighScore);
            }
            else
            {
                NPBinding.CloudServices.SetLong(turningDialHighScoreKey, FitnessHandler.instance.GetTurningDialHighScore());
            }

            // Totals and counts use the same larger-wins rule, but the values are read as double
            // and narrowed to float before comparing.
            float totalDistanceTravelled = (float)NPBinding.CloudServices.GetDouble(totalDistanceKey);
            if (totalDistanceTravelled > FitnessHandler.instance.GetDistanceTravelled())
            {
                FitnessHandler.instance.SetTotalDistance(totalDistanceTravelled);
            }
            else
            {
                NPBinding.CloudServices.SetDouble(totalDistanceKey, FitnessHandler.instance.GetDistanceTravelled());
            }

            float totalDuration = (float)NPBinding.CloudServices.GetDouble(totalDurationKey);
            if (totalDuration > FitnessHandler.instance.GetDuration())
            {
                FitnessHandler.instance.SetTotalDuration(totalDuration);
            }
            else
            {
                NPBinding.CloudServices.SetDouble(totalDurationKey, FitnessHandler.instance.GetDuration());
            }

            int totalGamesPlayed = (int)NPBinding.CloudServices.GetLong(totalGamesPlayedKey);
            if (totalGamesPlayed > FitnessHandler.instance.GetGamesPlayed())
            {
                FitnessHandler.instance.SetTotalGames(totalGamesPlayed);
            }
            else
            {
                NPBinding.CloudServices.SetLong(totalGamesPlayedKey, FitnessHandler.instance.GetGamesPlayed());
            }

            int totalMultiplayerGamesPlayed = (int)NPBinding.CloudServices.GetLong(totalMultiPlayerGamesPlayedKey);
            if (totalMultiplayerGamesPlayed > FitnessHandler.instance.GetMultiplayerGamesPlayed())
            {
                FitnessHandler.instance.SetTotalMultiplayerGames(totalMultiplayerGamesPlayed);
            }
            else
            {
                NPBinding.CloudServices.SetLong(totalMultiPlayerGamesPlayedKey, FitnessHandler.instance.GetMultiplayerGamesPlayed());
            }

            int totalDaysActive = (int)NPBinding.CloudServices.GetLong(numberOfDaysActiveKey);
            if (totalDaysActive > FitnessHandler.instance.GetTotalNumberOfDaysPlayed())
            {
                FitnessHandler.instance.SetTotalDaysActive(totalDaysActive);
            }
            else
            {
                NPBinding.CloudServices.SetLong(numberOfDaysActiveKey, FitnessHandler.instance.GetTotalNumberOfDaysPlayed());
            }

            int bestStreak = (int)NPBinding.CloudServices.GetLong(bestStreakKey);
            if (bestStreak > FitnessHandler.instance.GetBestStreak())
            {
                FitnessHandler.instance.SetBestStreak(bestStreak);
            }
            else
            {
                NPBinding.CloudServices.SetLong(bestStreakKey, FitnessHandler.instance.GetBestStreak());
            }
        }

        // Runs even when sync is off or the store is not ready, so FitnessHandler refreshes after
        // every call.
        FitnessHandler.instance.UpdateSyncedValues();
    }
}
