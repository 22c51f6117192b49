// Stand-in for GoogleMobileAds.Api.BannerView: a banner that never gets an ad; what is asked of it
// is kept as "ad" items.
using StandIn;

namespace GoogleMobileAds.Api
{
    public class BannerView
    {
        readonly string m_adUnitId;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            m_adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            Kept.Keep("ad", "banner " + m_adUnitId + ": no fill");
        }

        public void Show()
        {
            Kept.Keep("ad", "banner " + m_adUnitId + ": show");
        }

        public void Hide()
        {
            Kept.Keep("ad", "banner " + m_adUnitId + ": hide");
        }

        public void Destroy()
        {
            Kept.Keep("ad", "banner " + m_adUnitId + ": destroy");
        }
    }
}
