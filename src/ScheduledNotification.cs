/*
 * Defines notification icon choices and a serializable set of per-store app rating links.
 */
using System;
using UnityEngine;

public enum NotificationIcon
{
    Bell,
    Clock,
    Event,
    Heart,
    Message,
    Star,
}

[Serializable]
public struct RatingLinks
{
    public string AppName;
    public string AmazonLink;
    public string AndroidPackage;
    public string AppleID;
}
