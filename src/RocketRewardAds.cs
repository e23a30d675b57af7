using System;
using GoogleMobileAds.Api;
using UnityEngine;

/// <summary>
/// A lazily created singleton that keeps one rewarded video loaded.
/// </summary>
public class RocketRewardAds
{
    private static RocketRewardAds _instance;

    private readonly string _rewardId = "YOUR_ADMOB_REWARDED_UNIT_ID";

    public RocketRewardAds()
    {
        RewardBasedVideoAd.Instance.OnAdLoaded += HandleRewardBasedVideoLoaded;
    }

    public static RocketRewardAds Instance
    {
        get
        {
            return _instance ?? (_instance = new RocketRewardAds());
        }
    }

    public void Request()
    {
        if (RewardBasedVideoAd.Instance.IsLoaded()) return;
        RewardBasedVideoAd.Instance.LoadAd(new AdRequest.Builder().Build(), _rewardId);
    }

    void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
        Debug.Log("HandleRewardBasedVideoLoaded event received");
    }
}
