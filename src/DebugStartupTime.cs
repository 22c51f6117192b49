/*
 * Shows the seconds since the saved StartTime_d date, or 0.00 when none is saved, because the date
 * then defaults to now.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugStartupTime : UIState
{
    public Text DisplayText;

    void Start()
    {
        DateTime start = SaveSystem.GetDate("StartTime_d", DateTime.Now);
        TimeSpan loadTime = DateTime.Now.Subtract(start);
        DisplayText.text = "Done Loading\r\nTime = " + loadTime.TotalSeconds.ToString("##0.00");

    }   
}
