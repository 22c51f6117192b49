// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
using UnityEngine;
public class NativePicker : global::UnityEngine.MonoBehaviour
{
    public static NativePicker Instance { get; set; }
    public void ShowTimePicker(Rect screenRect, DateTime time, Action<long> onValueSelected, Action onCancelled) { }
    public void ShowDatePicker(Rect screenRect, DateTime date, Action<long> onValueSelected, Action onCancelled) { }
    public void ShowDateTimePicker(Rect screenRect, DateTime dateTime, Action<long> onValueSelected, Action onCancelled) { }
    public void ShowCustomPicker(Rect screenRect, string[] items, Action<long> onValueSelected, Action onCancelled) { }
    public void HidePicker() { }
}
