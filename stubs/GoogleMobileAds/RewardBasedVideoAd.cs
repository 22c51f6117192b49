// Stand-in for GoogleMobileAds.Api.RewardBasedVideoAd: the one rewarded-video slot. No video ever
// loads, so OnAdRewarded is never raised; what is asked of it is kept as "ad" items.
using System;
using StandIn;

namespace GoogleMobileAds.Api
{
    public class RewardBasedVideoAd
    {
        RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            Kept.Keep("ad", "reward " + adUnitId + ": no fill");
        }

        public bool IsLoaded()
        {
            return false;
        }

        public void Show()
        {
            Kept.Keep("ad", "reward: show, nothing loaded");
        }
    }
}
