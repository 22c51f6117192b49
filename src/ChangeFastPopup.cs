/*
 * Lets the user view and confirm the start or end time of a fast, with ChangeStart choosing which
 * one. SetCurrentTime reads the stored UTC value, or the current time if none is stored, and keeps
 * it in both OldTime and NewTime. It shows that value in local time as a date, a 12-hour hour, a
 * minute and an AM/PM label. ActivateNewTime writes NewTime back under the same key and closes the
 * popup, while ActivateCancel closes it without saving.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChangeFastPopup : UIState
{
    /// <summary>
    /// Picks the save key: true uses "StartTime_UTC", false uses "EndTime_UTC".
    /// </summary>
    public bool ChangeStart;    //If false, will change End
    public Text DateText;
    public Text HourText;
    public Text MinuteText;
    public Text AMPMText;

    private DateTime OldTime;
    private DateTime NewTime;

    #region Unity Callbacks

    void Start()
    {
        SetCurrentTime();
    }

    void FixedUpdate()
    {
    }

    protected override void OnSupression()
    {
        base.OnSupression();

    }

    protected override void OnUnsupressed()
    {
        base.OnUnsupressed();
    }

    #endregion Unity Callbacks

    #region Public Methods

    public void SetCurrentTime()
    {
        DateTime time;

        if (ChangeStart)
        {
            time = SaveSystem.GetDate("StartTime_UTC", DateTime.UtcNow);            
        }
        else
        {
            time = SaveSystem.GetDate("EndTime_UTC", DateTime.UtcNow);            
        }

        // OldTime and NewTime stay in UTC; only the local copy below is used for display.
        OldTime = time;
        NewTime = time;
        time = time.ToLocalTime();
        
        DateText.text = DisplayDateTime.DateToCalendarFormat(time, false, false);

        int hours = time.Hour;

        // Converts to 12-hour form: hour 15 shows as 3, and hours 1 to 12 are kept unchanged.
        if (hours > 12)
        {
            hours -= 12;
        }

        HourText.text = DisplayDateTime.Under10StringCheck(hours);
        HourText.text += hours;

        MinuteText.text = DisplayDateTime.Under10StringCheck(time.Minute);
        MinuteText.text += time.Minute;

        // AM/PM is chosen from the 24-hour value, because hours has already been reduced.
        AMPMText.text = DisplayDateTime.CheckAMPM(time.Hour);
    }

    /// <summary>
    /// NewTime starts as the time shown.
    /// </summary>
    void SetNewFastTime()
    {
        // Writes to the same key that SetCurrentTime read from.
        if (ChangeStart)
        {
            SaveSystem.SetDate("StartTime_UTC", NewTime);
        }
        else
        {
            SaveSystem.SetDate("EndTime_UTC", NewTime);
        }
    }
    public void ActivateNewTime()
    {
        SetNewFastTime();
        // Saves before popping, so the value is stored even though the popup closes.
        PopFromStack();
    }

    public void ActivateCancel()
    {
        PopFromStack();
    }
    #endregion Public Methods
}
