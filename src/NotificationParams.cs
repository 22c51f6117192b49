/*
 * Settings for one local notification; sound, vibration and light default to on, everything else
 * starts unset.
 */
using System;
using UnityEngine;

public class NotificationParams
{
    public int Id;
    public TimeSpan Delay;
    public bool Sound = true;
    public bool Vibrate = true;
    public bool Light = true;
    public string Title;
    public string Message;
    public string Ticker;
    public NotificationIcon SmallIcon;
    public Color SmallIconColor;
    public string LargeIcon;
}
