// Stand-in for the Google Mobile Ads plug-in's shared types (MobileAds, AdRequest, AdSize,
// AdPosition, event args). No ad network here: every load finds no fill, and what the app asks
// for is kept as "ad" items (StandIn.Kept).
using System;
using StandIn;

namespace GoogleMobileAds.Api
{
    public class MobileAds
    {
        public static void Initialize(string appId)
        {
            Kept.Keep("ad", "initialize " + appId);
        }
    }

    public class AdRequest
    {
        AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdSize
    {
        AdSize()
        {
        }

        /// <summary>Full screen width, height fitted to the screen.</summary>
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition
    {
        Top = 0,
        Bottom = 1,
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class CustomNativeEventArgs : EventArgs
    {
    }
}
