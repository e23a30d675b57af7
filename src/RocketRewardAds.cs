using GoogleMobileAds.Api;

/// <summary>
/// A lazily created singleton that keeps one rewarded video loaded.
/// </summary>
public class RocketRewardAds
{
    private static RocketRewardAds _instance;

    private readonly string _rewardId = "YOUR_ADMOB_REWARDED_UNIT_ID";

    public static RocketRewardAds Instance
    {
        get
        {
            return _instance ?? (_instance = new RocketRewardAds());
        }
    }

    public void Request()
    {
        RewardBasedVideoAd.Instance.LoadAd(new AdRequest.Builder().Build(), _rewardId);
    }
}
