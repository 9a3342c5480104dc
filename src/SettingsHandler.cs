/*
 * Stores and applies the mute and premium settings and runs the settings-screen buttons. Both
 * flags are saved in PlayerPrefs as bool strings and read back in Start. UpdateIndices is the
 * single apply step: it redraws the buttons, pauses or resumes audio, saves both flags and
 * refreshes the screens that depend on premium. Panel changes happen behind the game manager's
 * fade-in and fade-out sequences.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

public class SettingsHandler : MonoBehaviour
{
    public static SettingsHandler instance;

    bool muted, boughtPremium;

    public Transform muteButton, buyButton;
    public GameObject buyPremiumPanel, profilePanel;

    public bool hasInitialized = false;

    void Start()
    {
        if(instance == null)
        {
            instance = this;
        }

        // Missing keys default to false. Values are written by bool.ToString and read back with
        // Boolean.Parse.
        muted = PlayerPrefs.HasKey("Muted") ? Boolean.Parse(PlayerPrefs.GetString("Muted")) : false;
        boughtPremium = PlayerPrefs.HasKey("BoughtPremium") ? Boolean.Parse(PlayerPrefs.GetString("BoughtPremium")) : false;
    }

    private void OnApplicationPause(bool pause)
    {
        if(!pause)
        {
            // On returning to the app, premium state is pushed to the other screens again.
            if (boughtPremium)
                SetBoughtState();
        }
    }

    public void UpdateIndices()
    {
        hasInitialized = true;
        Color organgeColor = ARGameManager.instance.playerColors[0];
        if(muted)
        {
            // Muted shows the first player color at 40% opacity. Unmuted shows it fully opaque.
            organgeColor.a = 0.4f;
        }
        muteButton.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = (muted) ? "UNMUTE" : "MUTE";
        muteButton.GetComponent<ProceduralImage>().color = (muted) ? organgeColor : ARGameManager.instance.playerColors[0];

        buyButton.gameObject.SetActive(!boughtPremium);

        // Pausing the AudioListener silences all audio while muted is set.
        AudioListener.pause = muted;

        PlayerPrefs.SetString("Muted", muted.ToString());
        PlayerPrefs.SetString("BoughtPremium", boughtPremium.ToString());

        // Runs on every call, so a mute toggle also refreshes the profile, activity and stats
        // screens.
        SetBoughtState();
    }

    public void OnMuteButtonClick()
    {
        muted = !muted;
        UpdateIndices();
    }

    public void SetBoughtPremium()
    {
        boughtPremium = true;
        UpdateIndices();
        ShowBuyPremiumPanel(false);
        // Plays a fade-in, then a fade-out, as a visual cue after the purchase.
        Sequence temp = ARGameManager.instance.AnimateFadeIn();
        temp.OnComplete(ARGameManager.instance.AnimateFadeOut);
        
    }

    private void SetBoughtState()
    {
        // The null check lets this run before the home screen exists.
        if(boughtPremium && HomeScreenHandler.instance != null)
        {
            HomeScreenHandler.instance.DisableRemoveAdsButton();
        }

        if (ProfileHandler.instance != null)
        {
            ProfileHandler.instance.CheckAndUnlockStats();
        }

        // Unlike the other screens, activityPanel is not null-checked here.
        ARGameManager.instance.activityPanel.GetComponent<ActivityHandler>().CheckAndUnlockStats();

        ARGameManager.instance.SetStats(false);
    }

    /// <summary>
    /// Opens an external store page in the system browser.
    /// </summary>
    public void OnMoreGamesButtonClick()
    {
        Application.OpenURL("https://play.google.com/store/apps/dev?id=0000000000000000000");
    }

    public void OnTwitterButtonClick()
    {
        Application.OpenURL("https://twitter.com/examplegames");
    }

    public void OnFacebookButtonClick()
    {
        Application.OpenURL("https://www.facebook.com/examplegames");
    }
    internal bool BoughtPremium()
    {
        return boughtPremium;
    }

    public void ShowBuyPremiumPanel(bool value)
    {
        Sequence temp = ARGameManager.instance.AnimateFadeIn();
        // The panel and back-button flag change only when the fade-in completes, so the switch is
        // hidden behind the fade.
        temp.OnComplete(() =>
        {
            buyPremiumPanel.SetActive(value);
            AndroidHandler.instance.buyPremiumBackButton = value;
            ARGameManager.instance.AnimateFadeOut();
        });
    }

    public void ShowProfilePanel(bool value)
    {
        Sequence temp = ARGameManager.instance.AnimateFadeIn();
        // Added as a callback inside the fade sequence, followed by a 0.1 s pause, so the panel
        // switch settles before the fade-out starts.
        temp.AppendCallback(() =>
        {
            profilePanel.SetActive(value);
            AndroidHandler.instance.shareStatsBackButton = value;
        });

        temp.AppendInterval(0.1f);

        temp.OnComplete(() =>
        {
            ARGameManager.instance.AnimateFadeOut();
        });
    }
}
