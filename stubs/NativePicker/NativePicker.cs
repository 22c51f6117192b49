// Stand-in for the NativePicker plug-in (native date, time and list pickers): each picker asks the
// user through StandIn.Device and hands back what the plug-in would: the picked date and time as
// seconds since 1970-01-01 (no time zone, as BelmelorNative.ConvertToDateTime reads it back), or
// the picked item's index. An empty or unreadable answer cancels.
//   "time"            answered "08:30" (on the day shown) or "2026-12-14 08:30"
//   "date"            answered "2026-12-14" (at the time shown) or "2026-12-14 08:30"
//   "datetime"        answered "2026-12-14 08:30"
//   "item of a|b|c"   answered with an item's text or its index from 0
using System;
using System.Globalization;
using StandIn;
using UnityEngine;

public class NativePicker : MonoBehaviour
{
    static readonly string[] TimeFormats = { "H:mm", "H:mm:ss" };

    public static NativePicker Instance { get; private set; }

    string m_asking;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public void ShowTimePicker(Rect screenRect, DateTime time, Action<long> onValueSelected, Action onCancelled)
    {
        Show("time", answer => Seconds(answer, time), onValueSelected, onCancelled);
    }

    public void ShowDatePicker(Rect screenRect, DateTime date, Action<long> onValueSelected, Action onCancelled)
    {
        Show("date", answer => Seconds(answer, date), onValueSelected, onCancelled);
    }

    public void ShowDateTimePicker(Rect screenRect, DateTime dateTime, Action<long> onValueSelected, Action onCancelled)
    {
        Show("datetime", answer => Seconds(answer, dateTime), onValueSelected, onCancelled);
    }

    public void ShowCustomPicker(Rect screenRect, string[] items, Action<long> onValueSelected, Action onCancelled)
    {
        Show("item of " + string.Join("|", items), answer =>
        {
            int index = Array.IndexOf(items, answer);
            if (index < 0 && (!int.TryParse(answer, NumberStyles.None, CultureInfo.InvariantCulture, out index) || index >= items.Length))
                return null;
            return index;
        }, onValueSelected, onCancelled);
    }

    /// <summary>Closes the picker: its question is no longer asked.</summary>
    public void HidePicker()
    {
        if (m_asking == null)
            return;
        Device.Withdraw(m_asking);
        m_asking = null;
    }

    void Show(string what, Func<string, long?> read, Action<long> onValueSelected, Action onCancelled)
    {
        HidePicker();
        m_asking = what;
        Device.Ask(what, answer =>
        {
            m_asking = null;
            long? value = string.IsNullOrEmpty(answer) ? null : read(answer);
            if (value.HasValue)
                onValueSelected(value.Value);
            else
                onCancelled?.Invoke();
        });
    }

    /// <summary>
    /// The answered date and time as seconds since 1970-01-01. A time alone falls on the day
    /// shown, a date alone at the time shown.
    /// </summary>
    static long? Seconds(string answer, DateTime shown)
    {
        if (DateTime.TryParseExact(answer, TimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime picked))
            picked = shown.Date + picked.TimeOfDay;
        else if (DateTime.TryParse(answer, CultureInfo.InvariantCulture, DateTimeStyles.None, out picked))
        {
            if (!answer.Contains(':'))
                picked += shown.TimeOfDay;
        }
        else
            return null;
        return (long)(picked - new DateTime(1970, 1, 1)).TotalSeconds;
    }
}
