// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
using UnityEngine;
public class WMG_List<T>
{
    public int Count { get; set; }
    public T this[int index] { get => throw null; set { } }
    public void Add(T item) { }
    public void Clear() { }
}
public abstract class WMG_Graph_Manager : global::UnityEngine.MonoBehaviour
{
}
public class WMG_Axis_Graph : global::WMG_Graph_Manager
{
    public List<GameObject> lineSeries;
    public WMG_Axis xAxis;
    public WMG_Axis yAxis;
    public void Init() { }
    public WMG_Series addSeries() => throw null;
}
public class WMG_Axis : global::UnityEngine.MonoBehaviour
{
    public string AxisTitleString { get; set; }
    public float AxisMaxValue { get; set; }
    public int AxisNumTicks { get; set; }
    public int AxisLabelSkipInterval { get; set; }
}
public class WMG_Series : global::UnityEngine.MonoBehaviour
{
    public WMG_List<Vector2> pointValues;
}
public class WMG_Pie_Graph : global::WMG_Graph_Manager
{
    public WMG_List<float> sliceValues;
    public void Init() { }
}
