// Stand-in for the Graph Maker plugin (WMG_*): keeps the series' values and makes one point object
// per value, each with two Images. Nothing is drawn; ShowTooltip lets the host point at a node.
// Not the plugin's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class WMG_Node : MonoBehaviour { }

public class WMG_Axis
{
    public float AxisMaxValue;
}

public class WMG_Graph_Tooltip
{
    public delegate string TooltipLabeler(WMG_Series aSeries, WMG_Node aNode);
    public TooltipLabeler tooltipLabeler;
}

public class WMG_List<T>
{
    public List<T> list = new List<T>();
    internal Action changed;

    public void SetList(IEnumerable<T> values)
    {
        list = values.ToList();
        changed?.Invoke();
    }
}

public class WMG_Series : MonoBehaviour
{
    public string seriesName;
    public WMG_List<Vector2> pointValues = new WMG_List<Vector2>();
    public float pointWidthHeight;
    public float lineScale;
    public Color lineColor;
    public Color pointColor;
    readonly List<GameObject> _points = new List<GameObject>();

    internal void Setup() { pointValues.changed = MakePoints; }

    void MakePoints()
    {
        while (_points.Count < pointValues.list.Count)
        {
            var point = new GameObject("Point" + _points.Count);
            point.transform.SetParent(transform);
            point.AddComponent<WMG_Node>();
            for (int i = 0; i < 2; i++)
            {
                var image = new GameObject("Image" + i);
                image.transform.SetParent(point.transform);
                image.AddComponent<Image>();
            }
            _points.Add(point);
        }
    }

    public List<GameObject> getPoints() { return _points.Take(pointValues.list.Count).ToList(); }
    public Vector2 getNodeValue(WMG_Node aNode) { return pointValues.list[_points.IndexOf(aNode.gameObject)]; }
}

public class WMG_Axis_Graph : MonoBehaviour
{
    public WMG_Axis xAxis = new WMG_Axis();
    public WMG_Axis yAxis = new WMG_Axis();
    public WMG_Graph_Tooltip theTooltip = new WMG_Graph_Tooltip();
    public List<WMG_Series> lineSeries = new List<WMG_Series>();

    public WMG_Series addSeries()
    {
        var go = new GameObject("Series" + lineSeries.Count);
        go.transform.SetParent(transform);
        WMG_Series series = go.AddComponent<WMG_Series>();
        series.Setup();
        lineSeries.Add(series);
        return series;
    }

    public void deleteSeries()
    {
        if (lineSeries.Count == 0)
            return;
        Destroy(lineSeries.Last().gameObject);
        lineSeries.RemoveAt(lineSeries.Count - 1);
    }

    /// <summary>The pointer resting on a node: prints and answers the tooltip's text.</summary>
    public string ShowTooltip(int seriesIndex, int pointIndex)
    {
        WMG_Series series = lineSeries[seriesIndex];
        string text = theTooltip.tooltipLabeler(series, series.getPoints()[pointIndex].GetComponent<WMG_Node>());
        Console.WriteLine("[Tooltip] " + text.Replace("\n", "\\n"));
        return text;
    }
}
