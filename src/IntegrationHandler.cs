/*
 * Connects the game to the native game services plugin. It signs the player in, pushes each mode's
 * best result to a leaderboard, unlocks achievements, and opens the leaderboard, achievement and
 * share views. The first instance to start becomes the static instance. A refused sign-in is
 * remembered in PlayerPrefs so that CheckAndAuthenticate skips later prompts, while the UI entry
 * points call Authenticate directly when the player is not signed in. Plugin results are reported
 * only through Debug.Log, except sign-in, which updates loginDenied.
 */
using System;
using VoxelBusters.NativePlugins;
using UnityEngine;
using VoxelBusters.Utility;
using VoxelBusters.NativePlugins.Internal;

public class IntegrationHandler : MonoBehaviour {

    /// <summary>
    /// Leaderboard IDs and achievement prefixes, addressed by mode index: 0 speed_run, 1
    /// pick_quick, 2 defuse_run, 3 ticking_clock, 4 restore_time, 5 turning_dial.
    /// </summary>
    string[] mode = new string[] { "speed_run", "pick_quick", "defuse_run", "ticking_clock", "restore_time", "turning_dial", "multiplayer_games_played", "overall_games_played", "best_streak" };
	string[] achievements = new string[] { "_bronze", "_silver", "_gold", "_platinum"};

	public static IntegrationHandler instance;
    public bool loginDenied;

	void Start()
	{
		if(instance == null){
			instance = this;
		}
	}

	public void CheckAndAuthenticate(){
		
		// The flag is stored as the text of bool.ToString, "True" or "False", which bool.Parse
		// reads back; with no key stored, the player is asked to sign in.
		loginDenied = PlayerPrefs.HasKey("loginDenied") ? bool.Parse(PlayerPrefs.GetString("loginDenied")) : false;
		if (!loginDenied)
		{
			Authenticate();
		}
	}

    public void Authenticate()
    {
		NPBinding.GameServices.LocalUser.Authenticate((bool _success, string _error) => {

			if (_success)
			{
                // Indexes follow the mode table: 0, 1, 3, 5 and 2 send high scores, and 4 is sent
                // below as a duration.
                SendLeaderBoardStat(0, FitnessHandler.instance.GetSpeedRunHighScore());
                SendLeaderBoardStat(1, FitnessHandler.instance.GetPickQuickHighScore());
                SendLeaderBoardStat(3, FitnessHandler.instance.GetTickingClockHighScore());
                float time = FitnessHandler.instance.GetRestoreTimeDuration();
                // A duration of -1 is skipped as no result. Otherwise seconds become hundredths:
                // 12.34 s gives 12340 ms, which the long division reports as 1234.
                if ((int)time != -1)
                {
                    TimeSpan timeSpan = TimeSpan.FromSeconds(time);
                    SendLeaderBoardStat(4, (long)timeSpan.TotalMilliseconds / 10);
                }
                SendLeaderBoardStat(5, FitnessHandler.instance.GetTurningDialHighScore());
                SendLeaderBoardStat(2, FitnessHandler.instance.GetDefuseRunHighScore());
                this.loginDenied = false;
			}
			else
			{
				Debug.Log("Sign-In Failed with error " + _error);
				this.loginDenied = true;
			}
			PlayerPrefs.SetString("loginDenied", this.loginDenied.ToString());
		});
    }

    void Update()
    {

    }

    public void SendLeaderBoardStat(int mode_index, long score){ReportLeaderBoardData(mode[mode_index], score);}

	private void ReportLeaderBoardData(string GLOBAL_LEADERBOARD_ID, long SCORE_TO_REPORT)
	{
		NPBinding.GameServices.ReportScoreWithGlobalID(GLOBAL_LEADERBOARD_ID, SCORE_TO_REPORT, (bool _success, string _error) => {
			if (_success)
			{
				Debug.Log(string.Format("Request to report score to leaderboard with GID= {0} finished successfully.", GLOBAL_LEADERBOARD_ID));
				Debug.Log(string.Format("New score= {0}.", SCORE_TO_REPORT));
			}
			else
			{
				Debug.Log(string.Format("Request to report score to leaderboard with GID= {0} failed.", GLOBAL_LEADERBOARD_ID));
				Debug.Log(string.Format("Error= {0}.", _error.GetPrintableString()));
			}
		});
	}

