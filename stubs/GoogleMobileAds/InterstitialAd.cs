// Stand-in for GoogleMobileAds.Api.InterstitialAd: a full-screen ad that never loads; what is asked
// of it is kept as "ad" items.
using StandIn;

namespace GoogleMobileAds.Api
{
    public class InterstitialAd
    {
        readonly string m_adUnitId;

        public InterstitialAd(string adUnitId)
        {
            m_adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            Kept.Keep("ad", "interstitial " + m_adUnitId + ": no fill");
        }

        public bool IsLoaded()
        {
            return false;
        }

        public void Show()
        {
            Kept.Keep("ad", "interstitial " + m_adUnitId + ": show, nothing loaded");
        }

        public void Destroy()
        {
            Kept.Keep("ad", "interstitial " + m_adUnitId + ": destroy");
        }
    }
}
