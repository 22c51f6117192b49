/*
 * Runs the screen for a fast in progress. Start loads the current fast log and calls
 * BeginEndFast(true), and FixedUpdate then redraws the timer and progress bar each physics step
 * until the log's EndDate passes. After that it switches to a bonus (overtime) display, or to the
 * end-of-fast flow when the log is no longer active. Water and salt counters write straight into
 * LocalUser.Instance.CurrentFast and animate two fill masks. Saves are requested by setting the
 * log's Dirty flag, and the end-of-fast notification is rescheduled whenever the start or end time
 * changes.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;


#pragma warning disable 649, 114
/// <summary>
/// Start and end times on the log are kept in UTC: the code compares them with UtcNow, converts
/// them with ToLocalTime for display, and converts picked times back with ToUniversalTime before
/// storing.
/// </summary>
public class FastScreen : UIState {

    public Text TimerText;
    public Text StartTimeText;
    public Text EndTimeText;
    public Text DayTimeText;

    public Text StartDateText;
    public Text EndDateText;

    public Text GoalBarText;
    public RectTransform ProgressBar_Left;
    public RectTransform ProgressBar_Right;
    public RectTransform ProgressMarker;

    public Text WaterLevelText;
    public Text SaltLevelText;

    public RectTransform PanelLevelHider;
    public RectTransform WaterButtons;
    public RectTransform SaltButtons;
    public RectTransform PlusIcons;

    public Image WaterMask;
    public Image SaltMask;

    public Button HungerButton;
    public Button EndFastButton;

    public SaveIconBehavior SaveIcon;
    bool hourCheck = true;

    TimeSpan CurrentTime;
    /// <summary>
    /// True shows time remaining until the end; false shows time elapsed since the start. Start
    /// loads it from, and ChangeCountdownType writes it back to, LocalUser.
    /// </summary>
    bool countingDown = true;

    SplashManager m_splashManager;

    /// <summary>
    /// Set once the end time has passed while the log is still active, so FixedUpdate keeps calling
    /// UpdateTimer in overtime.
    /// </summary>
    bool BonusTimeActive;
    /// <summary>
    /// Guards BeginEndFast(false) from calling GoToEndGoal again on later FixedUpdate steps once
    /// ending has begun.
    /// </summary>
    bool FastEnding;

    /// <summary>
    /// True while the plus/minus edit panel is open. Level changes made during that time are saved
    /// when the panel closes instead of on each tap.
    /// </summary>
    bool LevelButtonsActive;
    /// <summary>
    /// Remembers which icon began the current press, so ApplyWaterSaltHeld knows whether to add
    /// water or salt.
    /// </summary>
    bool LastActiveWater;

    #region External Members

    /// <summary>
    /// Water is counted in glasses in half-glass steps. Reads and writes go directly to the active
    /// log, so the screen holds no copy of the value.
    /// </summary>
    float CurrentWaterLevel
    {
        get
        {
            return ActiveFastLog.WaterGlasses;
        }
        set
        {
            ActiveFastLog.WaterGlasses = value;
        }
    }

    /// <summary>
    /// Reading casts the log's SaltGrams to int, so any fractional part is dropped.
    /// </summary>
    int CurrentSaltLevel
    {
        get
        {
            return (int)ActiveFastLog.SaltGrams;
        }
        set
        {
            ActiveFastLog.SaltGrams = value;
        }
    }

    public FastLog ActiveFastLog
    {
        get
        {
            return LocalUser.Instance.CurrentFast;
        }
    }

    #endregion External Members

    #region Init and Updates

    /// <summary>
    /// Clears the user's first-run flag, restores the saved timer direction, then builds the screen
    /// through BeginEndFast(true).
    /// </summary>
    void Start() {
        m_splashManager = SplashManager.Instance;
        m_splashManager.EnsureIconsVisible();

        if (LocalUser.Instance.Virgin) {
            LocalUser.Instance.Virgin = false;
        }
        countingDown = LocalUser.Instance.TimerCountingDown;
        BeginEndFast(true);
    }

    /// <summary>
    /// Once the end time has passed without bonus time, BeginEndFast(false) is attempted each step
    /// while the screen is not suppressed. Either it sets BonusTimeActive, so the first branch runs
    /// from then on, or it sets FastEnding.
    /// </summary>
    void FixedUpdate() {
        if ( (System.DateTime.UtcNow.ToLocalTime() < ActiveFastLog.EndDate.ToLocalTime()) || BonusTimeActive) {
            UpdateTimer();
        }
        else if (!Supressed) {
            BeginEndFast(false);
        }
    }

    /// <summary>
    /// CurrentTime is left as time remaining, or as overtime during bonus, even when count-up is
    /// displayed. This matters because Progression reads CurrentTime.
    /// </summary>
    void UpdateTimer() {
        System.DateTime now = System.DateTime.UtcNow.ToLocalTime();
        System.DateTime start = ActiveFastLog.StartDate.ToLocalTime();
        System.DateTime end = ActiveFastLog.EndDate.ToLocalTime();

        //Handling bonus time
        if (BonusTimeActive) {
            CurrentTime = now - end;
            // During bonus the day label alternates each second. Even seconds show "Bonus" and
            // fire the plus-icon burst; odd seconds show the overtime day count once it reaches a
            // whole day.
            if (CurrentTime.Seconds % 2 == 0) {
                PlusParticleActivate();
                DayTimeText.text = "Bonus";
            }
            else {
                if (CurrentTime.Days > 0) {
                    DayTimeText.text = CurrentTime.Days + "Day";
                    if (CurrentTime.Days > 1) {
                        DayTimeText.text += "s";
                    }
                }
                else {
                    DayTimeText.text = "Bonus";
                }
            }
            
            TimerText.text = DisplayDateTime.TimeSpanToClockFormat(CurrentTime, "  ");
           
        }
        else {
            CurrentTime = end - now;
            TimeSpan newTime = CurrentTime;
            //Handling countup
            if (!countingDown) {
                // In count-up mode the clock shows time since the start instead. For example, 30
                // hours elapsed gives Days 1 and "1 Day", and 50 hours gives "2 Days".
                newTime = now - start;
            }
            if (newTime.Days > 0) {
                DayTimeText.text = newTime.Days + " Day";
                if (newTime.Days > 1) {
                    DayTimeText.text += "s";
                }
            }
            else {
                DayTimeText.text = "Fast Time";
            }
            TimerText.text = DisplayDateTime.TimeSpanToClockFormat(newTime, "  ");
        }
        Progression(start, end);
    }


    /// <summary>
    /// Converts the fraction of the fast that has passed into bar and marker positions. For a
    /// 16-hour fast with 4 hours left, ProgressNum is (960-240)/960 = 0.75. The left bar's
    /// offsetMax.x becomes 0.75*400-249 = 51 and the marker's x becomes 0.75*405-200.5 = 103.25.
    /// During bonus the fraction stays at 1.
    /// </summary>
    void Progression(System.DateTime start_, System.DateTime end_) {
        TimeSpan DifferencSync = end_ - start_;
        float ProgressNum = 1;

        if (!BonusTimeActive) {
            ProgressNum = (float)((DifferencSync.TotalMinutes - CurrentTime.TotalMinutes) / DifferencSync.TotalMinutes);
        }

        // Only the bar for the current direction moves. ChangeCountdownType parks the other bar at
        // a fixed offset.
        if (countingDown) {
            ProgressBar_Left.offsetMax = new Vector2(((ProgressNum * 400) - 249), -39);
        }
        else {
            ProgressBar_Right.offsetMin = new Vector2((1 - ProgressNum) * -400 + 249, 39);
        }

        ProgressMarker.localPosition = new Vector3((ProgressNum * 405) - 200.5f, ProgressMarker.localPosition.y);
    }

    #endregion Init and Updates

    #region Setup and Closing Fast

    /// <summary>
    /// Called with true to set up the screen, and with false from FixedUpdate once the end time is
    /// reached.
    /// </summary>
    public void BeginEndFast(bool Begin_) {
        if (Begin_) {
            // Restores the counters from the log's stored keys, defaulting to 0 when a key is
            // missing, by round-tripping the value through its string form.
            CurrentWaterLevel = float.Parse(ActiveFastLog.Get("WaterGlasses", 0.0f).ToString());
            CurrentSaltLevel = int.Parse(ActiveFastLog.Get("SaltGrams", 0.0f).ToString());

            // The masks must be vertical Filled images for fillAmount, set by
            // ChangeWaterSaltMasks, to show the levels.
            WaterMask.type = Image.Type.Filled;
            WaterMask.fillMethod = Image.FillMethod.Vertical;
            SaltMask.type = Image.Type.Filled;
            SaltMask.fillMethod = Image.FillMethod.Vertical;

            // When the stored midnight has passed, the current levels are recorded as the day's
            // baseline and the next check is moved forward. The new time is UtcNow plus 25 hours,
            // cut to 00:00 of that date; at 14:00 UTC on day D this gives 00:00 on day D+1.
            if (System.DateTime.UtcNow > LocalUser.Instance.NextMidnight) {
                LocalUser.Instance.LastMidnightWater = CurrentWaterLevel;
                LocalUser.Instance.LastMidnightSalt = CurrentSaltLevel;
                System.DateTime nextTime = System.DateTime.UtcNow.AddHours(25.0);
                nextTime = new System.DateTime(nextTime.Year, nextTime.Month, nextTime.Day, 0, 0, 0);
                LocalUser.Instance.NextMidnight = nextTime;
            }
            
            // Snaps the masks to the loaded levels without animation and without requesting a
            // save.
            UpdateSaltWaterText(false, true);

            System.DateTime begin = ActiveFastLog.StartDate.ToLocalTime();
            System.DateTime end = ActiveFastLog.EndDate.ToLocalTime();
            // Setting CurrentTime to the full length makes Progression draw the bar at 0 until the
            // first UpdateTimer runs.
            CurrentTime = end - begin;

            if (!countingDown) {
                GoalBarText.color = Color.clear;
            }

            Progression(ActiveFastLog.StartDate.ToLocalTime(), ActiveFastLog.EndDate.ToLocalTime());
            ChangeDisplayedDateTime(begin, end);

            StartCoroutine(ImmediateSave());
        }
        else {
            // A log still marked active enters bonus mode: the progress marker is hidden and the
            // plus icons are shown. A log already ended elsewhere goes straight to the goal
            // screen, but only once, because of FastEnding.
            if (ActiveFastLog.FastActive) {
                BonusTimeActive = true;

                DayTimeText.text = "Bonus";
                GoalBarText.color = Color.white;
                ProgressMarker.gameObject.SetActive(false);
                PlusIcons.gameObject.SetActive(true);
            }
            else if (!FastEnding) {
                GoToEndGoal();
            }
        }
    }

    protected override void OnSupression() {
        base.OnSupression();
    }

    /// <summary>
    /// Returning to this screen re-syncs the labels and masks, since the levels may have changed
    /// while it was hidden.
    /// </summary>
    protected override void OnUnsupressed() {
        base.OnUnsupressed();
        Refresh();
    }

    public void Refresh() {
        UpdateSaltWaterText(false, true);
    }

    #endregion Setup and Closing Fast

    #region Fast UI Change

    /// <summary>
    /// Start and end dates are written only when the two times fall on different calendar days;
    /// otherwise they are blanked. The end-of-fast notification is scheduled here unless one is
    /// already marked active.
    /// </summary>
    void ChangeDisplayedDateTime(System.DateTime start_, System.DateTime end_) {
        bool twelveHourFormat = LocalUser.Instance.TwelveHourFormat;

        StartTimeText.text = DisplayDateTime.DateTimeToClockFormat(start_, ":");
        EndTimeText.text = DisplayDateTime.DateTimeToClockFormat(end_, ":");

        if (twelveHourFormat) {
            StartTimeText.text = StartTimeText.text + " " + DisplayDateTime.CheckAMPM(start_.Hour);
            EndTimeText.text = EndTimeText.text + " " + DisplayDateTime.CheckAMPM(end_.Hour);
        }

        if (start_.Day != end_.Day || start_.Month != end_.Month || start_.Year != end_.Year) {
            StartDateText.text = DisplayDateTime.DateToCalendarFormat(start_);
            EndDateText.text = DisplayDateTime.DateToCalendarFormat(end_);
        }
        else {
            StartDateText.text = string.Empty;
            EndDateText.text = string.Empty;
        }

        if (!LocalUser.Instance.EndFastNotificationActive) {
            CreateEndOfFastMessage();
        }
    }

    /// <summary>
    /// The hour count in the message is floored, so a 16.5-hour fast reads "16 hour fast". The
    /// delay is measured from UtcNow to the UTC EndDate, and the flag stops ChangeDisplayedDateTime
    /// from scheduling it twice.
    /// </summary>
    void CreateEndOfFastMessage() {
        TimeSpan fastTotalTime = ActiveFastLog.EndDate - ActiveFastLog.StartDate;
        string cancellationMessage = "You've reached the end of your " + Mathf.FloorToInt((float)fastTotalTime.TotalHours) + " hour fast!";
        m_splashManager.SendEndFastNotification(ActiveFastLog.EndDate - System.DateTime.UtcNow, cancellationMessage);
        LocalUser.Instance.EndFastNotificationActive = true;
    }

    /// <summary>
    /// Each grandchild of PlusIcons needs both a Rigidbody2D and a RectTransform. Each one is moved
    /// back to its parent's origin, has its motion cleared, and is given the same spin, so every
    /// burst starts from rest.
    /// </summary>
    void PlusParticleActivate() {
        for (int i = 0; i < PlusIcons.childCount; i++) {
            for (int j = 0; j < PlusIcons.GetChild(i).childCount; j++) {
                Rigidbody2D myRB = PlusIcons.GetChild(i).GetChild(j).GetComponent<Rigidbody2D>();
                PlusIcons.GetChild(i).GetChild(j).GetComponent<RectTransform>().localPosition = Vector3.zero;
                myRB.velocity = Vector2.zero;
                myRB.angularVelocity = 0.0f;
                myRB.AddTorque(225.0f);
            }
        }
    }

    #endregion Fast UI Change

    #region Water and Salt Levels

    /// <summary>
    /// Each call changes the level by half a glass. A decrease that would go below zero is ignored,
    /// so the level never goes negative.
    /// </summary>
    public void AdjustWaterLevel(bool add_) {
        float AddOrMinus = 0.5f;

        if (!add_) { AddOrMinus *= -1.0f; }

        if ((CurrentWaterLevel + AddOrMinus) >= 0) {
            CurrentWaterLevel += AddOrMinus;
        }

        // Saves only when the edit panel is closed (a single tap). With the panel open,
        // RevealOrHideWaterAndSalt saves when it closes.
        UpdateSaltWaterText(!LevelButtonsActive);
    }

    /// <summary>
    /// Salt changes by 1 gram per call, with the same no-negative rule as water.
    /// </summary>
    public void AdjustSaltLevel(bool add_) {
        int AddOrMinus = 1;

        if (!add_) { AddOrMinus *= -1; }

        if ((CurrentSaltLevel + AddOrMinus) >= 0) {
            CurrentSaltLevel += AddOrMinus;
        }

        UpdateSaltWaterText(!LevelButtonsActive);
    }

    public void UpdateSaltWaterText(bool saveNow_, bool jumpToFilled_ = false) {
        WaterLevelText.text = CurrentWaterLevel.ToString();

        // Whole values get ".0" appended so the label has a steady width. For example, 3 shows
        // "3.0", while 2.5 keeps its own digit.
        if (CurrentWaterLevel % 1.0f <= 0.0f) {
            WaterLevelText.text += ".0";
        }

        SaltLevelText.text = CurrentSaltLevel.ToString();

        // The coroutines are started by string name so StopCoroutine with the same string can
        // cancel a running animation or a pending save before restarting it.
        StopCoroutine("ChangeWaterSaltMasks");
        StartCoroutine("ChangeWaterSaltMasks", jumpToFilled_);

        if (saveNow_) {
            StopCoroutine("WaitToSave");
            StartCoroutine("WaitToSave");
        }
    }

    /// <summary>
    /// Water fills fully at 10 glasses and salt at 20 grams. For example, 4 glasses gives a fill of
    /// 0.4. Unless jumping, it waits half a second, then eases both masks 5% of the way toward
    /// their targets each frame until they are within 0.01, and finally sets the exact values.
    /// </summary>
    IEnumerator ChangeWaterSaltMasks(bool jumpToFilled_ = false) {
        if (!jumpToFilled_) {
            yield return new WaitForSeconds(0.5f);
        }
        float waterCurrent = CurrentWaterLevel - LocalUser.Instance.LastMidnightWater;
        float saltCurrent = CurrentSaltLevel - LocalUser.Instance.LastMidnightSalt;

        float nextWaterLevel = CurrentWaterLevel/10.0f;
        float nextSaltLevel = CurrentSaltLevel / 20.0f;

        if (!jumpToFilled_) {
            if (WaterMask.fillAmount < nextWaterLevel || SaltMask.fillAmount < nextSaltLevel) {
                while ((WaterMask.fillAmount < nextWaterLevel - 0.01f) || SaltMask.fillAmount < nextSaltLevel - 0.01f) {
                    yield return new WaitForEndOfFrame();
                    WaterMask.fillAmount = Mathf.Lerp(WaterMask.fillAmount, nextWaterLevel, 0.05f);
                    SaltMask.fillAmount = Mathf.Lerp(SaltMask.fillAmount, nextSaltLevel, 0.05f);
                }
            }

            if (WaterMask.fillAmount > nextWaterLevel || SaltMask.fillAmount > nextSaltLevel) {
                while ((WaterMask.fillAmount > nextWaterLevel + 0.01f) || SaltMask.fillAmount > nextSaltLevel + 0.01f) {
                    yield return new WaitForEndOfFrame();
                    WaterMask.fillAmount = Mathf.Lerp(WaterMask.fillAmount, nextWaterLevel, 0.05f);
                    SaltMask.fillAmount = Mathf.Lerp(SaltMask.fillAmount, nextSaltLevel, 0.05f);
                }
            }
        }
        WaterMask.fillAmount = nextWaterLevel;
        SaltMask.fillAmount = nextSaltLevel;
    }

    /// <summary>
    /// The values are written to the log at once, but Dirty is set only after half a second.
    /// Restarting this coroutine in quick succession therefore leads to a single save request.
    /// </summary>
    IEnumerator WaitToSave() {
        ActiveFastLog.Set("SaltGrams", CurrentSaltLevel);
        ActiveFastLog.Set("WaterGlasses", CurrentWaterLevel);
        yield return new WaitForSeconds(0.5f);
        ActiveFastLog.Dirty = true;
    }

    /// <summary>
    /// Spins the save icon briefly and reveals the End Fast button before marking the log dirty.
    /// </summary>
    IEnumerator ImmediateSave() {
        yield return new WaitForEndOfFrame();
        SaveIcon.ActivateRotation();
        yield return new WaitForSeconds(0.25f);
        SaveIcon.EndRotation();
        EndFastButton.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.25f);
        ActiveFastLog.Dirty = true;
    }

    /// <summary>
    /// With the edit panel closed, a press on an icon starts the tap-or-hold check. With the panel
    /// open, any tap closes it.
    /// </summary>
    public void TapWaterOrSalt(bool waterTapped_) {
        if (!LevelButtonsActive) {
            LastActiveWater = waterTapped_;
            StartCoroutine(ApplyWaterSaltHeld());
        }
        else {
            RevealOrHideWaterAndSalt();
        }
    }

    /// <summary>
    /// One step is added at once. If the button is still down after five 0.1-second polls, the
    /// press counts as a hold: the pending Dirty mark from the tap is cancelled, the device
    /// vibrates, and the edit panel opens. Releasing earlier leaves it as a plain tap.
    /// </summary>
    IEnumerator ApplyWaterSaltHeld() {
        float timePassed = 0.0f;
        float maxPass = 0.5f;

        if (LastActiveWater) {
            AdjustWaterLevel(true);
        }
        else {
            AdjustSaltLevel(true);
        }

        while (Input.GetMouseButton(0) && timePassed < maxPass) {
            yield return new WaitForSeconds(0.1f);
            timePassed += 0.1f;
        }

        if (timePassed >= maxPass) {
            StopCoroutine("WaitToSave");
            Handheld.Vibrate();
            RevealOrHideWaterAndSalt();
        }
    }

    /// <summary>
    /// Closing the panel starts WaitToSave, which covers every change made while it was open.
    /// </summary>
    public void RevealOrHideWaterAndSalt() {
        LevelButtonsActive = !LevelButtonsActive;
        WaterButtons.gameObject.SetActive(LevelButtonsActive);
        SaltButtons.gameObject.SetActive(LevelButtonsActive);
        PanelLevelHider.gameObject.SetActive(LevelButtonsActive);
        if (!LevelButtonsActive) {
            StartCoroutine("WaitToSave");
        }
    }

    #endregion Water and Salt Levels

    #region Timer Functions

    /// <summary>
    /// With less than 1.1 hours left, only a message is shown. Otherwise all local notifications
    /// are cancelled, then the end-of-fast notification and a set of encouragement notifications
    /// are scheduled again.
    /// </summary>
    public void DisplayEncouragement() {
        float hoursRemaining = (float)(ActiveFastLog.EndDate - System.DateTime.UtcNow).TotalHours;
        if (hoursRemaining < 1.1f) {
            m_splashManager.ShowMessage("You can do this!\n\nYour goal is within reach, just a little longer!!!");
        }
        else {
            BelmelorNative.Instance.LocalNotificationsCancelAll();
            CreateEndOfFastMessage();
            SetUpEncouragementNotifications();
        }
    }

    void SetUpEncouragementNotifications() {
        // The config string is split on ';'. Each of the four slots is then replaced by a random
        // entry, so entries may repeat.
        string[] notifications = Parse.ParseConfig.CurrentConfig.Get<string>("FastEncouragement").Split(";"[0]);
        string[] notificationsToSend = new string[4];
        notificationsToSend[0] = "Stay strong, you've got what it takes to reach your goal!";
        notificationsToSend[1] = "Don't forget why you're doing this. Say it out loud, and remind yourself what you're working towards!";
        notificationsToSend[2] = "Pushing your limits is important, but be sure to stay hydrated, and remember you can end the fast at any time.";
        notificationsToSend[3] = "You're doing very well! Keep at it!";

        if (notifications.Length > 0) {
            for (int i = 0; i < notificationsToSend.Length; i++) {
                notificationsToSend[i] = notifications[UnityEngine.Random.Range(0, notifications.Length)];
            }
        }

        m_splashManager.SendEncouragementNotifications(notificationsToSend);

        m_splashManager.ShowMessage("That's ok! We'll send you some encouragement over the next hour to help keep you going!\n\nYou've got this!!!");

        // Records an hour ahead, matching the one-hour encouragement window promised in the
        // message.
        LocalUser.Instance.LastHungryTapTime = System.DateTime.UtcNow.AddHours(1);
    }

    /// <summary>
    /// The direction is saved to LocalUser so it survives restarts. The bar that stops moving is
    /// parked at a fixed offset.
    /// </summary>
    public void ChangeCountdownType() {
        countingDown = !countingDown;
        LocalUser.Instance.TimerCountingDown = countingDown;

        if (countingDown) {
            ProgressBar_Right.offsetMin = new Vector2(285, 39);
        }
        else {
            ProgressBar_Left.offsetMax = new Vector2(-285.0f, -39);
        }
    }

    /// <summary>
    /// A stored start weight above -1 (the default when none is recorded) triggers a prompt for the
    /// end weight. The prompt is prefilled with the start weight converted from pounds to the
    /// user's unit; otherwise the fast ends directly.
    /// </summary>
    public void ActivateEndGoal() {

        if (float.Parse(ActiveFastLog.Get("StartWeight", -1).ToString()) > -1.0f) {
            NumericPopup newPopup = m_splashManager.PushNumericPopup("End Weight", CloseEndWeightChecker);
            newPopup.StartingValue = float.Parse(ActiveFastLog.Get("StartWeight", -1).ToString());
            newPopup.StartingValue = GoalWindow.LbsToLocal(newPopup.StartingValue);
        }
        else {
            GoToEndGoal();
        }
    }

    /// <summary>
    /// EndWeight is kept in pounds, so metric input is converted back first.
    /// </summary>
    void CloseEndWeightChecker(int endWeight_) {
        if (LocalUser.Instance.UsesMetric) {
            ActiveFastLog.EndWeight = GoalWindow.KGToPounds(endWeight_);
        }
        else {
            ActiveFastLog.EndWeight = endWeight_;
        }

        GoToEndGoal();
    }

    /// <summary>
    /// Stamps the end at the current time and marks the log inactive. It then replaces pending
    /// notifications with a next-fast reminder and sets FastEnding before HoldOnEnd saves and moves
    /// on.
    /// </summary>
    void GoToEndGoal() {
        ActiveFastLog.EndDate = System.DateTime.UtcNow;
        ActiveFastLog.FastActive = false;

        LocalUser.Instance.EndFastNotificationActive = false;

        BelmelorNative.Instance.LocalNotificationsCancelAll();
        SplashManager.Instance.SendNextFastReminderNotification();

        FastEnding = true;
        StartCoroutine("HoldOnEnd");
    }

    /// <summary>
    /// The one-frame wait lets the loading message appear before the save request. The goal screen
    /// is pushed 0.25 seconds later.
    /// </summary>
    IEnumerator HoldOnEnd() {
        IsLoading = true;
        LoadingMessage = "Saving your fast...";

        yield return null;

        ActiveFastLog.Dirty = true;

        yield return new WaitForSeconds(0.25f);

        IsLoading = false;
        LoadingMessage = string.Empty;
        
        m_splashManager.PushGoal();
    }

    public void ActivateCancellation() {
        m_splashManager.PushSelect();
    }

    /// <summary>
    /// Once in bonus time the fast can no longer be edited. Otherwise the picker opens on the
    /// stored time shifted by the user's daylight-savings setting ("+1 Hour" or "-1 Hour"), and
    /// ChangeStartDateTime or ChangeEndDateTime removes that shift.
    /// </summary>
    public void ActivateDateTimeChange(bool changeStart_) {
        if (BonusTimeActive) {
            m_splashManager.ShowMessage("Sorry, you can't change your fast once it's over. \nFeel free to start a new fast by selecting End Fast below.");
        }
        else {
            if (changeStart_) {
                System.DateTime currentTime = ActiveFastLog.StartDate.ToLocalTime();
                if (LocalUser.Instance.DaylightSavings == "+1 Hour") {
                    currentTime = currentTime.AddHours(1.0);
                }
                else {
                    if (LocalUser.Instance.DaylightSavings == "-1 Hour") {
                        currentTime = currentTime.AddHours(-1.0);
                    }
                }
                BelmelorNative.Instance.PickDateAndTime(currentTime, ChangeStartDateTime, delegate {
                    return;
                });
            }
            else
            {
                System.DateTime currentTime = ActiveFastLog.EndDate.ToLocalTime();
                if (LocalUser.Instance.DaylightSavings == "+1 Hour") {
                    currentTime = currentTime.AddHours(1.0);
                }
                else {
                    if (LocalUser.Instance.DaylightSavings == "-1 Hour") {
                        currentTime = currentTime.AddHours(-1.0);
                    }
                }

                BelmelorNative.Instance.PickDateAndTime(currentTime, ChangeEndDateTime, delegate {
                    return;
                });
            }
        }
    }

    /// <summary>
    /// Removes the picker's shift. For example, with "+1 Hour" a stored 08:00 opens as 09:00, and a
    /// pick of 10:00 is saved as 09:00. The new start is kept only if it is before both the end and
    /// the current time; otherwise it is dropped without notice.
    /// </summary>
    void ChangeStartDateTime(System.DateTime newStart_) {
        if (LocalUser.Instance.DaylightSavings == "+1 Hour") {
            newStart_ = newStart_.AddHours(-1.0);
        }
        else {
            if (LocalUser.Instance.DaylightSavings == "-1 Hour") {
                newStart_ = newStart_.AddHours(1.0);
            }
        }

        if (newStart_ < ActiveFastLog.EndDate.ToLocalTime()) {
            if (newStart_ < System.DateTime.UtcNow.ToLocalTime()) {
                ActiveFastLog.StartDate = newStart_.ToUniversalTime();
                ActiveFastLog.Dirty = true;
                BelmelorNative.Instance.LocalNotificationsCancelAll();
                // Clearing the flag lets ChangeDisplayedDateTime schedule a fresh end notification
                // for the new times.
                LocalUser.Instance.EndFastNotificationActive = false;
                ChangeDisplayedDateTime(ActiveFastLog.StartDate.ToLocalTime(),
                    ActiveFastLog.EndDate.ToLocalTime());
            }
        }
    }

    /// <summary>
    /// Mirrors ChangeStartDateTime. The new end is kept only if it is after both the start and the
    /// current time.
    /// </summary>
    void ChangeEndDateTime(System.DateTime newEnd_)
    {
        if (LocalUser.Instance.DaylightSavings == "+1 Hour")
        {
            newEnd_ = newEnd_.AddHours(-1.0);
        }
        else
        {
            if (LocalUser.Instance.DaylightSavings == "-1 Hour")
            {
                newEnd_ = newEnd_.AddHours(1.0);
            }
        }

        if (newEnd_ > ActiveFastLog.StartDate.ToLocalTime())
        {
            if (newEnd_ > System.DateTime.UtcNow.ToLocalTime())
            {
                ActiveFastLog.EndDate = newEnd_.ToUniversalTime();
                ActiveFastLog.Dirty = true;
                BelmelorNative.Instance.LocalNotificationsCancelAll();
                LocalUser.Instance.EndFastNotificationActive = false;
                ChangeDisplayedDateTime(ActiveFastLog.StartDate.ToLocalTime(),
                    ActiveFastLog.EndDate.ToLocalTime());
            }
        }
    }

    #endregion Timer Functions
}
