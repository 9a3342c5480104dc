/*
 * Wraps a Google Mobile Ads interstitial for other scripts. Start initializes the SDK once, for
 * the first instance. RequestAdvertisement destroys any previous interstitial, builds a new one,
 * subscribes the handlers and starts loading. ShowAdvertisement shows it only if loading has
 * finished; it must follow at least one request because interstitial is read without a null check.
 * The opened and closed handlers toggle AndroidHandler.instance.isAdPlaying, which makes the back
 * key do nothing while an ad is on screen.
 */
using GoogleMobileAds.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdIntegrator : MonoBehaviour
{
    /// <summary>
    /// Set only by the first instance to run Start; later instances skip SDK initialization.
    /// </summary>
    public static AdIntegrator instance;

    private InterstitialAd interstitial;

    public void Start()
    {
        if (instance == null)
        {
            instance = this;

            string appId = "ca-app-pub-0000000000000000~0000000000";
            MobileAds.Initialize(appId);
        }
    }

    //Wait for 3 seconds and show an interstitial.
    private IEnumerator SampleAd()
    {
        RequestInterstitial();
        yield return new WaitForSeconds(3);
        ShowInterstitial();
    }

    /// <summary>
    /// Releases the native ad object when this component is disabled.
    /// </summary>
    private void OnDisable()
    {
        if(interstitial != null)
        {
            interstitial.Destroy();
        }
    }

    public void ShowAdvertisement()
    {
        ShowInterstitial();
    }
    public void RequestAdvertisement()
    {
        RequestInterstitial();
    }

    private AdRequest CreateAdRequest()
    {
        return new AdRequest.Builder().Build();
    }


    private void RequestInterstitial()
    {
        string adUnitId = "ca-app-pub-0000000000000000/0000000000";

        // Clean up interstitial ad before creating a new one.
        if (this.interstitial != null)
        {
            this.interstitial.Destroy();
        }

        // Create an interstitial.
        this.interstitial = new InterstitialAd(adUnitId);

        // Register for ad events.
        this.interstitial.OnAdLoaded += this.HandleInterstitialLoaded;
        this.interstitial.OnAdFailedToLoad += this.HandleInterstitialFailedToLoad;
        this.interstitial.OnAdOpening += this.HandleInterstitialOpened;
        this.interstitial.OnAdClosed += this.HandleInterstitialClosed;
        this.interstitial.OnAdLeavingApplication += this.HandleInterstitialLeftApplication;

        // Load an interstitial ad.
        this.interstitial.LoadAd(this.CreateAdRequest());

    }

    private void ShowInterstitial()
    {
        // A show request before loading finishes only logs, with no automatic retry.
        if (this.interstitial.IsLoaded())
        {
            this.interstitial.Show();
        }
        else
        {
            MonoBehaviour.print("Interstitial is not ready yet");
        }
    }

    #region Interstitial callback handlers

    public void HandleInterstitialLoaded(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialLoaded event received");
    }

    public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialFailedToLoad event received with message: " + args.Message);
    }

    public void HandleInterstitialOpened(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialOpened event received");
        // Back key handling in AndroidHandler stops while this is true.
        AndroidHandler.instance.isAdPlaying = true;
    }

    public void HandleInterstitialClosed(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialClosed event received");
        // Clearing the flag here lets the back key work again once the ad is dismissed.
        AndroidHandler.instance.isAdPlaying = false;
    }

    public void HandleInterstitialLeftApplication(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialLeftApplication event received");
    }

    #endregion
}
