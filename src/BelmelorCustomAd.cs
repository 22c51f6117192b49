/*
 * Plays a video ad through the attached MediaPlayerCtrl for users without Pro, but only when the
 * remote config value named by AdCheck allows it. The native banner is hidden while the ad plays
 * and shown again when the video ends or when no player is found. Update pauses and resumes
 * playback to follow the parent UIState's Supressed flag. A tap logs an analytics event and opens
 * a store page.
 */
using UnityEngine;
using UnityEngine.Analytics;

[RequireComponent(typeof(MediaPlayerCtrl))]
public class BelmelorCustomAd : MonoBehaviour
{
    public string AdCheck = "ShowKKAd";

    public string iOSID = "YOUR_IOS_APP_ID";
    public string GoogleSKU = "YOUR_GOOGLE_PACKAGE_ID";
    public string AmazonLink = string.Empty;

    private UIState m_parent;
    private MediaPlayerCtrl m_ctrl;

    private bool m_paused;

    private void Start()
    {
        if (LocalUser.Instance.HasPro)
        {
            gameObject.SetActive(false);
            return;
        }

        bool customAd = true;
        // The value read under the AdCheck key decides whether the ad shows; false turns the whole
        // object off before any banner or player work.
        Parse.ParseConfig.CurrentConfig.TryGetValue<bool>(AdCheck, out customAd);

        if(!customAd)
        {
            gameObject.SetActive(false);
            return;
        }

        m_parent = GetComponentInParent<UIState>();

        BelmelorNative.Instance.AdsHideBanner();

        m_ctrl = GetComponent<MediaPlayerCtrl>();

        if(m_ctrl)
        {
            // When the video finishes, the ad hides itself and restores the banner, so the banner
            // stays hidden only while the ad runs.
            m_ctrl.OnEnd += delegate
            {
                gameObject.SetActive(false);
                BelmelorNative.Instance.AdsShowBanner();
            };
        }
        else
        {
            gameObject.SetActive(false);
            BelmelorNative.Instance.AdsShowBanner();
        }
    }

    private void Update()
    {
        if(m_parent && m_ctrl)
        {
            if(m_parent.Supressed)
            {
                m_ctrl.Pause();
                m_paused = true;
            }
            else if(m_paused)
            {
                m_ctrl.Play();
                m_paused = false;
                BelmelorNative.Instance.AdsHideBanner();
            }
        }
    }

    public void Tapped()
    {
        UnityEngine.Analytics.Analytics.CustomEvent(AdCheck+"_Clicked");
        // The link is always the Google Play page built from GoogleSKU, whatever the platform.
        string link = "https://play.google.com/store/apps/details?id=" + GoogleSKU;
        Application.OpenURL(link);
    }
}
