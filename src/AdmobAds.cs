/*
 * Wraps Google Mobile Ads interstitials and a bottom banner behind a lazily created singleton.
 * Construction initializes the SDK and, two seconds later, requests the first interstitial. At
 * most one interstitial object is held in _interstitial while it loads or waits to be shown; a
 * failed load or a close destroys it and clears the field, and a close also starts loading the
 * next one. ShowEndGame decides when to show, using the play count and a call counter compared
 * against remote config values. RequestBanner replaces any existing banner view, and the banner
 * events keep _isbannerLoaded current and can show the banner once it loads.
 */
using UnityEngine;
using GoogleMobileAds;
using GoogleMobileAds.Api;
using UniRx;
using System;

public class AdmobAds
{
    /// <summary>
    /// Assigned only by the Instance getter on first access.
    /// </summary>
    private static AdmobAds _instance;

    private InterstitialAd _interstitial;

    private BannerView _bannerView;

    /// <summary>
    /// Set by each RequestBanner call; when true, the banner's load handler shows it immediately.
    /// </summary>
    private bool _autoShow;

    /// <summary>
    /// True from a banner load until a load failure or a close; IsBannerLoaded returns it.
    /// </summary>
    private bool _isbannerLoaded;

    private readonly string _admobId = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";

    private readonly string _bannerId = "YOUR_ADMOB_BANNER_UNIT_ID";

    /// <summary>
    /// Calls to ShowEndGame since the last interstitial attempt. Starting at 100 means the first
    /// eligible end of game becomes 101 and shows an ad unless "ads_number" is above 101.
    /// </summary>
    int _adsCounter = 100;

    public AdmobAds(string appId)
    {
        MobileAds.Initialize(appId);
        // The UniRx timer fires once, so the first interstitial load starts two seconds after
        // construction.
        Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe(_ =>
        {
            this.RequestInterstitial();
        });
    }

    public static AdmobAds Instance
    {
        get
        {
            // The first read constructs the singleton, which initializes the SDK and schedules the
            // first interstitial request.
            return _instance ?? (_instance = new AdmobAds("YOUR_ADMOB_APP_ID"));
        }
    }


	public void ForceShowInterstitial()
	{
		// Skips the remove-ads check in ShowInterstitial and ignores whether anything was shown.
		this.InterShow();
	}

    public bool ShowInterstitial()
    {
        // With ads removed this reports true as though an ad had been shown.
        if (SyvoTra.DataManager.ISRemoveAds()) return true;
        return this.InterShow();
    }

    public void ShowEndGame()
    {
        // The counter rises on every call, even before the play-count gate opens. Example with
        // ads_number 2: after a reset to 0, the next call gives 1 (no ad) and the one after gives
        // 2 (ad, reset).
        _adsCounter++;
        // The remote double values are truncated to int by the cast.
        if (SyvoTra.DataManager.PlayGameCount >= (int)RocketRemoteConfig.GetConfig("play_time_show_ads").DoubleValue)
        {
            if (_adsCounter >= (int)RocketRemoteConfig.GetConfig("ads_number").DoubleValue)
            {
                this.ShowInterstitial();
                // Reset happens even when ShowInterstitial returned false, so a missed show waits
                // for the full count again.
                _adsCounter = 0;
            }
        }
    }

    bool InterShow()
    {
        // Shows only a created and fully loaded ad; otherwise a load is requested for later.
        if (this._interstitial != null && this._interstitial.IsLoaded())
        {
			this._interstitial.Show ();
            return true;
        }
        Debug.Log("Interstitial is not ready yet.");
        // Starts a new load only if the field is null, that is, after a failed load or a close; a
        // pending ad is left alone.
        this.RequestInterstitial();
        return false;

    }
    public void RequestInterstitial()
    {
        // Prevents a second load while an ad exists; the failed-load and closed handlers clear the
        // field.
        if (this._interstitial != null)
        {
            return;
        }
        this._interstitial = new InterstitialAd(_admobId);

        this._interstitial.OnAdLoaded +=this.HandleInterstitialLoaded;
        this._interstitial.OnAdFailedToLoad += this.HandleInterstitialFailedToLoad;
        this._interstitial.OnAdOpening += this.HandleInterstitialOpened;
        this._interstitial.OnAdClosed += this.HandleInterstitialClosed;
        this._interstitial.OnAdLeavingApplication += this.HandleInterstitialLeftApplication;

        // Loading is asynchronous, and the result arrives through the handlers subscribed above.
        this._interstitial.LoadAd(this.createAdRequest());
    }
    public bool IsLoaded()
    {
        if (this._interstitial == null)
        {
            // The request sets the field to a new ad, so the call returns that ad's load state
            // straight after LoadAd.
            RequestInterstitial();
            return this._interstitial.IsLoaded();
        }
        else
        {
            return this._interstitial.IsLoaded();
        }
    }
    private AdRequest createAdRequest()
    {
        return new AdRequest.Builder().Build();
    }

