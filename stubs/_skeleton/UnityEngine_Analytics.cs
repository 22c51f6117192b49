// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
namespace UnityEngine.Analytics
{

public static class Analytics
{
    public static AnalyticsResult CustomEvent(string customEventName) => throw null;
    public static AnalyticsResult CustomEvent(string customEventName, Vector3 position) => throw null;
    public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) => throw null;
    public static AnalyticsResult SetUserGender(Gender gender) => throw null;
    public static AnalyticsResult SetUserBirthYear(int birthYear) => throw null;
}
public enum AnalyticsResult
{
}
public enum Gender
{
    Male = 0,
    Female = 1,
}
}
