/*
 * Drives app startup and resume. It checks the connection, then either verifies the account and
 * loads local and server data, or loads only from disk, before choosing the first scene.
 * StartupSequence branches to StartOnline or StartOffline, and both paths end by setting
 * m_started, scheduling reminders and running LoadWhenTutorialComplete. Once m_started is set,
 * resuming more than two seconds after a pause runs Refresh, which re-syncs the account and, on
 * success, continues in RefreshWhenReady. Login failures go through NeedToLogin, and all status
 * text is written through MessageText.
 */
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Profiler = UnityEngine.Profiling.Profiler;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.Analytics;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class StartupDirector : MonoBehaviour
{
    /// <summary>
    /// Status label, written only through MessageText.
    /// </summary>
    public Text Message;
    public Text AppName;
    /// <summary>
    /// Prefab pushed by PushPasswordPopup when a stored account needs its password.
    /// </summary>
    public StringPopup StringPopupPrefab;
    /// <summary>
    /// Pushed only on a first run; LoadWhenTutorialComplete waits while it is the current UI state.
    /// </summary>
    public IntroTutorial TutorialPrefab;

    /// <summary>
    /// Set when startup finishes on either path. Until then OnApplicationPause and Refresh do
    /// nothing, and a forced refresh clears it again before rebooting.
    /// </summary>
    bool m_started = false;
    /// <summary>
    /// Taken with GetComponent, so a ConnectionMonitor must sit on the same GameObject as this
    /// component.
    /// </summary>
    ConnectionMonitor m_monitor;
    int m_savedDay = 0;
    /// <summary>
    /// Counts online refresh failures other than an invalid session. After two retries, the third
    /// failure resets it and falls back to offline.
    /// </summary>
    int m_errorCount = 0;
    /// <summary>
    /// Counts failed password attempts from the popup. It is never reset, so it counts across
    /// reopened popups for the life of this component.
    /// </summary>
    int loginErrorCount = 0;

    /// <summary>
    /// Time of the last pause. For example, pausing at 10:00:00 and resuming at 10:00:03 gives 3 s,
    /// which is over the 2 s limit, so Refresh runs.
    /// </summary>
    DateTime m_lostFocus = DateTime.MinValue;
    /// <summary>
    /// Stays at MaxValue until StartupSequence sets it after its first frame. The total startup
    /// time reported at the end of online startup is measured from it.
    /// </summary>
    DateTime m_startupTime = DateTime.MaxValue;

    private void Start()
    {
        // Records the launch time in saved preferences before anything else runs.
        SaveSystem.SetDate("StartTime_d", DateTime.Now);
        // Devices whose lower-cased name contains the checked substring are switched out of full
        // screen.
        if (SystemInfo.deviceName.ToLower().Contains("amazon"))
        {
            Screen.fullScreen = false;
        }
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // With automatic simulation off, neither 3D nor 2D physics steps on its own, so anything
        // that needs physics must step it explicitly.
        Physics.autoSimulation = false;
        Physics2D.autoSimulation = false;

        AppName.text = Application.productName;
        // The rest of startup runs as a coroutine so that each load step can be spread over
        // frames.
        StartCoroutine(StartupSequence());
    }

    void OnApplicationPause(bool paused)
    {
        // Pauses are ignored until startup is complete, so Refresh does not run alongside the
        // startup loads.
        if (!m_started)
        {
            return;
        }
        if (!paused)
        {
            if (DateTime.Now.Subtract(m_lostFocus).TotalSeconds > 2f)
            {
                StartCoroutine(Refresh());
            }
        }
        else
        {
            Debug.LogError("refreshing");
            // The pause time is stored so that the resume branch can measure how long the app was
            // away.
            m_lostFocus = DateTime.Now;
        }
    }

    IEnumerator Refresh()
    {
        if (!m_started) { yield break; }

        if (UIManager.ManagerInstance != null)
        {
            // Skips the refresh while any of the listed window types is the current UI state, so
            // that screen is neither put into a loading state nor rebooted.
            if (UIManager.ManagerInstance.CurrentState is IAPWindow || UIManager.ManagerInstance.CurrentState is SelfieWindow || UIManager.ManagerInstance.CurrentState is IconPickerWindow || UIManager.ManagerInstance.CurrentState is UpgradeScreen || UIManager.ManagerInstance.CurrentState is ComparisonScreen || UIManager.ManagerInstance.CurrentState is Popup)
            {
                yield break;
            }
        }

        // The config fetch is started without waiting for its result.
        Parse.ParseConfig.GetAsync();

        if (m_monitor == null)
        {
            m_monitor = GetComponent<ConnectionMonitor>();
        }

        if (UIManager.ManagerInstance != null)
        {
            UIManager.ManagerInstance.CurrentState.LoadingMessage = "Refreshing Your Data";
            UIManager.ManagerInstance.IsLoading = true;
        }

        // Waits frame by frame until the connection check ends, then reads IsOnline.
        m_monitor.CheckStatus();
        while (m_monitor.CheckingStatus)
        {
            yield return null;
        }


        // When offline, loading is cleared, the user is marked offline and nothing is re-synced.
        if (!ConnectionMonitor.IsOnline)
        {
            if (UIManager.ManagerInstance != null)
            {
                UIManager.ManagerInstance.IsLoading = false;
            }
            Debug.LogError("REFRESH: NOT ONLINE");
            if (UIManager.ManagerInstance != null)
            {
                UIManager.ManagerInstance.IsLoading = false;
            }
            FitnessUser.Instance.IsOnline = false;
            yield break;
        }
        // Without an account, the loading state is cleared here, before the account refresh is
        // issued.
        if (!FitnessUser.Instance.HasAccount)
        {
            if (UIManager.ManagerInstance != null)
            {
                UIManager.ManagerInstance.IsLoading = false;
            }
        }

        FitnessUser.Instance.Refresh(
        delegate (bool failed, string error)
        {
            if (failed)
            {
                Debug.LogError("Refresh failed");
                // A failed account refresh reboots the UI instead of retrying.
                UIManager.Reboot();
                if (UIManager.ManagerInstance != null)
                {
                    UIManager.ManagerInstance.IsLoading = false;
                }
            }
            else
            {
                Debug.LogError("REFRESH SUCCESS");
                // The force-refresh flag takes priority over the normal re-sync.
                if (LocalUser.Instance.ForceDataRefresh)
                {
                    if (UIManager.ManagerInstance != null)
                    {
                        UIManager.ManagerInstance.IsLoading = false;
                    }
                    Debug.LogError("FORCE REFRESH");
                    // Clearing m_started turns pauses and refreshes into no-ops until startup sets
                    // it again. LastTouchedBy is cleared here, as ContinueOnlineStartup also does
                    // under ForceDataRefresh.
                    m_started = false;
                    LocalUser.Instance.LastTouchedBy = string.Empty;
                    UIManager.Reboot();
                }
                else
                {
                    if (FitnessUser.Instance.HasAccount)
                    {
                        // With an account the data is fully re-synced. Without one, only reminders
                        // are rescheduled, and not for the two product names checked below.
                        StartCoroutine(RefreshWhenReady());
                    }
                    else
                    {
                        if (Application.productName != "Fasting" && Application.productName != "Workout")
                        {
                            if (UIManager.ManagerInstance != null)
                            {
                                UIManager.ManagerInstance.IsLoading = false;
                            }
                            ManageReminders();
                        }
                    }
                }
            }
        }
        , 10f);
    }

    /// <summary>
    /// Reloads user data from the server after a successful account refresh, spreading the requests
    /// over frames. It then waits until the current food log and the current fast have finished
    /// syncing. Only after that wait are the loading state cleared, reminders rescheduled,
    /// LastTouchedBy stamped and the calculator values refreshed.
    /// </summary>
    IEnumerator RefreshWhenReady()
    {
        if (FoodDatabase.Instance != null)
        {
            FoodDatabase.Instance.LoadOwnedFoodsFromServer();
        }
        
        if (FoodLogManager.Instance != null)
        {
            FoodLogManager.Instance.Refresh();
        }

        if (FastLogManager.Instance != null)
        {
            FastLogManager.Instance.LoadAllFromServer();
        }
        
        yield return null;

        if (LocalUser.Instance.CurrentFast != null)
        {
            LocalUser.Instance.CurrentFast.RefreshDataFromServer(null);
        }

        yield return null;

        if (FoodLogManager.Instance != null)
        {
            FoodLogManager.Instance.Refresh();
        }
        
        yield return null;

        if (ExerciseLogManager.Instance != null)
        {
            ExerciseLogManager.Instance.RefreshFromServer();
        }

        // Neither wait has a time limit; a null log or fast skips its wait.
        while (LocalUser.Instance.CurrentLog != null && LocalUser.Instance.CurrentLog.Syncing)
        {
            yield return null;
        }
        
        while (LocalUser.Instance.CurrentFast != null && LocalUser.Instance.CurrentFast.Syncing)
        {
            yield return null;
        }

        Debug.LogError("REFRESH: Log is ready, continuing refresh");
        Debug.LogError("Local data accurate = " + LocalUser.Instance.IsLocalDataAccurate);
        
        UIManager.ManagerInstance.IsLoading = false;

        if (Application.productName != "Fasting" && Application.productName != "Workout")
        {
            ManageReminders();
        }

        // Marks this device as the last one to touch the user's data once the re-sync has settled.
        LocalUser.Instance.LastTouchedBy = FitnessUser.DeviceID;
        yield return null;

        if (CalculatorWindow.Instance != null)
        {
            CalculatorWindow.Instance.RefreshValues(false);
        }
    }

    /// <summary>
    /// Waits one frame, starts the startup clock, may push the tutorial, then waits for the
    /// connection check to choose between the online and offline paths.
    /// </summary>
    IEnumerator StartupSequence()
    {
        // After this one-frame delay, the objects in the scene have run their Start methods before
        // their instances are used.
        yield return null;
        
        m_startupTime = System.DateTime.Now;

        // The tutorial is shown only on a first run, and only if a prefab is assigned. It is
        // pushed before the connection check begins.
        if (LocalUser.Instance.Virgin && TutorialPrefab != null)
        {
            Debug.LogError("PUSH TUTORIAL");
            UIManager.ManagerInstance.Push(TutorialPrefab);
        }

        m_monitor = GetComponent<ConnectionMonitor>();
        m_monitor.CheckStatus();
        while (m_monitor.CheckingStatus)
        {
            yield return null;
        }

        m_savedDay = SaveSystem.GetInt("DayCount", LocalUser.DayCount);

        if (ConnectionMonitor.IsOnline)
        {
            MessageText = "Server Found. Connecting.";
            StartOnline();
        }
        else
        {
            MessageText = "Unable to reach server. Working offline.";
            StartCoroutine(StartOffline());
        }
    }

    /// <summary>
    /// Loads the food database, food logs and fast logs from disk, one per frame, skipping any
    /// missing manager. It then completes startup the same way as the online path.
    /// </summary>
    IEnumerator StartOffline()
    {
        Debug.LogError("Starting offline");
        if (FoodDatabase.Instance != null)
        {
            FoodDatabase.Instance.LoadAllFromDisk();
        }
        yield return null;

        if (FoodLogManager.Instance != null)
        {
            FoodLogManager.Instance.LoadAllFromDisk();
        }
        yield return null;

        if (FastLogManager.Instance != null)
        {
            FastLogManager.Instance.LoadAllFromDisk();
        }
        yield return null;

        MessageText = "Done Loading Version " + Application.version;
        Debug.LogError("DIRECTOR: Startup Complete");
        // Startup counts as complete even when offline, so Refresh can run on later resumes.
        m_started = true;
        if (Application.productName != "Fasting" && Application.productName != "Workout")
        {
            ManageReminders();
        }

        StartCoroutine(LoadWhenTutorialComplete());
    }

    /// <summary>
    /// An existing Parse user is refreshed; a stored username logs in; otherwise an anonymous
    /// account is created, unless an account already exists, in which case a password is needed.
    /// The last two branches go straight on to ContinueOnlineStartup, which waits for verification.
    /// </summary>
    void StartOnline()
    {
        if (FitnessUser.Instance.HasParseUser)
        {
            MessageText = "Refreshing Account";
            FitnessUser.Instance.Refresh(
            delegate (bool failed, string error)
            {
                if (failed)
                {
                    // An invalid session is detected by exact message text, so this branch depends
                    // on the wording of the returned error.
                    if (error == "Invalid Session")
                    {
                        NeedToLogin();
                    }
                    else
                    {
                        MessageText = error;
                        // Trace: failures with the count at 0 and 1 retry and raise it to 1 and 2.
                        // The next failure finds 2, resets it to 0 and goes offline, so three
                        // attempts are made in all.
                        if (m_errorCount < 2)
                        {
                            m_errorCount ++;
                            MessageText += ".. Trying again";
                            StartOnline();
                        }
                        else
                        {
                            m_errorCount = 0;
                            StartCoroutine(StartOffline());
                        }
                    }
                }
                else
                {
                    StartCoroutine(ContinueOnlineStartup());
                }
            }
            ,10f);
        }
        else
        {
            if (FitnessUser.Instance.UsernameSet)
            {
                MessageText = "Logging into account";
                FitnessUser.Instance.Login();
            }
            else
            {
                if (FitnessUser.Instance.HasAccount)
                {
                    NeedToLogin();
                    return;
                }
                MessageText = "Creating Anonymous Account";
                FitnessUser.Instance.CreateAnonUser(
                delegate (bool failed, string error)
                {
                    if (failed)
                    {
                        MessageText = error;
                        StartCoroutine(StartOffline());
                    }
                });
            }

            // Runs without waiting for Login or CreateAnonUser to finish; ContinueOnlineStartup
            // polls Verified instead.
            StartCoroutine(ContinueOnlineStartup());
        }
    }

    /// <summary>
    /// Polls Verified each frame, loads each store from disk before its server load, waits for a
    /// current food log, and then finishes startup. If ConnectTime were 0.5, verification would
    /// give up after 0.5 × 7 = 3.5 s and startup would switch to offline.
    /// </summary>
    IEnumerator ContinueOnlineStartup()
    {
        yield return null;
        DateTime timestamp = DateTime.Now;
        float time = 0f;
        while (!FitnessUser.Instance.Verified)
        {
            time += Time.deltaTime;
            // After 3 s this message is rewritten on every frame. If the offline limit is under 3
            // s, the message never appears.
            if (time > 3f)
            {
                Debug.LogError("DIRECTOR: Verification Timeout!");
                MessageText = "Taking longer than usual. Please wait..";
            }

            if (time > (m_monitor.ConnectTime * 7f))
            {
                StartCoroutine(StartOffline());
                yield break;
            }
            yield return null;
        }

        if (LocalUser.Instance.HasPro)
        {
            BelmelorNative.Instance.AdsDestroyBanner();
        }

        if (LocalUser.Instance.ForceDataRefresh)
        {
            LocalUser.Instance.LastTouchedBy = string.Empty;
        }

        double secondsToConnect = DateTime.Now.Subtract(timestamp).TotalSeconds;
        Debug.LogError("DIRECTOR: Verification took " + secondsToConnect + " seconds.");

        timestamp = System.DateTime.Now;

        // Every manager's local data is cleared before the disk loads below, so those loads start
        // empty and are refilled from the server.
        if (LocalUser.Instance.ForceDataRefresh)
        {
            Debug.LogError("FORCE REFRESH");
            MessageText = "Clearing local data. Loading from server";
            SaveableManager.ClearLocalDataForAllManagers();
        }

        MessageText = "Loading local database";
        if (FoodDatabase.Instance != null)
        {
            FoodDatabase.Instance.LoadAllFromDisk();
        }
        yield return null;

        ExerciseDatabase.Instance.LoadAllFromDisk();
        
        yield return null;

        timestamp = System.DateTime.Now;
        if (FoodLogManager.Instance != null)
        {
            FoodLogManager.Instance.LoadAllFromDisk();
            yield return null;
            // Fewer than three local logs while DayCount is above 30 shows a wait message before
            // the server load.
            if (FoodLogManager.Instance.GetLogCount() < 3 && LocalUser.DayCount > 30)
            {
                MessageText = "Please wait while we retrieve your information from the cloud.";
            }
            yield return null;
            FoodLogManager.Instance.LoadFromServer();
            yield return null;
        }

        if (ExerciseLogManager.Instance != null)
        {
            ExerciseLogManager.Instance.LoadAllFromDisk();
            yield return null;
            ExerciseLogManager.Instance.LoadAllFromServer();
            yield return null;
        }

        if (FastLogManager.Instance != null)
        {
            FastLogManager.Instance.LoadAllFromDisk();
        }        
        yield return null;

        if (FastLogManager.Instance != null)
        {
            FastLogManager.Instance.LoadAllFromServer();
        }

        // Waits with no time limit for a current log to be set, and is skipped when there is no
        // food log manager.
        while (FoodLogManager.Instance != null && LocalUser.Instance.CurrentLog == null)
        {
            yield return null;
        }

        Debug.LogError("DIRECTOR: Manager Init took " + System.DateTime.Now.Subtract(timestamp).TotalSeconds + " seconds.");

        timestamp = System.DateTime.Now;
        if (FoodDatabase.Instance != null)
        {
            FoodDatabase.Instance.LoadAllFromServer();
        }
        
        yield return null;

        if (ExerciseDatabase.Instance != null)
        {
            ExerciseDatabase.Instance.LoadAllFromServer();
        }
        yield return null;


        LocalUser.Instance.LastUsedVersion = Application.version;
        LocalUser.Instance.LastTouchedBy = FitnessUser.DeviceID;
        MessageText = "Done Loading Version " + Application.version;

        // If verification times out, startup switches to offline before reaching this line, so the
        // flag stays set for the next start.
        LocalUser.Instance.ForceDataRefresh = false;

        m_started = true;
        if (Application.productName != "Fasting" && Application.productName != "Workout")
        {
            ManageReminders();
        }

        // Measured from m_startupTime. It is sent to analytics together with the connect seconds,
        // as the x and y of a Vector3, under an event name prefixed with the platform.
        float startupTime = (float)System.DateTime.Now.Subtract(m_startupTime).TotalSeconds;
        Debug.LogError("Total startup time: " + startupTime);
        UnityEngine.Analytics.Analytics.CustomEvent(Application.platform.ToString() + "_StartupTime", new Vector3((float)secondsToConnect, startupTime, 0));
        yield return StartCoroutine(LoadWhenTutorialComplete());
    }

    /// <summary>
    /// Without an account, a plain login is tried and StartOnline is retried 2 s later; otherwise
    /// the password popup is pushed. Invoke looks methods up by name, so renaming NeedToLogin or
    /// StartOnline silently breaks these retries.
    /// </summary>
    void NeedToLogin()
    {
        if (!FitnessUser.Instance.HasAccount)
        {
            FitnessUser.Instance.Login();
            Invoke("StartOnline", 2f);
            return;
        }
        var popup = PushPasswordPopup();
        popup.OnClosedCallback += 
            delegate (string value)
            {
                // The entered text is used as the password for the stored username.
                FitnessUser.Instance.Login(FitnessUser.Instance.Username, value, 
                delegate (bool failed, string error) 
                {
                    if (failed)
                    {
                        MessageText = error;
                        // Counts 0 to 2 reopen the popup. Count 3 sends a reset email and reopens
                        // after 5 s. Counts above 3 do neither, so the prompt stops.
                        if (loginErrorCount < 3)
                        {
                            Invoke("NeedToLogin", 1f);
                        }
                        else if (loginErrorCount == 3)
                        {
                            FitnessUser.Instance.PasswordReset(FitnessUser.Instance.Username, null);
                            MessageText = "Password Reset Email Sent";
                            Invoke("NeedToLogin", 5f);
                        }
                        loginErrorCount++;
                    }
                    else
                    {
                        // A successful login restarts the online path.
                        StartOnline();
                    }
                });
            };

        popup.OnCancelledCallback +=
            delegate ()
            {
                // Cancelling deletes all saved preferences, logs out, destroys this director and
                // reloads scene 0, so startup begins again.
                PlayerPrefs.DeleteAll();
                FitnessUser.Instance.SimpleLogout();
                Destroy(gameObject);
                SceneManager.LoadScene(0);
            };
    }

    /// <summary>
    /// Reads as empty and ignores writes when no label is assigned, and never writes null into the
    /// label.
    /// </summary>
    public string MessageText
    {
        get
        {
            if (Message == null)
            {
                return string.Empty;
            }
            return Message.text;
        }
        set
        {
            if (Message != null && value != null)
            {
                Message.text = value;
            }
        }
    }

    /// <summary>
    /// Waits while the tutorial is the current UI state, then loads the first scene and updates the
    /// device and hidden-food data. Virgin is cleared last, so CheckForHiddenFoods runs only on the
    /// first completed startup.
    /// </summary>
    IEnumerator LoadWhenTutorialComplete()
    {
        while (UIManager.ManagerInstance.CurrentState is IntroTutorial)
        {
            yield return null;
        }

        // For the checked product name, scene 1 is loaded directly; any other name goes through
        // CheckFastInProgress.
        if (Application.productName != "Fasting")
        {
            CheckFastInProgress();
        }
        else
        {
            SceneManager.LoadSceneAsync(1);
        }

        CheckForNewDevice();
        if (LocalUser.Instance.Virgin)
        {
            CheckForHiddenFoods();
        }
        LocalUser.Instance.Virgin = false;
    }

    /// <summary>
    /// When no entry in the library's list contains both this device's id and model, appends an
    /// "id, model" entry and reassigns the whole array. Matching is by substring, so any entry that
    /// contains both strings counts as found.
    /// </summary>
    void CheckForNewDevice()
    {
        if (FitnessLibrary.Instance == null)
        {
            return;
        }

        List<string> iDAndModels = new List<string>();
        bool found = false;
        string deviceID = UnityEngine.SystemInfo.deviceUniqueIdentifier;
        string deviceModel = UnityEngine.SystemInfo.deviceModel;

        foreach (var devicemodel in FitnessLibrary.Instance.AllDeviceIDsAndModels)
        {
            if (devicemodel.Contains(deviceID) && devicemodel.Contains(deviceModel))
            {
                found = true;
            }
            iDAndModels.Add(devicemodel);
        }

        if (!found)
        {
            iDAndModels.Add(deviceID + ", " + deviceModel);
            FitnessLibrary.Instance.AllDeviceIDsAndModels = iDAndModels.ToArray();
            Debug.LogError("Adding new ID " + deviceID + ", " + deviceModel + " as element #" + FitnessLibrary.Instance.AllDeviceIDsAndModels.Length);
        }
    }

    /// <summary>
    /// Runs only for the two checked product names. It replaces HiddenFoods with the unique IDs of
    /// every food not flagged for that product, so the list is rebuilt, not merged.
    /// </summary>
    void CheckForHiddenFoods()
    {
        if (Application.productName != "Keto" && Application.productName != "Paleo")
        {
            return;
        }

        List<string> hiddenFoods = new List<string>();
        var foodList = FoodDatabase.Instance.GetAll();
        foreach (var f in foodList)
        {
            if ((Application.productName == "Keto" && !f.Keto) || (Application.productName == "Paleo" && !f.Paleo))
            {
                hiddenFoods.Add(f.UniqueID);
            }
        }

        LocalUser.Instance.HiddenFoods = hiddenFoods;
    }

    /// <summary>
    /// Loads scene 2 only when the user has fasting pro, last loaded scene 1 and has an active
    /// fast. Otherwise it loads scene 1, including when there is no fast log manager.
    /// </summary>
    void CheckFastInProgress()
    {
        if (FastLogManager.Instance == null)
        {
            SceneManager.LoadSceneAsync(1);
            return;
        }
        if (FastLogManager.Instance.LatestLog != null && FastLogManager.Instance.LatestLog.FastActive)
        {
            // An active latest log becomes the current fast before the scene choice below reads
            // it.
            LocalUser.Instance.CurrentFast = FastLogManager.Instance.LatestLog;
        }

        if (LocalUser.Instance.HasFastingPro && LocalUser.Instance.LastSceneLoaded == 1)
        {
            if (LocalUser.Instance.CurrentFast != null && LocalUser.Instance.CurrentFast.FastActive)
            {
                SceneManager.LoadSceneAsync(2);
            }
            else
            {
                SceneManager.LoadSceneAsync(1);
            }
        }
        else
        {
            SceneManager.LoadSceneAsync(1);
        }
    }

    /// <summary>
    /// Pushes the string popup with a masked input field; the caller attaches the close and cancel
    /// handlers.
    /// </summary>
    StringPopup PushPasswordPopup()
    {
        var popup = UIManager.ManagerInstance.Push(StringPopupPrefab) as StringPopup;
        popup.Message = "Please enter your password for " + FitnessUser.Instance.Username;
        popup.TextField.contentType = InputField.ContentType.Password;

        return popup;
    }

    /// <summary>
    /// Turns an absolute time into a delay from now for the local notification, and sends nothing
    /// for the checked product name. A time already past gives a negative delay.
    /// </summary>
    void ScheduleReminder(DateTime time, string message)
    {
        if (Application.productName != "Fasting")
        {
            BelmelorNative.Instance.LocalNotificationSend(time.Subtract(DateTime.Now), "Reminder", message);
        }
    }

    /// <summary>
    /// Rebuilds the local reminders from the user's settings. It returns early on a first run, or
    /// when the user has fasting pro and the current UTC time is past LastHungryTapTime.
    /// </summary>
    void ManageReminders()
    {
        //Push notifications
        if (LocalUser.Instance.Virgin || (LocalUser.Instance.HasFastingPro && DateTime.UtcNow > LocalUser.Instance.LastHungryTapTime))
        {
            return;
        }
        // All pending notifications are cancelled first, so repeated calls do not stack
        // duplicates.
        BelmelorNative.Instance.LocalNotificationsCancelAll();

        int currentTime = DateTime.Now.Hour;
        //dinner time
        if (LocalUser.Instance.RemindDinner)
        {
            System.DateTime time = System.DateTime.Today;
            // Dinner is at 21:00, but the cut-off is hour 19. At 19:30 the reminder goes to
            // tomorrow at 21:00; at 18:59 it stays today.
            if (currentTime >= 19)
            {
                time = time.AddDays(1);
            }
            time = time.AddHours(21);

            // Days is a whole-day count, so the shorter message is used when the last use was
            // under 24 hours ago.
            if (LocalUser.Instance.TimeSinceLastUse.Days < 1.0)
            {
                ScheduleReminder(time, "Did you enter all of your food today?");
            }
            else
            {
                ScheduleReminder(time, "Friendly reminder to track your dinner calories today.");
            }
        }
        //Lunch time
        if (LocalUser.Instance.RemindLunch)
        {
            System.DateTime time = System.DateTime.Today;
            // Lunch is at 14:00 with a cut-off at hour 11, so at 12:00 it is scheduled for
            // tomorrow.
            if (currentTime >= 11)
            {
                time = time.AddDays(1);
            }
            time = time.AddHours(14);
            ScheduleReminder(time, "Here's lunchtime reminder to keep track of your food.");
        }

        //Breakfast time
        if (LocalUser.Instance.RemindBreakfast)
        {
            System.DateTime time = System.DateTime.Today;
            // Breakfast is always tomorrow at 10:00, even when this runs before 10:00.
            time = time.AddDays(1);
            time = time.AddHours(10);

            ScheduleReminder(time, "Start your day right and remember to track what you eat!");
        }

        //Snack Time
        if (LocalUser.Instance.RemindSnack)
        {
            System.DateTime time = System.DateTime.Today;
            // Any time from 16:00 moves the 16:00 snack reminder to tomorrow.
            if (currentTime >= 16)
            {
                time = time.AddDays(1);
            }
            time = time.AddHours(16);

            ScheduleReminder(time, "Did you have any snacks today?");
        }

        // Bring them back into the fold.... after a few days
        System.DateTime fewDaysTime = System.DateTime.Today.AddDays(3).AddHours(18);
        // Every run cancels and reschedules, so these 3-day and 7-day reminders keep moving
        // forward while the app is in use.
        ScheduleReminder(fewDaysTime, "We miss you! Build good habits, achieve your goals!");

        // Bring them back into the fold... after a week.
        System.DateTime weekTime = System.DateTime.Today.AddDays(7).AddHours(18);
        ScheduleReminder(weekTime, "Haven't seen you in a week! Miss you. :(");
        LocalUser.Instance.LastSeen = DateTime.Now;
    }
}
