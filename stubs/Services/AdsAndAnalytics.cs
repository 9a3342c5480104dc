// Stand-ins for the ad network (GoogleMobileAds) and analytics (GameAnalyticsSDK): an interstitial
// that loads at once and, when shown, prints that it is showing and closes; analytics that print each
// design and progression event as sent.
using System;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) => Debug.Log("[ads] initialized");
    }

    public class AdRequest
    {
        public class Builder
        {
            public Builder() { }
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class InterstitialAd
    {
        readonly string adUnitId;
        bool loaded, destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

        public void LoadAd(AdRequest request)
        {
            loaded = !destroyed;
            Debug.Log("[ads] interstitial requested");
            // Loading here finishes at once and succeeds unless the ad was destroyed, ignoring the
            // request and ad unit id, whereas the real SDK loads over the network and raises
            // OnAdLoaded later.
            if (loaded) OnAdLoaded?.Invoke(this, EventArgs.Empty);
            else OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "ad destroyed" });
        }

        public bool IsLoaded() => loaded && !destroyed;

        public void Show()
        {
            if (!IsLoaded()) return;
            loaded = false;
            // Both events fire within Show, while a real interstitial stays on screen until the
            // user dismisses it.
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            Debug.Log("[ads] interstitial showing");
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy()
        {
            destroyed = true;
            loaded = false;
        }
    }
}

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Undefined, Start, Complete, Fail }

    public static class GameAnalytics
    {
        public static void Initialize() => Debug.Log("[analytics] initialized");
        public static void NewDesignEvent(string eventName) => Debug.Log("[analytics] design " + eventName);
    }
}

namespace GameAnalyticsSDK.Wrapper
{
    public static class GA_Wrapper
    {
        public static void AddProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, IDictionary<string, object> fields) =>
            Debug.Log("[analytics] progression " + progressionStatus + " " + string.Join(":", new[] { progression01, progression02, progression03 }.Where(p => p != null)));

        public static void AddProgressionEventWithScore(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score, IDictionary<string, object> fields) =>
            Debug.Log("[analytics] progression " + progressionStatus + " " + string.Join(":", new[] { progression01, progression02, progression03 }.Where(p => p != null)) + " score " + score);
    }
}
