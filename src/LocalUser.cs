/*
 * Keeps the app's per-user state in one scene object: settings, purchase flags, nutrition goals,
 * body data and the day log that is open. Most properties go through two stores. Getters ask
 * FitnessUser for a key and pass the SaveSystem copy as the fallback, and setters write both, so
 * the FitnessUser value wins whenever it has one. Food eaten, macros, bonuses and percentages are
 * not stored; they are worked out from the current DayLog's food list each time they are read.
 * NewDay closes the open log, banks the leftover calories and opens the next log through the
 * CurrentLog setter, which also refreshes the calculator UI, starts a HealthKit read and reapplies
 * the log's nutrition profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeliefEngine.HealthKit;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// A MonoBehaviour singleton. Other scripts reach it through Instance, and most of its state sits
/// in SaveSystem and FitnessUser rather than in fields, so a fresh instance shows whatever those
/// stores hold.
/// </summary>
public class LocalUser : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the last LocalUser to wake; it stays null until then.
    /// </summary>
    public static LocalUser Instance { get; private set; }
    /// <summary>
    /// The only log field. CurrentLog, LogSet and everything derived from FoodEaten read through
    /// it.
    /// </summary>
    DayLog m_log;

    /// <summary>
    /// Raised by NewDay, EatFood, RemoveFood and TriggerFoodUpdate so listeners can redraw the
    /// nutrition totals.
    /// </summary>
    public event EventHandler OnNutritionUpdated;

    void Awake()
    {
        // Assigned in Awake so the singleton exists before Start runs and registers with
        // BelmelorNative and the store.
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // On a first run FirstDay is pinned to today, which makes CalculatedDayCount start at 1.
        if (Virgin)
        {
            FirstDay = DateTime.Today;
        }
        // Passes the CanShowAds method itself rather than its current result, so the native side
        // reads the pro state each time it asks.
        BelmelorNative.Instance.CanShowAds = CanShowAds;
        // The store manager may be absent. A purchase and a restore both go to
        // HandleOnItemPurchased, which looks at the sender and at the store's purchase record.
        if (BelmelorStoreManager.Instance != null)
        {
            BelmelorStoreManager.Instance.OnPurchaseSuccess += HandleOnItemPurchased;
            BelmelorStoreManager.Instance.OnRestoreComplete += HandleOnItemPurchased;
            BelmelorStoreManager.Instance.OnStoreLoaded += Instance_OnStoreLoaded;
        }
    }

    /// <summary>
    /// Setting a log does more than store it: it raises DayCount if needed, refreshes the
    /// calculator, asks HealthKit for the day's burned energy and reapplies the log's nutrition
    /// profile. The steps run in that order.
    /// </summary>
    public DayLog CurrentLog
    {
        get
        {
            return m_log;
        }
        set
        {
            // Assigning the log that is already open returns early, so there is no repeated UI
            // refresh and no second HealthKit query.
            if (m_log == value)
            {
                return;
            }
            m_log = value;
            // DayCount only ever moves up here. Opening an older day's log leaves the counter
            // alone, and opening log 12 while DayCount is 10 raises it to 12.
            if (m_log.Day > DayCount)
            {
                DayCount = m_log.Day;
            }

            // The calculator window is optional; when it exists it recomputes against the new log.
            if (CalculatorWindow.Instance != null)
            {
                CalculatorWindow.Instance.RefreshValues(false);

            }

            // With HealthKit on, the day's active energy from Health is handed to the log.
            if (UseHealthKit && HealthStore.Instance != null)
            {
                // The query covers midnight of the log's date up to 24 hours later, and the sum of
                // all returned samples is passed to CalorieDataCallback.
                DateTimeOffset dayStart = m_log.LogDate.Date;
                HealthStore.Instance.ReadQuantitySamples(HKDataType.HKQuantityTypeIdentifierActiveEnergyBurned, dayStart, dayStart.AddHours(24), samples => CalorieDataCallback(samples.Sum(sample => sample.quantity.doubleValue)));
            }

            // Profiles are matched by name. If more than one has the log's name, SetProfile runs
            // for each match and the last one in the array is the one that stays applied.
            if (NutritionProfiles != null &&
                m_log.NutritionProfileName != string.Empty)
            {
                foreach (NutritionProfile profile in NutritionProfiles)
                {
                    if (profile.Name == m_log.NutritionProfileName)
                    {
                        SetProfile(profile);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True once any log has been assigned. SetProfile checks it before tagging the log.
    /// </summary>
    public bool LogSet
    {
        get
        {
            return m_log != null;
        }
    }

    /// <summary>
    /// Held only in memory, with no SaveSystem or FitnessUser backing.
    /// </summary>
    public FastLog CurrentFast
    {
        get;
        set;
    }

    public WorkoutBlueprint CurrentWorkout
    {
        get;
        set;
    }

    /// <summary>
    /// VIP unlocks this outright. Without FitnessUser the local flag is used, so an offline launch
    /// still shows a purchase bought earlier.
    /// </summary>
    public bool HasWorkoutPro
    {
        get
        {
            if (HasVIP)
            {
                return true;
            }
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<bool>("HasWorkoutPro", SaveSystem.GetBool("HasWorkoutPro", false));
            }
            else
            {
                return SaveSystem.GetBool("HasWorkoutPro", false);
            }
        }
        set
        {
            // Writes locally first, then to FitnessUser when there is one, then refreshes the
            // toolbar so locked items update at once.
            SaveSystem.SetBool("HasWorkoutPro", value);
            if (FitnessUser.Instance != null)
            {
                FitnessUser.Instance.Set("HasWorkoutPro", value);
            }
            if (Toolbar.Instance != null)
            {
                Toolbar.Instance.Refresh();
            }
        }
    }

    public DateTime LastHungryTapTime
    {
        get
        {
            // Gives DateTime.MinValue when the key was never saved, so any elapsed-time check
            // against it counts as "long ago".
            if (SaveSystem.KeyExists("LastHungryTapTime"))
            {
                return SaveSystem.GetDate("LastHungryTapTime", DateTime.MinValue);
            }
            return DateTime.MinValue;
        }
        set
        {
            SaveSystem.SetDate("LastHungryTapTime", value);
        }
    }

    public bool UsesWorkoutImport
    {
        get
        {
            return SaveSystem.GetBool("UsesWorkoutImport", false);
        }
        set
        {
            SaveSystem.SetBool("UsesWorkoutImport", value);
        }
    }

    /// <summary>
    /// The default label follows the current unit system. A saved label is returned as stored, even
    /// if the units were switched after it was written.
    /// </summary>
    public string BarbellType
    {
        get
        {
            if (SaveSystem.KeyExists("BarbellType"))
            {
                if (!UsesMetric)
                {
                    return SaveSystem.GetString("BarbellType", "Standard (45 lbs)");
                }
                else
                {
                    return SaveSystem.GetString("BarbellType", "Standard (20 KG)");
                }
            }
            else
            {
                if (!UsesMetric)
                {
                    return "Standard (45 lbs)";
                }
                else
                {
                    return "Standard (20 KG)";
                }
            }
        }
        set
        {
            // Any incoming text is reduced to one of three fixed labels for the current units.
            // With metric on, a value containing "Small" is saved as "Small (10 KG)", and a value
            // with neither "Standard" nor "Small" is saved as the zero-weight label.
            if (!UsesMetric)
            {
                if (value.Contains("Standard"))
                {
                    SaveSystem.SetString("BarbellType", "Standard (45 lbs)");
                }
                else if (value.Contains("Small"))
                {
                    SaveSystem.SetString("BarbellType", "Small (25 lbs)");
                }
                else
                {
                    SaveSystem.SetString("BarbellType", "None (0 lbs)");
                }
            }
            else
            {
                if (value.Contains("Standard"))
                {
                    SaveSystem.SetString("BarbellType", "Standard (20 KG)");
                }
                else if (value.Contains("Small"))
                {
                    SaveSystem.SetString("BarbellType", "Small (10 KG)");
                }
                else
                {
                    SaveSystem.SetString("BarbellType", "None (0 KG)");
                }
            }
        }
    }

    /// <summary>
    /// Returns the latest exercise log only while it is active, so callers get null both when there
    /// is no log and when the last one has ended.
    /// </summary>
    public ExerciseLog CurrentExerciseLog
    {
        get
        {
            if (ExerciseLogManager.Instance.LatestExerciseLog != null &&
                ExerciseLogManager.Instance.LatestExerciseLog.ExerciseLogActive)
            {
                return ExerciseLogManager.Instance.LatestExerciseLog;
            }
            return null;
        }
    }

    public bool TwelveHourFormat
    {
        get
        {
            // Like the other FitnessUser-backed settings, when there is no FitnessUser it returns
            // the hard-coded default rather than the local copy.
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<bool>("TwelveHourFormat", SaveSystem.GetBool("TwelveHourFormat", true));
            }
            return true;
        }
        set
        {
            SaveSystem.SetBool("TwelveHourFormat", value);
            FitnessUser.Instance.Set("TwelveHourFormat", value);
        }
    }

    public bool TimerCountingDown
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<bool>("TimerCountingDown", SaveSystem.GetBool("TimerCountingDown", true));
            }
            return true;
        }
        set
        {
            SaveSystem.SetBool("TimerCountingDown", value);
            FitnessUser.Instance.Set("TimerCountingDown", value);
        }
    }

    public string NotificationFrequency
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                // Read and written as free text; whatever string is stored is passed on as is.
                return FitnessUser.Instance.Get<string>("NotificationFrequency", SaveSystem.GetString("NotificationFrequency", "Every Hour"));
            }
            return "Every Hour";
        }
        set
        {
            SaveSystem.SetString("NotificationFrequency", value);
            FitnessUser.Instance.Set("NotificationFrequency", value);
        }
    }

    public string CalendarFormat
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<string>("CalendarFormat", SaveSystem.GetString("CalendarFormat", "mm/dd/yyyy"));
            }
            return "mm/dd/yyyy";
        }
        set
        {
            SaveSystem.SetString("CalendarFormat", value);
            FitnessUser.Instance.Set("CalendarFormat", value);
        }
    }

    public bool HasAskedCameraUse
    {
        get
        {
            if (SaveSystem.KeyExists("HasAskedCameraUse"))
            {
                return SaveSystem.GetBool("HasAskedCameraUse", false);
            }
            return false;
        }
        set
        {
            SaveSystem.SetBool("HasAskedCameraUse", value);
        }
    }

    public bool HasAskedImageUse
    {
        get
        {
            return SaveSystem.GetBool("HasAskedImageUse", false);
        }
        set
        {
            SaveSystem.SetBool("HasAskedImageUse", value);
        }
    }

    public int TotalFavoriteFasts
    {
        get
        {
            return SaveSystem.GetInt("TotalFavoriteFasts", 0);
        }
        set
        {
            SaveSystem.SetInt("TotalFavoriteFasts", value);
        }
    }

    /// <summary>
    /// If it was never saved, the current UTC time is returned, so a first check finds that
    /// midnight has already arrived.
    /// </summary>
    public DateTime NextMidnight
    {
        get
        {
            return SaveSystem.GetDate("NextMidnight", DateTime.UtcNow);
        }
        set
        {
            SaveSystem.SetDate("NextMidnight", value);
        }
    }

    /// <summary>
    /// Kept only in SaveSystem, with 0 as the value before anything is saved.
    /// </summary>
    public float LastMidnightWater
    {
        get
        {
            return SaveSystem.GetFloat("LastMidnightWater", 0);
        }
        set
        {
            SaveSystem.SetFloat("LastMidnightWater", value);
        }
    }

    public int LastMidnightSalt
    {
        get
        {
            return SaveSystem.GetInt("LastMidnightSalt", 0);
        }
        set
        {
            SaveSystem.SetInt("LastMidnightSalt", value);
        }
    }

    /// <summary>
    /// Kept only locally; 0 is returned until a scene index is saved.
    /// </summary>
    public int LastSceneLoaded
    {
        get
        {
            return SaveSystem.GetInt("LastSceneLoaded", 0);
        }
        set
        {
            SaveSystem.SetInt("LastSceneLoaded", value);
        }
    }

    public DateTime LastAskedEatFastTime
    {
        get
        {
            return SaveSystem.GetDate("LastAskedEatFastTime", DateTime.MinValue);
        }
        set
        {
            SaveSystem.SetDate("LastAskedEatFastTime", value);
        }
    }

    public bool EndFastNotificationActive
    {
        get
        {
            return SaveSystem.GetBool("EndFastNotificationActive", false);
        }
        set
        {
            SaveSystem.SetBool("EndFastNotificationActive", value);
        }
    }

    public int ReminderTime
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                // Falls back to 8 at both levels when nothing is stored.
                return FitnessUser.Instance.Get<int>("ReminderTime", SaveSystem.GetInt("ReminderTime", 8));
            }
            return 8;
        }
        set
        {
            SaveSystem.SetInt("ReminderTime", value);
            FitnessUser.Instance.Set("ReminderTime", value);
        }
    }

    public string DaylightSavings
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<string>("DaylightSavings", SaveSystem.GetString("DaylightSavings", "Auto"));
            }
            return "Auto";
        }
        set
        {
            SaveSystem.SetString("DaylightSavings", value);
            FitnessUser.Instance.Set("DaylightSavings", value);
        }
    }

    public int MinimumWeightTime
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                // Defaults to 36 when neither store has a value.
                return FitnessUser.Instance.Get<int>("MinimumWeightTime", SaveSystem.GetInt("MinimumWeightTime", 36));
            }
            return 36;
        }
        set
        {
            SaveSystem.SetInt("MinimumWeightTime", value);
            FitnessUser.Instance.Set("MinimumWeightTime", value);
        }
    }

    /// <summary>
    /// Called after server data arrives. It restores purchases for users without pro, then checks
    /// whether the server lags behind this device before copying merged values into both stores.
    /// </summary>
    public void InitFromServer()
    {
        if (!HasPro)
        {
            BelmelorStoreManager.Instance.RestorePurchases();
        }
        // With no open log, nothing below runs; only the purchase restore has happened.
        if (CurrentLog == null)
            return;
        // The raw local value is read straight from SaveSystem because the DayCount getter would
        // overwrite it with the server's number before the two could be compared.
        int localDayCount = SaveSystem.GetInt("DayCount", 0);
        // Example: local 40, server 35. The server is behind, so ForceDataRefresh is set and the
        // UI reboots instead of taking the older server values.
        if (FitnessUser.Instance.Get<int>("DayCount", localDayCount) < localDayCount)
        {
            ForceDataRefresh = true;
            UIManager.Reboot();
            return;
        }
        // Each self-assignment reads the merged value (FitnessUser first, then local) and writes
        // it back through the setter, so both stores end up holding the same value.
        CalorieGoal = CalorieGoal;
        CarbGoal = CarbGoal;
        FatGoal = FatGoal;
        ProteinGoal = ProteinGoal;
        StartWeightInLbs = StartWeightInLbs;
        CurrentWeightInLbs = CurrentWeightInLbs;
        GoalWeightInLbs = GoalWeightInLbs;
        Age = Age;
        HeightInInches = HeightInInches;
        HasPro = HasPro;

        // CurrentProfile is set to a profile whose four goals all equal the current ones; when
        // several match, the last match stays.
        if (NutritionProfiles != null)
        {
            foreach (NutritionProfile profile in NutritionProfiles)
            {
                if (CalorieGoal == profile.CalorieGoal &&
                    CarbGoal == profile.CarbGoal &&
                    FatGoal == profile.FatGoal &&
                    ProteinGoal == profile.ProteinGoal)
                {
                    CurrentProfile = profile;
                }
            }
        }
    }

    /// <summary>
    /// Once the store has loaded, an owned "pro" item turns HasPro on. This handler never turns it
    /// off.
    /// </summary>
    void Instance_OnStoreLoaded(object sender, System.EventArgs e)
    {
        if (BelmelorStoreManager.Instance.HasPurchased("pro"))
        {
            HasPro = true;
        }
    }

    /// <summary>
    /// The sender's string form is taken as the product id. Each check also asks the store, so a
    /// restore can unlock items other than the one reported.
    /// </summary>
    void HandleOnItemPurchased(object sender, EventArgs e)
    {
        // A null sender cannot give a product id, so the event is ignored.
        if (sender == null)
            return;
        var id = sender.ToString();
        Debug.Log("ITEM PURCHASED: " + id);
        // The checks do not exclude each other: one call can set both HasFastingPro and HasPro,
        // and repeated sets leave the same result.
        if (id == "fasting_pro" || BelmelorStoreManager.Instance.HasPurchased("fasting_pro"))
        {
            HasFastingPro = true;
        }
        if (id == "pro" || BelmelorStoreManager.Instance.HasPurchased("pro"))
        {
            HasPro = true;
        }
        if (id == "fastpro" || BelmelorStoreManager.Instance.HasPurchased("fastpro"))
        {
            HasFastingPro = true;
            HasPro = true;
        }
        if (id == "fastupgrade" || BelmelorStoreManager.Instance.HasPurchased("fastupgrade"))
        {
            HasFastingPro = true;
        }
    }

    /// <summary>
    /// Ads are allowed exactly when HasPro is false, and VIP counts as pro.
    /// </summary>
    public bool CanShowAds()
    {
        return !HasPro;
    }

    /// <summary>
    /// Rolls over to the next day. Everything derived from the old log (calories left, weight) has
    /// to be read before CurrentLog is replaced, because those values are computed from the open
    /// log.
    /// </summary>
    public void NewDay()
    {
        float f = (float)CaloriesLeft / (float)CalorieGoal;
        // Only days with at least one food entry touch the bank. The leftover can be negative:
        // goal 2000, eaten 2200, burned 0 gives −200 added to the bank.
        if (CurrentLog.FoodCount > 0)
        {
            CaloriesInBank += CaloriesLeft;
        }
        // The running bank total is stamped on the finished day's log.
        CurrentLog.BankRecord = CaloriesInBank;
        CaloriesInBank = CaloriesInBank;
        // Saved now because the old log is replaced a few lines below.
        float yesterdaysWeight = CurrentLog.WeightRecord;
        if (CaloriesLeft > 0)
        {
            // Calls the calculator window without a null check, so that window must exist when
            // NewDay runs.
            CalculatorWindow.Instance.PlayHappyAnim();
        }
        // Cleared before the new log is created.
        CurrentDayID = string.Empty;
        // Goes through the static DayCount getter and setter, so the number is synced with
        // FitnessUser before it is incremented and written back.
        DayCount++;
        // Assigning through the property runs the whole CurrentLog setter on the new log.
        CurrentLog = FoodLogManager.Instance.CreateLog(DayCount);

        // A log whose date is already past is moved to today; a future date is kept.
        if (CurrentLog.LogDate.Date < DateTime.Today)
        {
            CurrentLog.LogDate = DateTime.Today;
        }
        // The new day takes the current goal and carries the previous day's weight forward.
        CurrentLog.CalorieGoal = CalorieGoal;
        CurrentLog.WeightRecord = yesterdaysWeight;

        if (OnNutritionUpdated != null)
        {
            OnNutritionUpdated(this, EventArgs.Empty);
        }
    }

    public string LastUsedVersion
    {
        get
        {
            // When nothing is saved, it reports the running version, so a first launch looks like
            // "same version".
            return SaveSystem.GetString("LastUsedVersion", UIManager.Version);
        }
        set
        {
            SaveSystem.SetString("LastUsedVersion", value);
        }
    }

    /// <summary>
    /// CompareTo looks only at Count, so sorting puts lower counts first; List.Sort is not stable,
    /// so the order of equal counts is not fixed.
    /// </summary>
    internal class FoodComparer : IComparable<FoodComparer>
    {
        public int Count = 0;
        public string ID = string.Empty;

        int IComparable<FoodComparer>.CompareTo(FoodComparer other)
        {
            return Count.CompareTo(other.Count);
        }
    }

    public string UserGoal
    {
        get
        {
            // Uses FitnessUser without a null check, like the other properties in this group.
            return FitnessUser.Instance.Get<string>("UserGoal",
                SaveSystem.GetString("UserGoal", string.Empty));
        }
        set
        {
            FitnessUser.Instance.Set("UserGoal", value);
            SaveSystem.SetString("UserGoal", value);
        }
    }

    /// <summary>
    /// Records the id of the device that last wrote the user data.
    /// </summary>
    public string LastTouchedBy
    {
        get
        {
            return FitnessUser.Instance.Get<string>("LastTouchedBy",
                SaveSystem.GetString("LastTouchedBy", string.Empty));
        }
        set
        {
            // The multiple-devices flag is set only when one non-empty id replaces a different
            // non-empty id. Going from "" to an id, or rewriting the same id, does not set it.
            if (value != string.Empty &&
                LastTouchedBy != string.Empty &&
                value != LastTouchedBy)
            {
                UsesMultipleDevices = true;
            }
            FitnessUser.Instance.Set("LastTouchedBy", value);
            SaveSystem.SetString("LastTouchedBy", value);
        }
    }

    public string FullName
    {
        get
        {
            return FitnessUser.Instance.Get<string>("FullName",
                SaveSystem.GetString("FullName", string.Empty));
        }
        set
        {
            FitnessUser.Instance.Set("FullName", value);
            SaveSystem.SetString("FullName", value);
        }
    }

    public bool UsesMultipleDevices
    {
        get
        {
            return true;
        }
        set
        {
            SaveSystem.SetBool("UsesMultipleDevices", value);
        }
    }

    /// <summary>
    /// True only when this device was the last writer and no forced refresh is pending.
    /// </summary>
    public bool IsLocalDataAccurate
    {
        get
        {
            return LastTouchedBy == FitnessUser.DeviceID && !ForceDataRefresh;
        }
    }

    /// <summary>
    /// The meal-reminder toggles are local only and default to on.
    /// </summary>
    public bool RemindBreakfast
    {
        get
        {
            return SaveSystem.GetBool("RemindBreakfast", true);
        }
        set
        {
            SaveSystem.SetBool("RemindBreakfast", value);
        }
    }

    public bool RemindLunch
    {
        get
        {
            return SaveSystem.GetBool("RemindLunch", true);
        }
        set
        {
            SaveSystem.SetBool("RemindLunch", value);
        }
    }

    public bool RemindDinner
    {
        get
        {
            return SaveSystem.GetBool("RemindDinner", true);
        }
        set
        {
            SaveSystem.SetBool("RemindDinner", value);
        }
    }

    public bool RemindSnack
    {
        get
        {
            return SaveSystem.GetBool("RemindSnack", true);
        }
        set
        {
            SaveSystem.SetBool("RemindSnack", value);
        }
    }

    /// <summary>
    /// Pro, and therefore VIP, counts as having Lite. The stored Lite flag is only checked when pro
    /// is missing.
    /// </summary>
    public bool HasLite
    {
        get
        {
            if (HasPro)
            {
                return true;
            }
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<bool>("HasLite", SaveSystem.GetBool("HasLite", false));
            }
            return false;
        }
        set
        {
            SaveSystem.SetBool("HasLite", value);
            FitnessUser.Instance.Set("HasLite", value);
        }
    }

    /// <summary>
    /// VIP overrides the stored flag. When FitnessUser exists, its value, falling back to local, is
    /// copied into SaveSystem on every read, so the local copy follows the server.
    /// </summary>
    public bool HasPro
    {
        get
        {
            if (HasVIP)
            {
                return true;
            }
            if (FitnessUser.Instance != null)
            {
                bool hasPro = FitnessUser.Instance.Get<bool>("HasPro", SaveSystem.GetBool("HasPro", false));
                SaveSystem.SetBool("HasPro", hasPro);
                return hasPro;
            }
            else
            {
                return SaveSystem.GetBool("HasPro", false);
            }
        }
        set
        {
            // With FitnessUser present, a true-to-false change is refused. Because the check reads
            // HasPro, a VIP user can never be switched off here.
            if (FitnessUser.Instance != null && HasPro == true && value == false)
            {
                return;
            }

            SaveSystem.SetBool("HasPro", value);
            if (FitnessUser.Instance != null)
            {
                FitnessUser.Instance.Set("HasPro", value);
            }
            if (Toolbar.Instance != null)
            {
                Toolbar.Instance.Refresh();
            }
        }
    }

    /// <summary>
    /// With no FitnessUser this returns false, even if the local flag is set.
    /// </summary>
    public bool HasVIP
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<bool>("VIP", SaveSystem.GetBool("VIP", false));
            }
            return false;
        }
        set
        {
            SaveSystem.SetBool("VIP", value);
            FitnessUser.Instance.Set("VIP", value);
        }
    }

    /// <summary>
    /// Same pattern as HasPro: VIP first, then FitnessUser with a local fallback, then local only.
    /// The setter has no downgrade guard.
    /// </summary>
    public bool HasFastingPro
    {
        get
        {
            if (HasVIP)
            {
                return true;
            }
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<bool>("HasFastingPro", SaveSystem.GetBool("HasFastingPro", false));
            }
            return SaveSystem.GetBool("HasFastingPro", false);
        }
        set
        {
            SaveSystem.SetBool("HasFastingPro", value);
            if (FitnessUser.Instance != null)
            {
                FitnessUser.Instance.Set("HasFastingPro", value);
            }
            if (Toolbar.Instance != null)
            {
                Toolbar.Instance.Refresh();
            }
        }
    }

    /// <summary>
    /// Decides "profile entered" by whether an Age key exists locally. The Age setter creates it,
    /// while the Age getter's default of 30 does not.
    /// </summary>
    public bool DataEntered
    {
        get
        {
            return SaveSystem.KeyExists("Age");
        }
    }

    public bool IsMale
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<bool>("IsMale", SaveSystem.GetBool("IsMale", false));
            }
            return false;
        }
        set
        {
            SaveSystem.SetBool("IsMale", value);
            FitnessUser.Instance.Set("IsMale", value);
            // Also reports the chosen gender to Unity Analytics each time the setter runs.
            UnityEngine.Analytics.Analytics.SetUserGender(value ? Gender.Male : Gender.Female);
        }
    }

    public bool UsesMetric
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<bool>("UsesMetric", SaveSystem.GetBool("UsesMetric", false));
            }
            return false;
        }
        set
        {
            SaveSystem.SetBool("UsesMetric", value);
            FitnessUser.Instance.Set("UsesMetric", value);
        }
    }

    public bool UsesOneTouchEat
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<bool>("UsesOneTouchEat", SaveSystem.GetBool("UsesOneTouchEat", false));
            }
            return false;
        }
        set
        {
            SaveSystem.SetBool("UsesOneTouchEat", value);
            FitnessUser.Instance.Set("UsesOneTouchEat", value);
        }
    }

    public int Age
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<int>("Age", SaveSystem.GetInt("Age", 30));
            }
            return 30;
        }
        set
        {
            SaveSystem.SetInt("Age", value);
            FitnessUser.Instance.Set("Age", value);
            // The birth year sent to analytics is this calendar year minus the age; it is an
            // estimate, since birthdays are not known.
            UnityEngine.Analytics.Analytics.SetUserBirthYear(DateTime.Now.Year - value);
        }
    }

    public float HeightInInches
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                // Stored under the key "Height" in inches, whatever units are shown.
                return FitnessUser.Instance.Get<float>("Height", SaveSystem.GetFloat("Height", 68f));
            }
            return 68; // 5'8"
        }
        set
        {
            SaveSystem.SetFloat("Height", value);
            FitnessUser.Instance.Set("Height", value);
        }
    }

    /// <summary>
    /// In imperial units, inches are split into whole feet and the remainder, which is rounded by
    /// the "#0" format.
    /// </summary>
    public string FormattedHeight
    {
        get
        {
            if (UsesMetric)
            {
                // In metric, the inch value is converted by GoalWindow and shown with no unit text
                // added.
                return GoalWindow.InchesToCM(HeightInInches).ToString();
            }
            else
            {
                float inches = HeightInInches;
                // Example: 68 inches gives feet = floor(68 / 12) = 5 and 68 − 60 = 8 inches left,
                // formatted as 5' 8".
                float feet = Mathf.Floor(inches / 12f);
                inches = inches - feet * 12;
                string result = string.Format("{0}' {1}\"", Mathf.FloorToInt(feet), inches.ToString("#0"));
                return result;
            }
        }
    }

    public float ExerciseMultiplier
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<float>("ExerciseMultiplier", SaveSystem.GetFloat("ExerciseMultiplier", 1f));
            }
            return 1;
        }
        set
        {
            SaveSystem.SetFloat("ExerciseMultiplier", value);
            FitnessUser.Instance.Set("ExerciseMultiplier", value);
        }
    }

    /// <summary>
    /// Day 1's log weight wins whenever that log exists. Otherwise the saved start weight is used,
    /// and if none was saved, the current weight.
    /// </summary>
    public float StartWeightInLbs
    {
        get
        {
            if (FoodLogManager.Instance.HasDay(1)) return FoodLogManager.Instance.GetLog(1).WeightRecord;
                
            return SaveSystem.GetFloat("StartWeightInLbs", CurrentWeightInLbs);
           }
        set
        {
            SaveSystem.SetFloat("StartWeightInLbs", value);
            FitnessUser.Instance.Set("StartWeightInLbs", value);
            // Kept consistent with the getter: the value also goes onto day 1's log so the next
            // read returns it.
            if (FoodLogManager.Instance.HasDay(1))
            {
                FoodLogManager.Instance.GetLog(1).WeightRecord = value;
            }
        }
    }

    /// <summary>
    /// Reads the weight on the log for DayCount when there is one, otherwise the saved value,
    /// defaulting to 150.
    /// </summary>
    public float CurrentWeightInLbs
    {
        get
        {
            if (FoodLogManager.Instance != null && FoodLogManager.Instance.HasDay(DayCount))
            {
                return FoodLogManager.Instance.GetLog(DayCount).WeightRecord;
            }
            return SaveSystem.GetFloat("CurrentWeightInLbs", 150f);
        }
        set
        {
            SaveSystem.SetFloat("CurrentWeightInLbs", value);
            FitnessUser.Instance.Set("CurrentWeightInLbs", value);
            // The setter writes to both stores and, when the log exists, also to that log's
            // weight, so getter and setter agree.
            if (FoodLogManager.Instance != null && FoodLogManager.Instance.HasDay(DayCount))
            {
                FoodLogManager.Instance.GetLog(DayCount).WeightRecord = value;
            }
        }
    }

    public float GoalWeightInLbs
    {
        get
        {
            // 0 is returned when no goal weight has been stored.
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<float>("GoalWeight", SaveSystem.GetFloat("GoalWeight", 0f));
            }
            return 0;
        }
        set
        {
            SaveSystem.SetFloat("GoalWeight", value);
            FitnessUser.Instance.Set("GoalWeight", value);
        }
    }

    /// <summary>
    /// The getter reads only FitnessUser. The local copy the setter writes is never used here, so
    /// without FitnessUser this is always empty.
    /// </summary>
    public string CurrentDayID
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<string>("CurrentDayID", string.Empty);
            }
            return string.Empty;
        }
        set
        {
            SaveSystem.SetString("CurrentDayID", value);
            FitnessUser.Instance.Set("CurrentDayID", value);
        }
    }

    /// <summary>
    /// Holds every nutrition profile as one string in FitnessUser. Without FitnessUser the getter
    /// returns empty, and NutritionProfiles is then empty too.
    /// </summary>
    private string NutritionProfileData
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<string>("NutritionProfileData", string.Empty);
            }
            return string.Empty;
        }
        set
        {
            SaveSystem.SetString("NutritionProfileData", value);
            FitnessUser.Instance.Set("NutritionProfileData", value);
        }
    }

    /// <summary>
    /// Profiles are kept as their ConvertToString forms joined by '^'. Each read builds new
    /// NutritionProfile objects, so changes to a returned profile last only if the array is
    /// assigned back.
    /// </summary>
    public NutritionProfile[] NutritionProfiles
    {
        get
        {
            var results = NutritionProfileData;
            
            // An empty store gives an empty array, never null.
            if (results == string.Empty)
            {
                return new NutritionProfile[0];
            }

            // One profile is built for each '^'-separated part; "a^b" gives two.
            var arr = results.Split('^');
            NutritionProfile[] profiles = new NutritionProfile[arr.Length];
            for (int i = 0; i < profiles.Length; i++)
            {
                profiles[i] = new NutritionProfile(arr[i]);
            }
            return profiles;
        }
        set
        {
            var newValue = string.Empty;
            // Each profile is followed by '^' and the last one is trimmed, so one profile is
            // stored with no separator and an empty array stores "".
            foreach (NutritionProfile profile in value)
            {
                newValue += profile.ConvertToString() + "^";
            }
            newValue = newValue.TrimEnd('^');

            NutritionProfileData = newValue;
        }
    }

    /// <summary>
    /// Adds a profile or overwrites by name. Every existing entry with the same name takes on the
    /// new profile's data, and the profile is appended only when no name matched.
    /// </summary>
    public void AddProfile(NutritionProfile profile)
    {
        List<NutritionProfile> p = new List<NutritionProfile>();
        p.AddRange(NutritionProfiles);


        bool found = false;
        foreach (NutritionProfile pro in p)
        {
            if (pro.Name == profile.Name)
            {
                pro.LoadFromString(profile.ConvertToString());
                found = true;
            }
        }
        if (!found)
        {
            p.Add(profile);
        }
        // Reassigning the array writes it back; the edits above live only in this local list until
        // then.
        NutritionProfiles = p.ToArray();

    }

    /// <summary>
    /// Finds entries by their old name and loads the new profile's data into them, name included,
    /// so this can rename. If no entry has currentName, the list is saved unchanged.
    /// </summary>
    public void UpdateProfile(string currentName, NutritionProfile profile)
    {
        List<NutritionProfile> p = new List<NutritionProfile>();
        p.AddRange(NutritionProfiles);
        Debug.LogError("looking for profile named " + currentName);

        foreach (NutritionProfile pro in p)
        {
            if (pro.Name == currentName)
            {
                pro.LoadFromString(profile.ConvertToString());
                Debug.LogError("Profile updated");
            }
        }
        NutritionProfiles = p.ToArray();
    }

    /// <summary>
    /// Removes every profile with the given name, then makes sure a profile is still applied.
    /// </summary>
    public void DeleteProfile(NutritionProfile profile)
    {
        List<NutritionProfile> p = new List<NutritionProfile>();
        p.AddRange(NutritionProfiles);

        for (int i = p.Count - 1; i >= 0; i--)
        {
            if (p[i].Name == profile.Name)
            {
                p.RemoveAt(i);
            }
        }
        NutritionProfiles = p.ToArray();
        // When profiles remain, the first one is applied, which changes the stored goals.
        if (NutritionProfiles.Length > 0)
        {
            SetProfile(NutritionProfiles[0]);
        }
        else
        {
            // When none remain and a profile is in memory, only its name is changed; nothing is
            // written back to the stored list.
            if (CurrentProfile != null)
            {
                CurrentProfile.Name = "My Nutrition Profile";
            }
            else
            {
                // With no profile at all, a default is built from the current goals, stored and
                // applied.
                NutritionProfile pp = new NutritionProfile();
                pp.Name = "My Nutrition Profile";
                pp.CalorieGoal = CalorieGoal;
                pp.CarbGoal = CarbGoal;
                pp.ProteinGoal = ProteinGoal;
                pp.FatGoal = FatGoal;
                AddProfile(pp);
                SetProfile(pp);
            }
        }
    }

    /// <summary>
    /// Copies the profile's four goals into the stored goals, makes it CurrentProfile and, when a
    /// log is open, tags that log so reopening it restores the same profile.
    /// </summary>
    public void SetProfile(NutritionProfile profile)
    {
        Debug.LogError("Setting profile to " + profile.Name);
        CalorieGoal = profile.CalorieGoal;
        CarbGoal = profile.CarbGoal;
        FatGoal = profile.FatGoal;
        ProteinGoal = profile.ProteinGoal;
        CurrentProfile = profile;

        if (LogSet)
        {
            CurrentLog.NutritionProfileName = profile.Name;
        }        
    }

    /// <summary>
    /// Like AddProfile, but matching entries are replaced by the given instance itself rather than
    /// reloaded from its string, and the saved list is then built from it.
    /// </summary>
    public void SaveProfile(NutritionProfile profile)
    {
        List<NutritionProfile> p = new List<NutritionProfile>();
        p.AddRange(NutritionProfiles);

        bool found = false;
        for (int i = p.Count - 1; i >= 0; i--)
        {
            if (p[i].Name == profile.Name)
            {
                p[i] = profile;
                found = true;
            }
        }

        if (!found)
        {
            p.Add(profile);
        }

        NutritionProfiles = p.ToArray();
    }

    /// <summary>
    /// Held in memory only. SetProfile, InitFromServer and DeleteProfile change it, and
    /// DeleteProfile may rename it.
    /// </summary>
    public NutritionProfile CurrentProfile
    {
        get;
        set;
    }

    /// <summary>
    /// The first-run flag key is prefixed with the app id, except that id "Keto" uses the bare key:
    /// for AppID "Foo" the key is "FooVirgin", for "Keto" it is "Virgin".
    /// </summary>
    public bool Virgin
    {
        get
        {
            var id = UIManager.AppID;
            if (id == "Keto") 
            {
                id = string.Empty;
            }
            if (FitnessUser.Instance != null)
            {
                var result = FitnessUser.Instance.Get<bool>(id + "Virgin",
                                                            SaveSystem.GetBool(id + "Virgin", true));
                return result;
            }
            return true;
        }
        set
        {
            var id = UIManager.AppID;
            if (id == "Keto") 
            {
                id = string.Empty;
            }
            SaveSystem.SetBool(id + "Virgin", value);
            FitnessUser.Instance.Set(id + "Virgin", value);
        }
    }

    public DateTime RateMeDate
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<DateTime>("RateMeDate",
                                                          SaveSystem.GetDate("RateMeDate", DateTime.MinValue));
            }
            return DateTime.MinValue;
        }
        set
        {
            SaveSystem.SetDate("RateMeDate", value);
            FitnessUser.Instance.Set("RateMeDate", value);
            Debug.LogError("Rate me date is now " + RateMeDate.ToShortDateString());
        }
    }

    /// <summary>
    /// Counts calendar days since FirstDay, inclusive. A first day of today gives 1, and three days
    /// ago gives 4.
    /// </summary>
    public int CalculatedDayCount
    {
        get
        {
            DateTime firstDay = FirstDay;
            int daysApart = (int)DateTime.Today.Subtract(firstDay).TotalDays;
            return daysApart + 1;
        }
    }

    /// <summary>
    /// Hidden food ids are stored as one '|'-joined string. FitnessLibrary's copy replaces the
    /// local one only after the library has refreshed.
    /// </summary>
    public List<string> HiddenFoods
    {
        get
        {
            List<string> results = new List<string>();
            string foods = SaveSystem.GetString("HiddenFoods", string.Empty);
            if (FitnessLibrary.Instance != null && FitnessLibrary.Instance.Refreshed)
            {
                foods = FitnessLibrary.Instance.HiddenFoods;
            }

            // An empty string gives an empty list rather than a list holding one empty id.
            if (foods.Length > 0)
            {
                results.AddRange(foods.Split('|'));
            }


            return results;
        }
        set
        {
            string val = string.Empty;
            for (int i = 0; i < value.Count; i++)
            {
                val += value[i] + "|";
            }
            val = val.TrimEnd('|');

            // The string is saved locally even when the library is missing.
            if (FitnessLibrary.Instance != null)
            {
                FitnessLibrary.Instance.HiddenFoods = val;
            }
            else
            {
                Debug.LogError("Fitness library is null!!");
            }
            SaveSystem.SetString("HiddenFoods", val);
        }
    }

    /// <summary>
    /// Static, but backed by the same stores. Each read with FitnessUser present copies the server
    /// value into SaveSystem, so local storage follows the server.
    /// </summary>
    public static int DayCount
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                int localData = SaveSystem.GetInt("DayCount", 0);
                int finalResults = FitnessUser.Instance.Get<int>("DayCount", localData);
                SaveSystem.SetInt("DayCount", finalResults);
                return finalResults;
            }

            Debug.LogError("NO FITNESS USER");
            int result = SaveSystem.GetInt("DayCount", 0);

            return result;
        }
        set
        {
            SaveSystem.SetInt("DayCount", value);
            if (FitnessUser.Instance != null)
            {
                FitnessUser.Instance.Set("DayCount", value);
            }
        }
    }

    /// <summary>
    /// The getter prefers FitnessUser's value and falls back to local, then to today. The setter
    /// writes only to SaveSystem.
    /// </summary>
    public DateTime FirstDay
    {
        get
        {
            DateTime firstDay = DateTime.Today;

            firstDay = SaveSystem.GetDate("FirstDay", DateTime.Today);
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<DateTime>("FirstDay", firstDay);
            }
            return firstDay;
        }
        set
        {
            SaveSystem.SetDate("FirstDay", value);
        }

    }

    public DateTime LastSeen
    {
        get
        {
            // If it was never saved, the default is yesterday, so TimeSinceLastUse starts at least
            // a day long.
            DateTime lastSeenDate = SaveSystem.GetDate("LastSeen", DateTime.Today.AddDays(-1));
            if (FitnessUser.Instance != null)
            {
                lastSeenDate = FitnessUser.Instance.Get<DateTime>("LastSeen", lastSeenDate);
            }
            return lastSeenDate;
        }
        set
        {
            SaveSystem.SetDate("LastSeen", value);
            FitnessUser.Instance.Set("LastSeen", value);
        }
    }

    /// <summary>
    /// Compares the current local time with LastSeen; a LastSeen later than now gives a negative
    /// span.
    /// </summary>
    public TimeSpan TimeSinceLastUse
    {
        get
        {
            return DateTime.Now.Subtract(LastSeen);
        }
    }

    /// <summary>
    /// The running calorie bank that NewDay adds each day's leftover to. The server value wins,
    /// with local as the fallback.
    /// </summary>
    public int CaloriesInBank
    {
        get
        {
            int amount = SaveSystem.GetInt("CaloriesInBank", 0);
            if (FitnessUser.Instance != null)
            {
                amount = FitnessUser.Instance.Get<int>("CaloriesInBank", amount);
            }
            return amount;
        }
        set
        {
            SaveSystem.SetInt("CaloriesInBank", value);
            FitnessUser.Instance.Set("CaloriesInBank", value);
        }
    }

    public int CalorieGoal
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                int goal = FitnessUser.Instance.Get<int>("CalorieGoal", SaveSystem.GetInt("CalorieGoal", 2000));
                return goal;
            }
            return 2000;
        }
        set
        {
            SaveSystem.SetInt("CalorieGoal", value);
            FitnessUser.Instance.Set("CalorieGoal", value);
        }
    }

    public int CaloriesBurned
    {
        get
        {
            // Reads straight from CurrentLog, so it needs an open log.
            return CurrentLog.CaloriesBurned;
        }
    }

    /// <summary>
    /// Burned calories raise the day's allowance: goal 2000 with 300 burned gives 2300.
    /// </summary>
    public int AdjustedCalorieGoal
    {
        get
        {
            return CalorieGoal + CaloriesBurned;
        }
    }

    public int CarbGoal
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<int>("CarbGoal", SaveSystem.GetInt("CarbGoal", 20));
            }
            return 20;
        }
        set
        {
            SaveSystem.SetInt("CarbGoal", value);
            FitnessUser.Instance.Set("CarbGoal", value);
        }
    }

    public int FatGoal
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                int fat = FitnessUser.Instance.Get<int>("FatGoal", SaveSystem.GetInt("FatGoal", 109));
                return fat;
            }
            return 109;
        }
        set
        {
            SaveSystem.SetInt("FatGoal", value);
            FitnessUser.Instance.Set("FatGoal", value);
        }
    }

    public int ProteinGoal
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<int>("ProteinGoal", SaveSystem.GetInt("ProteinGoal", 140));
            }
            return 140;
        }
        set
        {
            SaveSystem.SetInt("ProteinGoal", value);
            FitnessUser.Instance.Set("ProteinGoal", value);
        }
    }

    public int WaterGoalCups
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<int>("WaterGoalCups", SaveSystem.GetInt("WaterGoalCups", 10));
            }
            return 10;
        }
        set
        {
            SaveSystem.SetInt("WaterGoalCups", value);
            FitnessUser.Instance.Set("WaterGoalCups", value);
        }
    }

    /// <summary>
    /// Kept only on FitnessUser. InitFromServer sets it, and it makes IsLocalDataAccurate false.
    /// </summary>
    public bool ForceDataRefresh
    {
        get
        {
            if (FitnessUser.Instance != null)
            {
                return FitnessUser.Instance.Get<bool>("ForceDataRefresh", false);
            }
            return false;
        }
        set
        {
            FitnessUser.Instance.Set("ForceDataRefresh", value);
        }
    }


    /// <summary>
    /// Each entry's calories times its portion are added up and rounded once at the end. Entries of
    /// 150 × 1.5 and 100 × 0.25 give 225 + 25 = 250. Null entries or null foods are skipped.
    /// </summary>
    public int CaloriesEaten
    {
        get
        {
            float eaten = 0;
            foreach (EatenFood f in FoodEaten)
            {
                if (f != null && f.Food != null)
                { eaten += f.Food.Calories * f.Portion; }

            }
            return Mathf.RoundToInt(eaten);
        }
    }

    public int FatEaten
    {
        get
        {
            float fat = 0;
            foreach (EatenFood f in FoodEaten)
            {
                if (f != null && f.Food != null)
                { fat += f.Food.Fat * f.Portion; }
            }
            return Mathf.RoundToInt(fat);
        }
    }

    public int CarbsEaten
    {
        get
        {
            float c = 0;
            foreach (EatenFood f in FoodEaten)
            {
                // Carbs are counted from the food's NetCarbs value.
                if (f != null && f.Food != null)
                { c += f.Food.NetCarbs * f.Portion; }
            }
            return Mathf.RoundToInt(c);
        }
    }

    public int ProteinEaten
    {
        get
        {
            float p = 0;
            foreach (EatenFood f in FoodEaten)
            {
                if (f != null && f.Food != null)
                { p += f.Food.Protein * f.Portion; }
            }
            return Mathf.RoundToInt(p);
        }
    }

    /// <summary>
    /// Goal 2000, eaten 1500, burned 300 gives 800 left; it goes negative when intake passes the
    /// adjusted goal.
    /// </summary>
    public int CaloriesLeft
    {
        get
        {
            return CalorieGoal - CaloriesEaten + CaloriesBurned;
        }
    }

    public int FatBonus
    {
        get
        {
            // Scales burned calories by fat's share of the calorie goal and turns them back into
            // grams at 9 kcal/g. With FatGoal 109, CalorieGoal 2000 and 300 burned: 981 / 2000 =
            // 0.4905, × 300 = 147.15 kcal, / 9 ≈ 16 g.
            float percent = (float)(FatGoal * 9) / (float)CalorieGoal;
            float calResults = percent * CaloriesBurned;
            int result = Mathf.RoundToInt(calResults / 9);
            return result;
        }
    }

    public int ProteinBonus
    {
        get
        {
            // Protein at 4 kcal/g: 140 × 4 / 2000 = 0.28, × 300 burned = 84 kcal, / 4 = 21 g.
            float percent = (float)(ProteinGoal * 4) / (float)CalorieGoal;
            float calResults = percent * CaloriesBurned;
            int result = Mathf.RoundToInt(calResults / 4);
            return result;
        }
    }

    public int CarbBonus
    {
        get
        {
            // Carbs at 4 kcal/g: 20 × 4 / 2000 = 0.04, × 300 = 12 kcal, / 4 = 3 g. A CalorieGoal
            // of 0 makes all three bonus ratios non-finite.
            float percent = (float)(CarbGoal * 4) / (float)CalorieGoal;
            float calResults = percent * CaloriesBurned;
            int result = Mathf.RoundToInt(calResults / 4);
            return result;
        }
    }

    /// <summary>
    /// These "left" values subtract intake from the plain goal, with no bonus added, and go
    /// negative once the goal is passed.
    /// </summary>
    public int FatLeft
    {
        get
        {
            return FatGoal - FatEaten;
        }
    }

    public int CarbsLeft
    {
        get
        {
            return CarbGoal - CarbsEaten;
        }
    }

    public int ProteinLeft
    {
        get
        {
            return ProteinGoal - ProteinEaten;
        }
    }

    public float CaloriePercent
    {
        get
        {
            // Unlike the macro percentages, this one is the share remaining: 500 eaten of 2000
            // gives 0.75, and eating past the goal makes it negative.
            return 1 - (float)CaloriesEaten / (float)CalorieGoal;
        }
    }

    public float CarbPercent
    {
        get
        {
            // The share consumed: 10 g eaten against a 20 g goal gives 0.5, and it can rise above
            // 1.
            return (float)CarbsEaten / (float)CarbGoal;
        }
    }

    public float FatPercent
    {
        get
        {
            return (float)FatEaten / (float)FatGoal;
        }
    }

    public float ProteinPercent
    {
        get
        {
            return (float)ProteinEaten / (float)ProteinGoal;
        }
    }

    public float CarbGoalPercent
    {
        get
        {
            // The macro goal's share of the calorie goal. With the defaults: carbs 80 / 2000 =
            // 0.04, fat 981 / 2000 = 0.4905, protein 560 / 2000 = 0.28.
            return ((float)CarbGoal * 4f) / ((float)CalorieGoal);
        }
    }

    public float FatGoalPercent
    {
        get
        {
            return ((float)FatGoal * 9f) / ((float)CalorieGoal);
        }
    }

    public float ProteinGoalPercent
    {
        get
        {
            return ((float)ProteinGoal * 4f) / ((float)CalorieGoal);
        }
    }

    /// <summary>
    /// Adds an entry to the open log. Without a log the UI is rebooted and the food is dropped.
    /// </summary>
    public void EatFood(EatenFood f)
    {
        if (CurrentLog == null)
        {
            UIManager.Reboot();
            return;
        }
        // The entry takes the meal the calculator window has selected, so that window must exist.
        f.MealLabel = CalculatorWindow.Instance.CurrentMeal;

        CurrentLog.AddFood(f);

        if (OnNutritionUpdated != null)
        {
            OnNutritionUpdated(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Convenience overload that wraps a base food and portion in a new EatenFood.
    /// </summary>
    public void EatFood(BaseFood f, float portion)
    {
        EatFood(new EatenFood(f, portion));
    }

    /// <summary>
    /// Matches are gathered first and removed afterwards, so RemoveFood is never called while
    /// FoodToday is being enumerated.
    /// </summary>
    public void RemoveAllFoodsByID(string id)
    {
        List<EatenFood> foodsToDelete = new List<EatenFood>();
        foreach (EatenFood food in CurrentLog.FoodToday)
        {
            if (food.FoodID == id)
            {
                foodsToDelete.Add(food);
            }
        }
        foreach (EatenFood food in foodsToDelete)
        {
            RemoveFood(food);
        }
    }

    /// <summary>
    /// A null entry is ignored. The nutrition event is raised before the entry is deleted from the
    /// log.
    /// </summary>
    public void RemoveFood(EatenFood f)
    {
        if (f == null)
            return;

        if (OnNutritionUpdated != null)
        {
            OnNutritionUpdated(this, EventArgs.Empty);
        }
        CurrentLog.DeleteFood(f);
    }

    /// <summary>
    /// With no open log this returns an empty list, so all intake totals read 0 instead of
    /// throwing.
    /// </summary>
    public List<EatenFood> FoodEaten
    {
        get
        {
            if (CurrentLog == null)
                return new List<EatenFood>();

            return CurrentLog.FoodToday;
        }
    }


    /// <summary>
    /// Lets other code ask listeners to refresh without changing any food data.
    /// </summary>
    public void TriggerFoodUpdate()
    {
        if (OnNutritionUpdated != null)
        {
            OnNutritionUpdated(this, EventArgs.Empty);
        }
    }


    /// <summary>
    /// Builds an unsaved DayLog for each server id and registers it, with CanSave off so the
    /// register step does not save it.
    /// </summary>
    private void LogResults(List<string> results)
    {
        foreach (string id in results)
        {
            DayLog l = new DayLog();
            l.CanSave = false;
            l.ServerID = id;
            l.Register();
        }
    }


	/// <summary>
	/// Walks every day from 1 to DayCount, skips days with no log and keeps the logs that have a
	/// selfie, in day order.
	/// </summary>
	public List<DayLog> DayLogsWithSelfies
	{
		get
        {
		    List<DayLog> results = new List<DayLog>();
            for (int i = 1; i <= DayCount; i++)
		    {
                DayLog l = FoodLogManager.Instance.GetLog(i);
			    if (l == null) continue;
			    if (l.HasSelfie)
			    {
				    results.Add(l);
			    }
		    }
		    return results;
		}

	}

    /// <summary>
    /// Keeps ids unique: an id that is already a favorite is left alone and nothing is written.
    /// </summary>
    public void AddFavorite(string id)
    {
        List<string> results = new List<string>();
        results.AddRange(Favorites);

        if (results.Contains(id))
            return;

        results.Add(id);
        Favorites = results.ToArray();
    }

    /// <summary>
    /// Removes the first matching id; AddFavorite keeps ids unique, so that is the only one.
    /// </summary>
    public void RemoveFavorite(string id)
    {
        List<string> results = new List<string>();
        results.AddRange(Favorites);

        results.Remove(id);
        Favorites = results.ToArray();
    }

    public bool IsFavorite(string id)
    {
        foreach (string i in Favorites)
        {
            if (i == id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// When FitnessLibrary exists its list replaces the local one entirely. Otherwise the local
    /// '|'-joined string is split; an empty string splits into one empty entry.
    /// </summary>
    public string[] Favorites
    {
        get
        {
            var results = SaveSystem.GetString("FavoritesSave", string.Empty).Split('|');
            if (FitnessLibrary.Instance != null)
            {
                results = FitnessLibrary.Instance.Favorites;
            }

            return results;
        }
        set
        {
            // With the library present, favorites go only to the library; the local string is
            // written only when the library is absent, and empty ids are dropped first.
            if (FitnessLibrary.Instance != null)
            {
                FitnessLibrary.Instance.Favorites = value;
            }
            else
            {
                string val = string.Empty;
                List<string> l = new List<string>();
                foreach (string id in value)
                {
                    if (id != string.Empty)
                    {
                        l.Add(id);
                        val += id + "|";
                    }
                }

                val = val.TrimEnd('|');
                SaveSystem.SetString("FavoritesSave", val);
            }
        }
    }

    /// <summary>
    /// Gated by pro: without it the getter reports false whatever is stored, and the setter ignores
    /// the change.
    /// </summary>
    public bool UseHealthKit
    {
        get
        {
            if (!HasPro) return false;
            return FitnessUser.Instance.Get<bool>("UseHealthKit", SaveSystem.GetBool("UseHealthKit", false));
        }
        set
        {
            if (!HasPro)
            {
                return;
            }
            SaveSystem.SetBool("UseHealthKit", value);
            FitnessUser.Instance.Set("UseHealthKit", value);
        }
    }

    /// <summary>
    /// Called with the summed HealthKit active energy for the log's day. The cast truncates, so
    /// 345.9 becomes 345.
    /// </summary>
    void CalorieDataCallback(double value)
    {

        CurrentLog.HealthKitCalories = (int)value;
        Debug.LogError("CALORIES DATA RECEIVED = " + value);
    }

    /// <summary>
    /// Turns seconds since the Unix epoch into local time. The base is built as UTC first so
    /// ToLocalTime shifts it correctly: 0 gives the epoch instant in local time, and 86400 gives
    /// one day later.
    /// </summary>
    public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
    {
        // Unix timestamp is seconds past epoch
        DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
        return dtDateTime;
    }
}
