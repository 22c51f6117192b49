/*
 * Lets the user set a custom fast length in days, hours and minutes, then creates and registers a
 * FastLog for it and moves on to the fast screen. Start restores the last saved custom length from
 * SaveSystem. The Set* methods step each field by a delta, keep it in range, and refresh its label
 * and the favorite star. EnterFastTime may first ask for a starting weight through a yes/no dialog
 * and a numeric popup before ActivateFast builds the log. Registration finishes either through the
 * online callback or straight away offline, and both paths wait two frames in HoldForEndCreation
 * before GoToFastScreen hands the log to LocalUser and FastLogManager. The star also toggles the
 * favorite flag on the fast at index SavedFast in AllFasts, which Awake loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Parse;

public class CustomTimeScreen : UIState
{
    public Text DayText;
    public Text HourText;
    public Image FaveStar;
    public Color FavoriteGold;
    public Color FavoriteGray;

    /// <summary>
    /// Kept in pounds; stays -1 unless AddWeightAndActivate sets it, and is passed as it stands to
    /// the new FastLog.
    /// </summary>
    float StartingWeight = -1;

    /// <summary>
    /// These start at 0 and change only through the Set* methods, which add a delta rather than
    /// assign, so SetUpWithCustom relies on them still being 0 when it seeds them.
    /// </summary>
    private int FastDays;
    private int FastHours;
    private int FastMinutes;

    /// <summary>
    /// Both are read from SaveSystem in SetUpWithCustom, where -1 means nothing saved; SavedCustom
    /// is a length in whole hours and SavedFast is used as an index into AllFasts.
    /// </summary>
    private int SavedFast;
    private int SavedCustom;
    private List<FastLog> AllFasts;
    private FastLog CreatedFast;

    override protected void Awake()
    {
        base.Awake();

        // Loaded here so that SetUpWithCustom, called from Start, can index it; Unity runs Awake
        // before Start.
        AllFasts = FastLogManager.Instance.GetAll();
    }

    void Start()
    {
        SetUpWithCustom();    
    }

    /// <summary>
    /// Shows the star only while the dialed days and hours equal the saved custom length and a
    /// saved fast index exists; minutes are not compared and the color is left alone. For example,
    /// SavedCustom 50 becomes 2 days 2 hours, so the star appears at 02 days 02 hours.
    /// </summary>
    public void CheckLastSavedFastTime()
    {
        if (SavedCustom != -1)
        {
            TimeSpan GetTime = TimeSpan.FromHours(SavedCustom);
            if (GetTime.Days == FastDays && GetTime.Hours == FastHours && SavedFast > -1)
            {
                FaveStar.gameObject.SetActive(true);
            }
            else
            {
                FaveStar.gameObject.SetActive(false);
            }
        }
        else
        {
            FaveStar.gameObject.SetActive(false);
        }
    }
    
    public void SetDays(int addDays_)
    {
        FastDays += addDays_;
        // Days have only a lower bound: anything below 0 snaps back to 0, and there is no upper
        // limit.
        FastDays = UnderOverReferenceCheck(0, FastDays, true);

        // Under10StringCheck supplies only the leading zero, so 5 shows as 05.
        DayText.text = DisplayDateTime.Under10StringCheck(FastDays) + FastDays;

        //Check to light up star
        CheckLastSavedFastTime();
    }

    public void SetHours(int addHours_)
    {
        FastHours += addHours_;
        // Out-of-range values reset to 0 rather than wrapping: 0 stepped by -1 gives -1 and then
        // 0, and 23 stepped by +1 gives 24 and then 0.
        FastHours = UnderOverReferenceCheck(0, FastHours, true);
        FastHours = UnderOverReferenceCheck(23, FastHours, false);

        HourText.text = DisplayDateTime.Under10StringCheck(FastHours) + FastHours;

        //Check to light up star
        CheckLastSavedFastTime();
        
    }

    /// <summary>
    /// Minutes have no label and do not recheck the star; they only feed the TimeSpan in
    /// ActivateFast and EnterFastTime.
    /// </summary>
    public void SetMinutes(int addMinutes_)
    {
        FastMinutes += addMinutes_;
        FastMinutes = UnderOverReferenceCheck(0, FastMinutes, true);
        FastMinutes = UnderOverReferenceCheck(59, FastMinutes, false);
    }

    /// <summary>
    /// Returns value_ unchanged when it stays on the allowed side of reference_, and 0 otherwise;
    /// checkingUnder_ true tests value_ &lt; reference_, false tests value_ &gt; reference_. With
    /// reference 59 and checking over, 60 returns 0.
    /// </summary>
    public int UnderOverReferenceCheck(int reference_, int value_, bool checkingUnder_)
    {
        if (checkingUnder_)
        {
            if (value_ < reference_)
            {
                return 0;
            }

            return value_;
        }
        else
        {
            if(value_ > reference_)
            {
                return 0;
            }
        }

        return value_;
    }

    public void ActivateFast()
    {
        TimeSpan newSpan = new TimeSpan(FastDays, FastHours, FastMinutes, 0);

        // A zero length does nothing, so the screen stays put with no loading overlay.
        if (newSpan > TimeSpan.Zero)
        {
            BelmelorNative.Instance.LocalNotificationsCancelAll();
            // The length is stored in whole hours through a truncating cast, so 1 day 2 hours 30
            // minutes (26.5 hours) is saved as 26.
            CreatedFast = new FastLog(DateTime.UtcNow, (int)newSpan.TotalHours, StartingWeight);

            IsLoading = true;
            LoadingMessage = "Saving fast...";

            // Online, navigation waits for the register callback so that a failure can be
            // reported; offline, Register is called without a callback and the screen moves on
            // regardless.
            if (ConnectionMonitor.IsOnline)
            {
                CreatedFast.Register(EndLoading);
            }
            else
            {
                CreatedFast.Register();
                StartCoroutine(HoldForEndCreation());
            }
        }
    }

    /// <summary>
    /// On failure the loading overlay is cleared and the user stays here to retry; CreatedFast is
    /// not handed to LocalUser or FastLogManager in that case.
    /// </summary>
    private void EndLoading(SyncObject obj, bool failed)
    {
        if (!failed)
        {
            StartCoroutine(HoldForEndCreation());
        }
        else
        {
            IsLoading = false;
            LoadingMessage = string.Empty;
            SplashManager.Instance.ShowMessage("Sorry, something seems to have gone wrong with your fast. Please try again.");
        }
    }

    /// <summary>
    /// Both registration paths come through here, so navigation happens two frames after the call
    /// that started it rather than inside the callback.
    /// </summary>
    System.Collections.IEnumerator HoldForEndCreation()
    {
        yield return null;
        yield return null;

        GoToFastScreen();
    }

    /// <summary>
    /// Makes the new fast the current one, adds it to FastLogManager and resets the salt and water
    /// counters to 0.
    /// </summary>
    private void GoToFastScreen()
    {
        IsLoading = false;
        LoadingMessage = string.Empty;

        LocalUser.Instance.CurrentFast = CreatedFast;
        FastLogManager.Instance.AddObject(CreatedFast);

        LocalUser.Instance.LastMidnightSalt = 0;
        LocalUser.Instance.LastMidnightWater = 0;

        // Adding 25 hours and then dropping the time gives the next midnight after the start,
        // unless the start falls in the last hour of the day. For example, 22:00 plus 25 hours is
        // 23:00 the next day, truncated to that day's 00:00, two hours after the start. A start at
        // 23:30 lands at 00:30 two days on, so the midnight 24.5 hours later is used.
        DateTime newDate = CreatedFast.StartDate.AddHours(25);
        newDate = new DateTime(newDate.Year, newDate.Month, newDate.Day, 0, 0, 0);
        LocalUser.Instance.NextMidnight = newDate;

        SplashManager.Instance.PushFast();
    }

    /// <summary>
    /// Seeds the dials from saved preferences; with nothing saved the default is 0 days 1 hour and
    /// the star is hidden.
    /// </summary>
    private void SetUpWithCustom()
    {
        SavedCustom = SaveSystem.GetInt("SavedCustomHours", -1);
        SavedFast = SaveSystem.GetInt("LastCustomFast", -1);

        if (SavedCustom == -1)
        {
            SetDays(0);
            SetHours(1);
            SetMinutes(0);

            FaveStar.gameObject.SetActive(false);
        }
        else
        {
            // The star's color follows the favorite flag of the saved fast, which requires
            // SavedFast to be a valid index into AllFasts.
            if (SavedFast > -1)
            {
                FaveStar.gameObject.SetActive(true);
                if (AllFasts[SavedFast].FastFavorite)
                {
                    FaveStar.color = FavoriteGold;
                }
                else
                {
                    FaveStar.color = FavoriteGray;
                }
            }
            
            // Saved hours are whole, so minutes always come out 0; 50 hours gives 2 days and 2
            // hours. Each Set* call rechecks the star against the current days and hours, so the
            // visibility set above is overwritten by the check in SetHours, the last of these
            // calls to make one.
            TimeSpan GetTime = TimeSpan.FromHours(SavedCustom);
            SetDays(GetTime.Days);
            SetHours(GetTime.Hours);
            SetMinutes(GetTime.Minutes);
        }
    }

    /// <summary>
    /// Weight is offered only for fasts of at least LocalUser's MinimumWeightTime hours; shorter
    /// fasts start at once with StartingWeight as it stands.
    /// </summary>
    public void EnterFastTime()
    {
        TimeSpan newSpan = new TimeSpan(FastDays, FastHours, FastMinutes, 0);

        if (newSpan.TotalHours >= LocalUser.Instance.MinimumWeightTime)
        {
            ((SplashManager)Manager).ShowYesNoDialog("Would you like to record your weight at the start and end of this fast?", WeightSelection);
        }
        else
        {
            ActivateFast();
        }
    }

    void WeightSelection(int val)
    {
        // An answer of 2 opens the weight entry; any other answer starts the fast without one.
        if (val == 2)
        {
            NumericPopup np = ((SplashManager)Manager).PushNumericPopup("Starting Weight", AddWeightAndActivate);

            if (LocalUser.Instance.StartWeightInLbs > 0)
            {
                // The stored weight is in pounds; it goes through its string form to a float and
                // is then converted into the user's units for the popup.
                np.StartingValue = float.Parse(LocalUser.Instance.StartWeightInLbs.ToString());
                np.StartingValue = GoalWindow.LbsToLocal(np.StartingValue);
            }
            else
            {
                // Without a stored weight, the popup starts at 85 for metric users and at 180
                // otherwise.
                if (LocalUser.Instance.UsesMetric)
                {
                    np.StartingValue = 85;
                }
                else
                {
                    np.StartingValue = 180;
                }
            }
            
            np.Max = 999;
            np.Min = 1;
        }
        else
        {
            ActivateFast();
        }
    }

    /// <summary>
    /// The popup returns a whole number in the user's units. The weight is kept in pounds,
    /// converted from kilograms for metric users, and also becomes the stored start weight before
    /// the fast starts.
    /// </summary>
    void AddWeightAndActivate(int newAmount_)
    {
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
    /// Toggles the favorite flag of the saved fast for Pro users and keeps TotalFavoriteFasts in
    /// step with it.
    /// </summary>
    public void SetLastCustomAsFavorite()
    {
        if (LocalUser.Instance.HasFastingPro)
        {
            if (AllFasts[SavedFast].FastFavorite)
            {
                AllFasts[SavedFast].FastFavorite = false;
                FaveStar.color = FavoriteGray;

                LocalUser.Instance.TotalFavoriteFasts -= 1;
            }
            else
            {
                // Adding past the cap first unfavorites the earliest favorite found in AllFasts.
                // With 10 favorites, one is cleared and marked dirty, the count drops to 9, and
                // adding this one brings it back to 10.
                if(LocalUser.Instance.TotalFavoriteFasts > 9)
                {
                    for (int j = 0; j < AllFasts.Count; j++)
                    {
                        if (AllFasts[j].FastFavorite)
                        {
                            AllFasts[j].FastFavorite = false;
                            AllFasts[j].Dirty = true;
                            break;
                        }
                    }

                    LocalUser.Instance.TotalFavoriteFasts -= 1;
                }

                AllFasts[SavedFast].FastFavorite = true;
                FaveStar.color = FavoriteGold;               
                LocalUser.Instance.TotalFavoriteFasts++;
            }

            IsLoading = true;
            LoadingMessage = "Saving...";
            // Started by name, so the string must match the coroutine's method name below.
            StartCoroutine("SaveFaveHold");
        }
        else
        {
            SplashManager.Instance.ShowMessage("Sorry, only Pro users can access Favorite Fasts. Choose Upgrade to access this and other exclusive features!");
        }
    }

    /// <summary>
    /// After a half-second pause the toggled fast is marked dirty. Online, it then waits until
    /// Dirty clears or 200 frames pass (counted in days), then pauses another quarter second and
    /// hides the loading overlay. Offline, it does not wait on Dirty.
    /// </summary>
    private System.Collections.IEnumerator SaveFaveHold()
    {
        yield return new WaitForSeconds(0.5f);
        AllFasts[SavedFast].Dirty = true;
        if (ConnectionMonitor.IsOnline)
        {
            int days = 0;

            while (AllFasts[SavedFast].Dirty && days < 200)
            {
                days++;
                
                yield return null;
            }
        }
        yield return new WaitForSeconds(0.25f);
        IsLoading = false;
        LoadingMessage = string.Empty;
    }
}