    // Ad Request 

    public void RequestBanner(bool autoShow = false)
    {
        Debug.LogError("RequestBanner" + _bannerView);
        _autoShow = autoShow;

        // Re-create banner with new size

        if (_bannerView != null)
        {
            // The old view is hidden and destroyed before the field is replaced, so only one
            // banner remains.
            _bannerView.Hide();
            _bannerView.Destroy();
        }

        // Create a 320x50 banner at the bottom of the screen.
        _bannerView = new BannerView(_bannerId, AdSize.Banner, AdPosition.Bottom);

        this._bannerView.OnAdLoaded += this.HandleOnAdLoaded;
        this._bannerView.OnAdFailedToLoad += this.HandleOnAdFailedToLoad;
        this._bannerView.OnAdOpening += this.HandleOnAdOpened;
        this._bannerView.OnAdClosed += this.HandleOnAdClosed;
        this._bannerView.OnAdLeavingApplication += this.HandleOnAdLeavingApplication;

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();

        // _isbannerLoaded changes only when the load or failure event fires.
        this._bannerView.LoadAd(request);
    }
    public bool IsBannerLoaded()
    {
        if (this._bannerView == null)
        {
            // Starts a load without auto-show; the flag stays false until the load event.
            this.RequestBanner(false);
        }
        return this._isbannerLoaded;
    }

    public void ShowBanner()
    {
        if (this._bannerView == null)
        {
            // Show is then called on the newly created view before its load has finished.
            this.RequestBanner(false);
        }
        this._bannerView.Show();
    }

    public void HideBanner()
    {
        // Does nothing if no banner has been requested yet.
        if (this._bannerView == null) return;
        this._bannerView.Hide();
    }

    #region Interstitial

    void HandleInterstitialLoaded(object sender, EventArgs args)
    {
        Debug.Log("HandleInterstitialLoaded event received.");
    }

    void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        Debug.Log("HandleInterstitialFailedToLoad event received with message: "+ args.Message);
        // Clearing the field lets the next InterShow or IsLoaded call create a fresh ad; this
        // handler does not retry.
        _interstitial.Destroy();
        _interstitial = null;
    }

    void HandleInterstitialOpened(object sender, EventArgs args)
    {
        Debug.Log("HandleInterstitialOpened event received");
    }

    void HandleInterstitialClosed(object sender, EventArgs args)
    {
        Debug.Log("HandleInterstitialClosed event received");
        // The shown ad is discarded and a replacement is preloaded right away for the next show.
        _interstitial.Destroy();
        _interstitial = null;
        RequestInterstitial();
    }

    void HandleInterstitialLeftApplication(object sender, EventArgs args)
    {
        Debug.Log("HandleInterstitialLeftApplication event received");
    }

    public void HandleOnAdLoaded(object sender, EventArgs args)
    {
        Debug.Log("HandleAdLoaded event received");
        this._isbannerLoaded = true;
        // _bannerView is already set here, so ShowBanner shows the view that just loaded.
        if (this._autoShow) this.ShowBanner();
    }

    public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        Debug.Log("HandleFailedToReceiveAd event received with message: " + args.Message);
        _isbannerLoaded = false;
    }

    public void HandleOnAdOpened(object sender, EventArgs args)
    {
        Debug.Log("HandleAdOpened event received");
    }

    public void HandleOnAdClosed(object sender, EventArgs args)
    {
        Debug.Log("HandleAdClosed event received");
        // A closed banner counts as not loaded until the next load event.
        this._isbannerLoaded = false;
    }

    public void HandleOnAdLeftApplication(object sender, EventArgs args)
    {
        Debug.Log("HandleAdLeftApplication event received");
    }

    public void HandleOnAdLeavingApplication(object sender, EventArgs args)
    {
        Debug.Log("HandleOnAdLeavingApplication event received");
    }

    #endregion
}
