// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
namespace GoogleMobileAds.Api
{
using UnityEngine;
public class AdRequest
{
    public class Builder
    {
        public Builder() { }
        public AdRequest Build() => throw null;
    }
}
public class MobileAds
{
    public static void Initialize(string appId) { }
}
public class AdSize
{
    public static readonly AdSize SmartBanner;
}
public enum AdPosition
{
    Bottom = 1,
}
public class BannerView
{
    public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }
    public void LoadAd(AdRequest request) { }
    public void Show() { }
    public void Hide() { }
    public void Destroy() { }
    public BannerView() { }
}
public class InterstitialAd
{
    public InterstitialAd(string adUnitId) { }
    public void LoadAd(AdRequest request) { }
    public bool IsLoaded() => throw null;
    public void Show() { }
    public void Destroy() { }
    public InterstitialAd() { }
}
public class RewardBasedVideoAd
{
    public static RewardBasedVideoAd Instance { get; set; }
    public event EventHandler<Reward> OnAdRewarded;
    public void LoadAd(AdRequest request, string adUnitId) { }
    public bool IsLoaded() => throw null;
    public void Show() { }
}
public class Reward : System.EventArgs
{
    public string Type { get; set; }
    public double Amount { get; set; }
}
public class AdFailedToLoadEventArgs : System.EventArgs
{
}
public class CustomNativeEventArgs : System.EventArgs
{
}
}
