// Stand-in for Graph Maker (WMG_Graph_Manager, WMG_Axis_Graph, WMG_Axis, WMG_Series, WMG_Pie_Graph):
// nothing is drawn; what a graph would show is kept as a "graph" item (StandIn.Kept) on Init and
// whenever it changes, checked each frame as Graph Maker redraws, e.g.
// "graph WeightChart: series 1: (1,180) (2,179.5); x axis "" max 2; y axis "Weight" max 200".
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using StandIn;
using UnityEngine;

public abstract class WMG_Graph_Manager : MonoBehaviour
{
    string m_drawn;

    /// <summary>What the graph shows now, in one line.</summary>
    protected abstract string Describe();

    protected void Draw()
    {
        string now = "graph " + name + ": " + Describe();
        if (now == m_drawn)
            return;
        m_drawn = now;
        Kept.Keep("graph", now);
    }

    protected static string Number(float value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }
}

public class WMG_Axis : MonoBehaviour
{
    public string AxisTitleString { get; set; } = string.Empty;
    public float AxisMaxValue { get; set; } = 100f;
    public int AxisNumTicks { get; set; } = 5;
    public int AxisLabelSkipInterval { get; set; }
}

public class WMG_Series : MonoBehaviour
{
    public WMG_List<Vector2> pointValues = new WMG_List<Vector2>();
}

public class WMG_Axis_Graph : WMG_Graph_Manager
{
    public List<GameObject> lineSeries = new List<GameObject>();
    public WMG_Axis xAxis;
    public WMG_Axis yAxis;

    void Awake()
    {
        // The axes are children of the graph, as in Graph Maker's prefab.
        if (xAxis == null)
            xAxis = Child("xAxis").AddComponent<WMG_Axis>();
        if (yAxis == null)
            yAxis = Child("yAxis").AddComponent<WMG_Axis>();
    }

    void Update()
    {
        Draw();
    }

    public void Init()
    {
        Draw();
    }

    /// <summary>Adds a line series as a child object, kept in lineSeries.</summary>
    public WMG_Series addSeries()
    {
        GameObject go = Child("Series" + (lineSeries.Count + 1));
        lineSeries.Add(go);
        return go.AddComponent<WMG_Series>();
    }

    GameObject Child(string childName)
    {
        GameObject go = new GameObject(childName);
        go.transform.SetParent(transform);
        return go;
    }

    protected override string Describe()
    {
        StringBuilder text = new StringBuilder();
        for (int i = 0; i < lineSeries.Count; i++)
        {
            text.Append("series ").Append(i + 1).Append(':');
            WMG_List<Vector2> points = lineSeries[i].GetComponent<WMG_Series>().pointValues;
            for (int p = 0; p < points.Count; p++)
                text.Append(" (").Append(Number(points[p].x)).Append(',').Append(Number(points[p].y)).Append(')');
            text.Append("; ");
        }
        text.Append("x axis \"").Append(xAxis.AxisTitleString).Append("\" max ").Append(Number(xAxis.AxisMaxValue));
        text.Append("; y axis \"").Append(yAxis.AxisTitleString).Append("\" max ").Append(Number(yAxis.AxisMaxValue));
        return text.ToString();
    }
}

public class WMG_Pie_Graph : WMG_Graph_Manager
{
    public WMG_List<float> sliceValues = new WMG_List<float>();

    void Update()
    {
        Draw();
    }

    public void Init()
    {
        Draw();
    }

    protected override string Describe()
    {
        StringBuilder text = new StringBuilder("slices");
        for (int i = 0; i < sliceValues.Count; i++)
            text.Append(' ').Append(Number(sliceValues[i]));
        return text.ToString();
    }
}
