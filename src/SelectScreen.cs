/*
 * Screen where the user starts a fast, either directly by hour count or from up to nine favorite
 * past fasts shown as buttons. Awake loads every fast log, and Start counts the favorites, gathers
 * the slot buttons and fills them. Starting a fast may first ask for a starting weight, then
 * creates a FastLog, registers it online or offline, waits two frames and pushes the fast screen.
 * The SaveSystem keys "SavedCustomHours" and "LastCustomFast" are reset in Start, filled from the
 * logs, and overwritten when a favorite is chosen before the custom time screen is pushed.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class SelectScreen : UIState
{
    public RectTransform SavedFastButtons;
    /// <summary>
    /// Slot i of these three arrays belongs to the same button: its transform, the fast length it
    /// shows in hours, and the index of its log in AllFasts.
    /// </summary>
    private RectTransform[] AllSaveButtons = new RectTransform[10];
    private int[] SavedFastHours = new int[10];
    private int[] SavedFastListing = new int[10];
    public Text FavoritesTitle;
    public Color Favorite_Gold;

    private int FastTime;
    private int SelectedFave;
    private List<FastLog> AllFasts = new List<FastLog>();
    /// <summary>
    /// Stays at -1 unless the user enters a weight, and that value is passed to the new FastLog.
    /// </summary>
    private float StartingWeight = -1;

    private FastLog CreatedFast;

    protected override void Awake()
    {
        base.Awake();
        AllFasts = FastLogManager.Instance.GetAll();
    }

    void Start()
    {
        CheckForFavoriteForLocal();

        //Collect all SaveButton RectTransforms.
        for (int i = 1; i < SavedFastButtons.childCount; i++)
        {
            AllSaveButtons[i - 1] = SavedFastButtons.GetChild(i).GetComponent<RectTransform>();
        }

        // These keys are cleared to -1 before DisplaySavedFasts fills them again from the logs.
        SaveSystem.SetInt("SavedCustomHours", -1);
        SaveSystem.SetInt("LastCustomFast", -1);

        LocalUser.Instance.EndFastNotificationActive = false;
        DisplaySavedFasts();
    }

    protected override void OnSupression()
    {
        base.OnSupression();
    }

    protected override void OnUnsupressed()
    {
        base.OnUnsupressed();
    }

    /// <summary>
    /// Sets the initial time for the Fasting Timer selection.
    /// </summary>
    /// <param name="fastTime_">The desired amount of hours for the fast.</param>
    public void EnterFast(int fastTime_)
    {
        FastTime = fastTime_;
        // Only fasts of at least MinimumWeightTime hours offer to record weight; shorter fasts
        // start straight away.
        if (FastTime >= LocalUser.Instance.MinimumWeightTime)
        {
            (Manager as SplashManager).ShowYesNoDialog("Would you like to record your weight at the start and end of this fast?", WeightSelection, string.Empty);
        }
        else
        {
            ActivateFast();
        }
    }

    private void ActivateFast()
    {
        // All scheduled local notifications are cancelled before the new fast is created.
        BelmelorNative.Instance.LocalNotificationsCancelAll();

        //Create the fast and push it. 
        CreatedFast = new FastLog(DateTime.UtcNow, FastTime, StartingWeight);

        IsLoading = true;
        LoadingMessage = "Saving fast...";

        // When online, EndLoading decides what comes next. When offline, the log is registered
        // without a callback, and the screen continues after two frames as if registration had
        // worked.
        if (ConnectionMonitor.IsOnline)
        {
            CreatedFast.Register(EndLoading);
        }
        else
        {
            //Save Locally and Update Timer when successful.
            CreatedFast.Register();
            StartCoroutine(HoldForEndCreation());
        }
    }

    private void WeightSelection(int val)
    {
        // A response of 2 opens the weight entry. Any other response starts the fast without
        // recording a weight.
        if (val == 2)
        {
            NumericPopup numericPopup = (Manager as SplashManager).PushNumericPopup("Starting Weight", AddWeightAndActivate);

            // The stored weight is always in pounds, so it is converted to the user's units before
            // being shown as the starting value.
            if (LocalUser.Instance.StartWeightInLbs > 0)
            {
                //Displaying what the user last entered for their weight. Return to the UsesMetric setting.
                numericPopup.StartingValue = float.Parse(LocalUser.Instance.StartWeightInLbs.ToString());
                numericPopup.StartingValue = GoalWindow.LbsToLocal(numericPopup.StartingValue);
            }
            else
            {
                // With no earlier weight, the popup starts at 85 in metric units or 180 in pounds.
                if (LocalUser.Instance.UsesMetric)
                {
                    numericPopup.StartingValue = 85;
                }
                else
                {
                    numericPopup.StartingValue = 180;
                }
            }

            numericPopup.Max = 999f;
            numericPopup.Min = 1f;
        }
        else
        {
            ActivateFast();
        }
    }

    private void AddWeightAndActivate(int newAmount_)
    {
        // The entered value is in the user's units. For metric users it is converted so that both
        // StartingWeight and StartWeightInLbs hold pounds.
        if (LocalUser.Instance.UsesMetric)
        {
            StartingWeight = GoalWindow.KGToPounds(newAmount_);
        }
        else
        {
            StartingWeight = newAmount_;
        }

        LocalUser.Instance.StartWeightInLbs = StartingWeight;
        ActivateFast();
    }

    /// <summary>
    /// Reads through all the logs to find any saved favorites. Caps out at 9.
    /// </summary>
    public void DisplaySavedFasts()
    {
        // Walks from the last log back to the first. Each favorite fills the next slot until nine
        // are filled.
        int currentSaveButtonToAssign = 0;
        bool hasUniqueCustomSlot = false;
        for (int i = AllFasts.Count - 1; i >= 0; i--)
        {
            //Prepping local Values.
            TimeSpan ts = AllFasts[i].EndDate - AllFasts[i].StartDate;
            // Hours are rounded up, so a fast of 16.2 hours counts as 17.
            int timeActual = Mathf.CeilToInt((float)ts.TotalHours);

            //Determining the last used custom fast.
            if (!hasUniqueCustomSlot && timeActual != 16 && timeActual != 24)
            {
                hasUniqueCustomSlot = true;
                SaveSystem.SetInt("SavedCustomHours", timeActual);
                SaveSystem.SetInt("LastCustomFast", i);
            }

            if (AllFasts[i].FastFavorite)
            {
                // Each slot expects child 0 to carry the Image and Button, child 1 the subtitle
                // Text and child 2 the hour Text.
                Image saveImage = AllSaveButtons[currentSaveButtonToAssign].GetChild(0).GetComponent<Image>();
                Button button = AllSaveButtons[currentSaveButtonToAssign].GetChild(0).GetComponent<Button>();
                Text subText = AllSaveButtons[currentSaveButtonToAssign].GetChild(1).GetComponent<Text>();
                Text hourText = AllSaveButtons[currentSaveButtonToAssign].GetChild(2).GetComponent<Text>();

                saveImage.color = Favorite_Gold;
                button.enabled = true;
                SavedFastHours[currentSaveButtonToAssign] = timeActual;
                SavedFastListing[currentSaveButtonToAssign] = i;

                hourText.text = DisplayDateTime.Under10StringCheck(SavedFastHours[currentSaveButtonToAssign]) + SavedFastHours[currentSaveButtonToAssign];

                currentSaveButtonToAssign++;
                subText.text = "Last Attempted " + DisplayDateTime.DateToCalendarFormat(AllFasts[i].StartDate, false, false);
                // The break comes after the ninth favorite (counter 9), so at most slots 0 to 8
                // are filled.
                if (currentSaveButtonToAssign > 8)
                {
                    break;
                }
            }
        }

        //Dim all remaining buttons.
        if (currentSaveButtonToAssign < 9)
        {
            for (int j = currentSaveButtonToAssign; j < AllSaveButtons.Length; j++)
            {
                AllSaveButtons[j].GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.25f);
                SavedFastHours[j] = 0;
            }
        }

        // With no favorites, the title text changes and the header image is hidden.
        if (currentSaveButtonToAssign == 0)
        {
            FavoritesTitle.text = "No Favorite Fasts Saved";
            SavedFastButtons.GetChild(0).GetComponent<Image>().enabled = false; //Notifies here that there are no favorites.
        }
    }

    /// <summary>
    /// faveNumber_ is the slot index. RemovalResponse maps it back to a log by counting favorites
    /// in the same order that DisplaySavedFasts uses.
    /// </summary>
    public void RemoveFavorite(int faveNumber_)
    {
        SelectedFave = faveNumber_;
        SplashManager.Instance.ShowYesNoDialog("Do you want to remove this Fast from your Favorites?", RemovalResponse, "Remove this Favorite?");
    }

    private void RemovalResponse(int response_)
    {
        if (response_ == 2)
        {
            // favIndex starts at -1, so the first favorite found, walking from the end, becomes 0.
            // This matches the slot numbering in DisplaySavedFasts.
            int favIndex = -1;

            for (int i = AllFasts.Count - 1; i >= 0; i--)
            {

                if (AllFasts[i].FastFavorite)
                {
                    favIndex++;
                    if (favIndex == SelectedFave)
                    {
                        AllFasts[i].FastFavorite = false;
                        // The counter only goes down while it is above zero, so it never becomes
                        // negative.
                        if (LocalUser.Instance.TotalFavoriteFasts > 0)
                        {
                            LocalUser.Instance.TotalFavoriteFasts--;
                        }
                        StartCoroutine(SaveFastLog(i));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows the loading overlay, marks the changed log Dirty after half a second, waits another
    /// half second, and then pushes a new select screen so the favorites are rebuilt.
    /// </summary>
    private IEnumerator SaveFastLog(int fastNum_)
    {
        LoadingMessage = "Please wait...";
        IsLoading = true;

        yield return new WaitForSeconds(0.5f);

        AllFasts[fastNum_].Dirty = true;
        yield return new WaitForSeconds(0.5f);

        IsLoading = false;
        SplashManager.Instance.PushSelect();
    }

    /// <summary>
    /// Continues to the fast screen once the fast was registered, or reports the failure.
    /// </summary>
    private void EndLoading(SyncObject obj, bool failed)
    {
        // On failure, the loading overlay is cleared and CreatedFast is not added to the log
        // manager or set as the current fast.
        if (!failed)
        {
            StartCoroutine(HoldForEndCreation());
        }
        else
        {
            IsLoading = false;
            LoadingMessage = string.Empty;
            SplashManager.Instance.ShowMessage("Sorry, something seems to have gone wrong with your fast. Please try again.", "OK");
        }
    }

    //Wait a couple of frames before going to the fast screen.
    private IEnumerator HoldForEndCreation()
    {
        // Two frames pass before GoToFastScreen runs.
        yield return null;
        yield return null;
        GoToFastScreen();
    }

    private void GoToFastScreen()
    {
        IsLoading = false;
        LoadingMessage = string.Empty;
        // The new fast becomes the current fast, joins the log manager, and resets the daily salt
        // and water counters before the fast screen opens.
        LocalUser.Instance.CurrentFast = CreatedFast;
        FastLogManager.Instance.AddObject(CreatedFast);

        LocalUser.Instance.LastMidnightSalt = 0;
        LocalUser.Instance.LastMidnightWater = 0;

        // Adding 25 hours and dropping the time gives the midnight that starts the next calendar
        // day. For example, a 10:00 start plus 25 hours is 11:00 the next day, giving that day's
        // 00:00. A 23:30 start plus 25 hours is 00:30 two days later, giving the midnight two days
        // on.
        DateTime localMidnight = CreatedFast.StartDate.AddHours(25);
        localMidnight = new DateTime(localMidnight.Year, localMidnight.Month, localMidnight.Day, 0, 0, 0);
        LocalUser.Instance.NextMidnight = localMidnight;

        SplashManager.Instance.PushFast();
    }

    /// <summary>
    /// Activate either the custom screen or the desired FastScreen from the favorites.
    /// </summary>
    /// <param name="buttonNumber_">Indicated which saved fast slot triggered it.</param>
    public void ActivateSaved(int buttonNumber_)
    {
        // Favorites work only for Pro users. Others get an upgrade message.
        if (LocalUser.Instance.HasFastingPro)
        {
            // A slot with 0 hours is empty or dimmed, so the tap does nothing. Otherwise the
            // slot's hours and log index go into the custom-fast keys before the custom time
            // screen is pushed.
            if (SavedFastHours[buttonNumber_] != 0)
            {
                SaveSystem.SetInt("SavedCustomHours", SavedFastHours[buttonNumber_]);
                SaveSystem.SetInt("LastCustomFast", SavedFastListing[buttonNumber_]);
                SplashManager.Instance.PushCustomTime();
            }
        }
        else
        {
            SplashManager.Instance.ShowMessage("Sorry, Favorite Fasts are only available to Pro users. Go to Upgrade to access this and many other features!", "OK");
        }
    }

    public void ActivateCustom()
    {
        SplashManager.Instance.PushCustomTime();
    }

    public void ActivateLogsWindow()
    {
        SplashManager.Instance.PushLogs();
    }

    /// <summary>
    /// Count the amount of favorite fasts to make sure the notification system does not schedule beyond what is needed.
    /// </summary>
    private void CheckForFavoriteForLocal()
    {
        LocalUser.Instance.TotalFavoriteFasts = 0;    //Reset the amount.
        // Counts favorites from the first log onward and stops once the count passes 9, so the
        // stored total is at most 10.
        for (int i = 0; i < AllFasts.Count; i++)
        {
            if (AllFasts[i].FastFavorite)
            {
                LocalUser.Instance.TotalFavoriteFasts++;
                if (LocalUser.Instance.TotalFavoriteFasts > 9)
                {
                    break;
                }
            }
        }
    }

}
