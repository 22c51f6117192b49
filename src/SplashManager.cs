/*
 * Screen stack controller and singleton for the fasting app's splash UI. Awake caches the user,
 * native and log-manager singletons. LoadIn then picks the starting screen: the fast screen when
 * the latest log is active, otherwise the select screen. Each Push method sets the title, pops the
 * current screen, pushes a new one, and calls CheckProAndIcons to switch the Pro and non-Pro
 * toolbars and the ad banner. The class also schedules the end-of-fast, encouragement and
 * next-fast reminder local notifications, and shows a one-time offline message.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class SplashManager : UIManager
{
    public static SplashManager Instance { get; private set; }

    public SelectScreen SelectScreenPrefab;
    public FastScreen FastScreenPrefab;
    public CustomTimeScreen CustomTimeScreenPrefab;
    public GoalScreen GoalScreenPrefab;
    public LogsScreen LogsScreenPrefab;
    public UpgradeScreen UpgradeScreenPrefab;
    public ComparisonScreen ComparisonScreenPrefab;
    public FastingMainMenu FastingMainMenuPrefab;
    public FastingSettings FastingSettingsPrefab;
    public SupportScreen SupportScreenPrefab;

    public Text ScreenNameText;
    public Text DebugText;
    public Image BannerLogo;

    public RectTransform ProToolbarParent;
    public RectTransform NoProToolbarParent;

    public string DisplayVersion = Version;

    private LocalUser m_localUserInstance;
    private BelmelorNative m_belmelorNativeInstance;
    private FastLogManager m_logManager;

    protected void Awake()
    {
        // Instance is set before LoadIn, so screens created from here can reach the manager
        // through SplashManager.Instance.
        Instance = this;
        m_localUserInstance = LocalUser.Instance;
        m_belmelorNativeInstance = BelmelorNative.Instance;
        m_logManager = FastLogManager.Instance;

        LoadIn();
    }

    private void LoadIn()
    {
        // An active latest fast also becomes the user's CurrentFast before the fast screen is
        // chosen.
        if (m_logManager.LatestLog == null || !m_logManager.LatestLog.FastActive)
        {
            //Load Select Screen.
            ScreenNameText.text = "Pick Your Fast";
            DefaultState = SelectScreenPrefab;
        }
        else
        {
            //Load Fast Screen.
            ScreenNameText.text = "Fasting";
            m_localUserInstance.CurrentFast = m_logManager.LatestLog;
            DefaultState = FastScreenPrefab;
        }
        CheckProAndIcons(false);

        // The coroutine is started by name. It shows the offline message once and then clears the
        // flag.
        if (SaveSystem.GetBool("FastingOffline", false))
        {
            StartCoroutine("HoldOfflineMessage");
        }
    }

    /// <summary>
    /// Enables or disables the ads completely depending on if the Pro version has been purchased.
    /// </summary>
    private void CheckProAndIcons(bool hideAdsAnyway_, bool showLogo = false)
    {
        // showLogo turns the banner logo on; when left out, the logo is hidden.
        BannerLogo.enabled = showLogo;

        if (m_localUserInstance.HasFastingPro)
        {
            ProToolbarParent.gameObject.SetActive(true);

            for (int i = 0; i < ProToolbarParent.childCount; i++)
            {
                ProToolbarParent.GetChild(i).gameObject.SetActive(true);
            }
            NoProToolbarParent.gameObject.SetActive(false);
        }
        else
        {
            NoProToolbarParent.gameObject.SetActive(true);

            for (int i = 0; i < NoProToolbarParent.childCount; i++)
            {
                // Non-Pro toolbar icons stay hidden while the user's Virgin flag is true.
                NoProToolbarParent.GetChild(i).gameObject.SetActive(!m_localUserInstance.Virgin);
            }
            ProToolbarParent.gameObject.SetActive(false);
        }

        // The banner is hidden for Pro users or when the caller asks for it, as the goal, logs and
        // settings screens do. Otherwise the banner shows and the title is made transparent.
        if (m_localUserInstance.HasFastingPro || hideAdsAnyway_)
        {
            m_belmelorNativeInstance.AdsHideBanner();
            ScreenNameText.color = Color.white;
        }
        else
        {
            m_belmelorNativeInstance.AdsShowBanner();
            ScreenNameText.color = Color.clear; //Clear this field due to ad positioning.
        }
    }

    public void ChangeDebugText(string change_, bool add_ = false)
    {
        if (add_)
        {
            DebugText.text += change_;
        }
        else
        {
            DebugText.text = change_;

        }
    }

    /// <summary>
    /// Iterates through every icon that appears on the toolbar one by one to make sure the system
    /// recognizes it.
    /// </summary>
    public void EnsureIconsVisible()
    {
        StartCoroutine(ActivateAllIcons());
    }

    /// <summary>
    /// Shows the toolbar that matches the Pro state and turns on its icons one at a time, 0.25
    /// seconds apart. Four icons take one second.
    /// </summary>
    private IEnumerator ActivateAllIcons()
    {
        if (m_localUserInstance.HasFastingPro)
        {
            NoProToolbarParent.gameObject.SetActive(false);
            ProToolbarParent.gameObject.SetActive(true);

            for (int i = 0; i < ProToolbarParent.childCount; i++)
            {
                yield return new WaitForSeconds(0.25f);
                ProToolbarParent.GetChild(i).gameObject.SetActive(true);
            }
        }
        else
        {
            ProToolbarParent.gameObject.SetActive(false);
            NoProToolbarParent.gameObject.SetActive(true);

            for (int i = 0; i < NoProToolbarParent.childCount; i++)
            {
                yield return new WaitForSeconds(0.25f);
                NoProToolbarParent.GetChild(i).gameObject.SetActive(true);
            }
        }
    }

    public void PushSplash()
    {
        ScreenNameText.text = string.Empty;
        PopToDefault();
        CheckProAndIcons(false);
    }

    public void PushSelect()
    {
        ScreenNameText.text = "Pick Your Fast";
        Pop();
        Push(SelectScreenPrefab);
        CheckProAndIcons(false);
    }

    public void PushFast()
    {
        // The title text doubles as state: if it already reads "Fasting", the call does nothing.
        // This stops a second fast screen from being pushed on top of the first.
        if (ScreenNameText.text != "Fasting")
        {
            ScreenNameText.text = "Fasting";
            Pop();
            Push(FastScreenPrefab);
            CheckProAndIcons(false);
        }
    }

    public void PushCustomTime()
    {
        ScreenNameText.text = "Enter Your Custom Fast Time";
        Pop();
        Push(CustomTimeScreenPrefab);
        CheckProAndIcons(false);
    }

    public void PushGoal()
    {
        ScreenNameText.text = string.Empty;
        // After the goal screen, the default screen becomes the select screen, so PopToDefault
        // from here lands on the picker.
        DefaultState = SelectScreenPrefab;
        Pop();
        Push(GoalScreenPrefab);
        CheckProAndIcons(true, true);
    }

    public void PushLogs()
    {
        ScreenNameText.text = string.Empty;
        Pop();
        Push(LogsScreenPrefab);
        CheckProAndIcons(true, true);
    }

    public void PushUpgrade()
    {
        ScreenNameText.text = "Upgrade to Pro!";
        Pop();
        Push(UpgradeScreenPrefab);
        CheckProAndIcons(false);
    }

    public void PushComparison()
    {
        ScreenNameText.text = "Compare Your Progress";
        Pop();
        Push(ComparisonScreenPrefab);
        CheckProAndIcons(false);
    }

    public void PushMainMenu()
    {
        ScreenNameText.text = "Options";
        Pop();
        Push(FastingMainMenuPrefab);
        CheckProAndIcons(false);
    }

    public void PushSettingsMenu()
    {
        ScreenNameText.text = string.Empty;
        Pop();
        Push(FastingSettingsPrefab);
        CheckProAndIcons(true, true);
    }

    public void PushCustomerSupport()
    {
        ScreenNameText.text = "Support";
        Pop();
        Push(SupportScreenPrefab);
        CheckProAndIcons(false);
    }

    /// <summary>
    /// Makes the same check as LoadIn, but at runtime. It pushes the fast screen for an active
    /// latest log and the select screen otherwise.
    /// </summary>
    public void PushFastOrSelect()
    {
        if (m_logManager.LatestLog == null || !m_logManager.LatestLog.FastActive)
        {
            PushSelect();
        }
        else
        {
            m_localUserInstance.CurrentFast = m_logManager.LatestLog;
            PushFast();
        }
    }

    public void SendEndFastNotification(TimeSpan remainingTime_, string message_)
    {
        m_belmelorNativeInstance.LocalNotificationSend(remainingTime_, "Fast Completed!", message_);
        Debug.LogError("Message: Set up new End of Fast Notification");
    }

    public void SendEncouragementNotifications(string[] messages_)
    {
        // The five delays are about 1, 6, 16, 36 and 60 minutes. Each comes from two separate
        // UtcNow reads, so a delay can be slightly off.
        TimeSpan m1 = DateTime.UtcNow.AddMinutes(1) - DateTime.UtcNow;
        TimeSpan m2 = DateTime.UtcNow.AddMinutes(6) - DateTime.UtcNow;
        TimeSpan m3 = DateTime.UtcNow.AddMinutes(16) - DateTime.UtcNow;
        TimeSpan m4 = DateTime.UtcNow.AddMinutes(36) - DateTime.UtcNow;
        TimeSpan m5 = DateTime.UtcNow.AddMinutes(60) - DateTime.UtcNow;

        TimeSpan[] remainingTimes = new TimeSpan[] { m1, m2, m3, m4, m5 };

        for (int i = 0; i < remainingTimes.Length; i++)
        {
            // The last notification has fixed text. The first four use messages_[0] to
            // messages_[3], so the array needs at least four entries.
            if (i == remainingTimes.Length - 1)
            {
                m_belmelorNativeInstance.LocalNotificationSend(remainingTimes[i], "Congratulations!", "You made it another hour! Keep up the great work!!!");
                Debug.Log("Message #" + (i + 1) + " is: Congratulations!!!");
            }
            else
            {
                m_belmelorNativeInstance.LocalNotificationSend(remainingTimes[i], "Keep Going!", messages_[i]);
                Debug.Log("Message #" + (i + 1) + " is: " + messages_[i]);
            }
            Debug.Log("Remaining Time Until Message #" + (i + 1) + " : " + DateTime.UtcNow.AddMinutes(remainingTimes[i].TotalMinutes).ToLocalTime());
        }
    }

    public void SendNextFastReminderNotification()
    {
        // A reminder is scheduled only when ReminderTime is above zero hours. For example, a value
        // of 8 fires 8 hours from now.
        if (LocalUser.Instance.ReminderTime > 0)
        {
            TimeSpan remainingTime = (DateTime.UtcNow.AddHours(LocalUser.Instance.ReminderTime) - DateTime.UtcNow);
            m_belmelorNativeInstance.LocalNotificationSend(remainingTime, "Ready to Fast?", "Your last fast ended " + LocalUser.Instance.ReminderTime + " hours ago. Ready for the next round?");
            Debug.Log("Reminder for next fast set for " + DateTime.UtcNow.AddHours(LocalUser.Instance.ReminderTime).ToLocalTime());
        }
    }

    IEnumerator HoldOfflineMessage()
    {
        // Waits until the end of the frame, then clears the flag before showing the message, so it
        // appears only once.
        yield return new WaitForEndOfFrame();
        SaveSystem.SetBool("FastingOffline", false);
        ShowMessage("Sorry, your internet connection isn't stable right now, so syncing between devices isn't possible.\n\n Please try again later.", "OK");
    }
}
