/*
 * Native ad kinds; CustomTemplate is the only one and has the value zero.
 */
namespace GoogleMobileAds.Api
{
    public enum NativeAdType
    {
        CustomTemplate
    }
}
