using System.Collections.Generic;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{

    //
    // The interfaces in this file are used to define client interfaces used to
    // communicate between the plugin and concrete implementations of the native ads.
    // The unified API uses adapters to allow mediation to create and monetize 
    // only one type of native ad object. As such, it is important that the interfaces
    // defined in this file stay as close to the version being used in the underlying
    // native ad implementation.
    //
    public interface IAdLoaderClient
    {
        event System.EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        event System.EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        void LoadAd(AdRequest request);
    }

    /// <summary>
    /// Implemented per platform; callers reach template ad content only through this interface.
    /// </summary>
    public interface ICustomNativeTemplateClient
    {
        string GetTemplateId();

        byte[] GetImageByteArray(string key);

        List<string> GetAvailableAssetNames();

        string GetText(string key);

        void PerformClick(string assetName);

        void RecordImpression();
    }
}
