/*
 * Maps the Android back key, read as KeyCode.Escape, to closing whatever is open. Other scripts
 * raise one flag per open screen or popup and Reset clears them all. Each frame a press is ignored
 * while an ad or animation runs. Otherwise one popup handler runs from a chain, and independently
 * one screen handler runs from a priority chain. The app quits only if neither chain matched.
 */
using UnityEngine;

public class AndroidHandler : MonoBehaviour
{
    /// <summary>
    /// Each flag marks a screen as open and is set by the code that opens it; the Update chain
    /// checks them in a fixed order, not in declaration order.
    /// </summary>
    public bool modeSelectionBackButton = false;
    public bool detectionPanelBackButton = false;
    public bool settingsBackButton = false;
    public bool multiplayerBackButton = false;
    public bool lobbyBackButton = false;
    public bool gameOverButton = false;
    public bool helpBackButton = false;
    public bool shareStatsBackButton = false;
    public bool buyPremiumBackButton = false;
    public bool activityPanelBackButton = false;
    public bool multiplayerJoinPanelBackButton = false;
    public bool homeScreenBackButton = false;
    public bool disconnectedBackButton = false;
    public bool achievementUnlockedBackButton = false;
    public bool levelUpgradedBackButton = false;

    /// <summary>
    /// Set only by the first instance to run Start.
    /// </summary>
    public static AndroidHandler instance;

    /// <summary>
    /// Set by AdIntegrator's opened and closed callbacks.
    /// </summary>
    public bool isAdPlaying;
    /// <summary>
    /// When true, back presses are dropped instead of queued.
    /// </summary>
    public bool isAnimating;

    public GameObject HomePanel;
    public GameObject SplashScreen;
    public GameObject WarningPanel;

    // Start is called before the first frame update
    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Clears every flag so the next press falls through to quitting unless a screen sets one
    /// again. Unity also calls a method named Reset in the Editor when the component is reset.
    /// </summary>
    public void Reset()
    {
        modeSelectionBackButton = false;
        detectionPanelBackButton = false;
        settingsBackButton = false;
        multiplayerBackButton = false;
        lobbyBackButton = false;
        gameOverButton = false;
        helpBackButton = false;
        shareStatsBackButton = false;
        buyPremiumBackButton = false;
        activityPanelBackButton = false;
        multiplayerJoinPanelBackButton= false;
        homeScreenBackButton = false;
        disconnectedBackButton = false;
        achievementUnlockedBackButton = false;
        levelUpgradedBackButton = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // A press during an ad or an animation is dropped, with no effect later.
            if (isAdPlaying)
                return;

            if (isAnimating)
                return;

            // This first chain handles popups and runs independently of the chain below, so a
            // single press can close a popup and also a screen under it, but never quits.
            bool popupClosed = disconnectedBackButton || achievementUnlockedBackButton || levelUpgradedBackButton;
            // Disconnection wins over the other popups and goes to the home screen.
            if (disconnectedBackButton)
            {
                Debug.Log("Disconnected Back Button ");
                ARGameManager.instance.BackToHome();
            }
            else if (achievementUnlockedBackButton)
            {
                // This branch clears its own flag before hiding the popup; the other branches
                // leave their flags to the methods they call.
                achievementUnlockedBackButton = false;
                FitnessHandler.instance.ShowAchievementUnlocked(false);
            }
            else if (levelUpgradedBackButton)
            {
                FitnessHandler.instance.ShowlevelUpgraded(false);
            }

            // Screen priority runs help, share stats, buy premium, activity, settings, game over,
            // detection, mode selection, home or multiplayer, then join or lobby. When several
            // flags are set, only the first one is handled per press.
            if (helpBackButton)
            {
                Debug.Log("Help Back Button");
                ARGameManager.instance.CloseInstructionPanel(false);
            }
            else if (shareStatsBackButton)
            {
                Debug.Log("Share Stats Back Button");
                SettingsHandler.instance.ShowProfilePanel(false);
            }
            else if (buyPremiumBackButton)
            {
                Debug.Log("Buy Premium Back Button");
                SettingsHandler.instance.ShowBuyPremiumPanel(false);
            }
            else if (activityPanelBackButton)
            {
                Debug.Log("Activity Back Button");
                ARGameManager.instance.ShowActivityPanel(false);
            }
            else if (settingsBackButton)
            {
                Debug.Log("Settings Back Button");
                ARGameManager.instance.ShowSettings(false);
            }
            else if (gameOverButton)
            {
                Debug.Log("Game Over Back Button");
                ARGameManager.instance.GameOverBackButton();
            }
            else if (detectionPanelBackButton)
            {
                Debug.Log("Detection Panel Back Button");
                ARGameManager.instance.BackButtonAction();
            }
            else if (modeSelectionBackButton)
            {
                Debug.Log("Mode Selection Back Button");
                ARGameManager.instance.ModePanelBackButton();
            }
            else if (homeScreenBackButton || multiplayerBackButton)
            {
                Debug.Log("To Home Back Button");
                ARGameManager.instance.BackToHome();
            }
            else if (multiplayerJoinPanelBackButton || lobbyBackButton)
            {
                Debug.Log("MultiPlayer Join Back Button");
                ARGameManager.instance.MultiPlayerBackButton();
            }
            else if (!popupClosed)
            {
                Debug.Log("Quitting Application");
                Application.Quit();
            }
        }
    }
}