	public void AchievementUnlocked(int mode_index, int achievement_index){
		// For example, mode 0 with achievement 2 builds "speed_run_gold", which goes both to the
		// analytics report and to the game service at 100 percent.
		string achievement = mode[mode_index] + achievements[achievement_index];
		GACustomEvents.instance.ReportAchievementUnlocked(achievement);
		ReportAchievement(achievement);
	}

	private void ReportAchievement(string GLOBAL_ACHIEVEMNT_ID)
	{
		double PERCENT_COMPLETED = (double)100;

		NPBinding.GameServices.ReportProgressWithGlobalID(GLOBAL_ACHIEVEMNT_ID, PERCENT_COMPLETED, (bool _status, string _error) => {
			if (_status)
			{
				Debug.Log(string.Format("Request to report progress of achievement with GID= {0} finished successfully.", GLOBAL_ACHIEVEMNT_ID));
				Debug.Log(string.Format("Percentage completed= {0}.", PERCENT_COMPLETED));
			}
			else
			{
				Debug.Log(string.Format("Request to report progress of achievement with GID= {0} failed.", GLOBAL_ACHIEVEMNT_ID));
				Debug.Log(string.Format("Error= {0}.", _error.GetPrintableString()));
			}
		});
	}

	public void ShowLeaderboardUI()
    {
		if(NPBinding.GameServices.LocalUser.IsAuthenticated){
      		string GLOBAL_LEADERBOARD_ID = "default";
            eLeaderboardTimeScope timeScope = eLeaderboardTimeScope.ALL_TIME;
            NPBinding.GameServices.ShowLeaderboardUIWithGlobalID(GLOBAL_LEADERBOARD_ID, timeScope, (string _error) => {
				Debug.Log("Leaderboard view dismissed.");
				Debug.Log(string.Format("Error= {0}.", _error.GetPrintableString()));
			});
		}else{
			// When not signed in, a new sign-in attempt starts and the alert shows at once,
			// without waiting for the attempt's result.
			Authenticate();
	      	GameArenaDetector.instance.ShowAlertMessage("Game Center NA\nYou've not logged into game center");
		}
    }

	public void ShowAchievementUI()
    {
		if(NPBinding.GameServices.LocalUser.IsAuthenticated){
      		NPBinding.GameServices.ShowAchievementsUI((string _error) => {
				Debug.Log("Achievement view dismissed.");
				Debug.Log(string.Format("Error= {0}.", _error.GetPrintableString()));
			});
		}else{
			Authenticate();
	      	GameArenaDetector.instance.ShowAlertMessage("Game Center NA\nYou've not logged into game center");

		}
    }

	public void ShareScreenShotUsingShareSheet(string sharingText)
	{
		// Create share sheet
		ShareSheet _shareSheet = new ShareSheet();
		_shareSheet.Text = sharingText;
		_shareSheet.AttachScreenShot();

		// Set presentation style
		NPBinding.UI.SetPopoverPointAtLastTouchPosition();

		// Finally show sharing view
		NPBinding.Sharing.ShowView(_shareSheet, HandleSharingCompletion);
	}


	void HandleSharingCompletion(eShareResult _result)
	{
		// Whatever _result holds, both share panels are passed true again.
		FitnessHandler.instance.ShareAchievementPanel(true);
		FitnessHandler.instance.ShareLevelPanel(true);
	}

	public void ShareStatsUsingShareSheet(string sharingText){
		// Create share sheet
		ShareSheet _shareSheet = new ShareSheet();
		_shareSheet.Text = sharingText;
		_shareSheet.AttachScreenShot();

		// Set presentation style
		NPBinding.UI.SetPopoverPointAtLastTouchPosition();

		// Finally show sharing view
		NPBinding.Sharing.ShowView(_shareSheet, HandleStatsSharingCompletion);
	}

	void HandleStatsSharingCompletion(eShareResult _result)
	{
		ProfileHandler.instance.DoneSharing();
	}
}
