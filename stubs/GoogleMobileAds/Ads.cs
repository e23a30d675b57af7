// Stand-in for the Google Mobile Ads Unity plugin (GoogleMobileAds, GoogleMobileAds.Api): loads
// succeed on the next frame and are reported through the same events; Show logs and raises
// open/close. Nothing is ever granted.
using System;
using UnityEngine;

namespace GoogleMobileAds
{
    internal static class AdEvents
    {
        internal static void Raise(EventHandler<EventArgs> handler, object sender)
        {
            try
            {
                handler?.Invoke(sender, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) => Debug.Log("MobileAds initialized: " + appId);
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition { Top, Bottom }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class InterstitialAd
    {
        readonly string _adUnitId;
        bool _loaded, _destroyed;

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public InterstitialAd(string adUnitId) { _adUnitId = adUnitId; }

        public void LoadAd(AdRequest request) => UnityPlayer.NextFrame(() =>
        {
            if (_destroyed) return;
            _loaded = true;
            AdEvents.Raise(OnAdLoaded, this);
        });

        public bool IsLoaded() => _loaded && !_destroyed;

        public void Show()
        {
            if (!IsLoaded()) return;
            _loaded = false;
            Debug.Log("Interstitial shown: " + _adUnitId);
            AdEvents.Raise(OnAdOpening, this);
            if (!_destroyed) AdEvents.Raise(OnAdClosed, this);
        }

        public void Destroy()
        {
            _destroyed = true;
            _loaded = false;
        }
    }

    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }

        public void LoadAd(AdRequest request) => UnityPlayer.NextFrame(() => AdEvents.Raise(OnAdLoaded, this));
        public void Show() => Debug.Log("Banner shown");
        public void Hide() => Debug.Log("Banner hidden");
        /// <summary>
        /// Destroy does nothing in this stub, so a later LoadAd still raises OnAdLoaded; the
        /// plugin's Destroy releases the banner.
        /// </summary>
        public void Destroy() { }
    }

    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        /// <summary>
        /// In this stub LoadAd only logs the unit id; the plugin's RewardBasedVideoAd actually
        /// loads a video and reports the load and the reward through events, which this class
        /// lacks.
        /// </summary>
        public void LoadAd(AdRequest request, string adUnitId) => Debug.Log("Rewarded video requested: " + adUnitId);
    }
}
