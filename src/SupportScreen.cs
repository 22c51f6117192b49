/*
 * Support screen with a toggle for the diet description panel, a help website link and a support
 * email. Back closes the panel if it is open, otherwise it returns to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class SupportScreen : UIState
{
    public RectTransform dietDescription;

    private SplashManager m_SplashManager;

    private void Start()
    {
        m_SplashManager = Manager as SplashManager;
    }

    public void TappedLearnDiet()
    {
        dietDescription.gameObject.SetActive(true);
    }

    public void TappedVisitWebsite()
    {
        string webAddress = string.Empty;

        // The website comes from the remote config key "WorkoutHelpSite". A built-in address is
        // used when the key is missing.
        if (!Parse.ParseConfig.CurrentConfig.TryGetValue("WorkoutHelpSite", out webAddress))
        {
            webAddress = "https://help.example";
        }
        Application.OpenURL(webAddress);
    }

    public void TappedEmailCustomerSupport()
    {
        // The email is sent only when online. Its body lists the app ID, version, server ID,
        // device model and OS, separated by HTML line breaks.
        if (ConnectionMonitor.IsOnline)
        {
            string userData = UIManager.AppID + " " + UIManager.Version + "    Support ID: " + FitnessUser.Instance.ServerID + "    Device: " + SystemInfo.deviceModel + "   " + SystemInfo.operatingSystem + "<br><br>";

            // Debug users also get their debug log added below a marker line.
            if (FitnessUser.Instance.Get("DebugUser", false))
            {
                userData += "------------------ PLEASE SEND THE MESSGAE BELOW ----------<br><br>";
                userData += FitnessUser.Instance.DebugLog;
            }

            string subject = UIManager.AppID + " Support Request";

            if (LocalUser.Instance.HasVIP)
            {
                subject = "[VIP] " + subject;
            }

            BelmelorNative.Instance.MailSend("support@company.example", subject, userData, true);
        }
    }

    public void TappedBack()
    {
        // When the panel is closed, only its first child is left active, so it reopens on its
        // first page.
        if (dietDescription.gameObject.activeInHierarchy)
        {
            dietDescription.gameObject.SetActive(false);

            //Recalculate elements to be visible by default again.
            for (int i = 0; i < dietDescription.childCount; i++)
            {
                GameObject goToChange = dietDescription.GetChild(i).gameObject;
                if (i == 0)
                {
                    goToChange.SetActive(true);
                }
                else
                {
                    goToChange.SetActive(false);
                }
            }
        }
        else
        {
            m_SplashManager.PushMainMenu();
        }
    }
}
