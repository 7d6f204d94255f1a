/*
 * Drives a WMG axis graph with seriesCountLimit series over days 1 to 31. BuildGraph must run
 * first: it creates the series with zero-filled data and hooks up the tooltip labeler. Callers
 * then replace seriesData entries and call UpdateGraph, which pushes names, points and line
 * colours and, one frame later, colours the point markers and sets the y maximum. DestroyGraph
 * deletes the series so that BuildGraph can run again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GraphMakerHelper : MonoBehaviour
{
    /// <summary>
    /// One series as supplied by callers; data holds (day, value) points, and EmptyData builds the
    /// zero baseline.
    /// </summary>
    [System.Serializable]
    public struct series_data_t
    {
        public string name;
        public string model_identifier;
        public Color color;

        public List<Vector2> data;
    }

    public WMG_Axis_Graph graph;
    public Transform seriesContainer;

    public List<Color> colours;
    public int seriesCountLimit = 3;

    public List<series_data_t> seriesData = new List<series_data_t>();
    private List<WMG_Series> _series = new List<WMG_Series>();

    public void BuildGraph()
    {
        seriesData = new List<series_data_t>();

        graph.xAxis.AxisMaxValue = 31;

        graph.theTooltip.tooltipLabeler = CustomTooltipLabeler;

        for (int i = 0; i < seriesCountLimit; i++)
        {
            seriesData.Add(EmptyData(31, string.Empty, string.Empty));
            _series.Add(graph.addSeries());
            _series[i].pointValues.SetList(seriesData[i].data);
            _series[i].pointWidthHeight = 150;
            _series[i].lineScale = 2;
        }
    }

    public void UpdateGraph()
    {
        for (int i = 0; i < seriesCountLimit; i++)
        {
            // Missing entries leave their series unchanged, so seriesData may hold fewer than
            // seriesCountLimit entries.
            if (seriesData.Count > i)
            {
                _series[i].seriesName = seriesData[i].name;
                _series[i].pointValues.SetList(seriesData[i].data);
                _series[i].lineColor = seriesData[i].color;
                //hide start end points
                _series[i].pointColor = Color.clear;
            }
        }

        StartCoroutine(SetColours());
    }

    IEnumerator SetColours()
    {
        // Yields one frame before reading getPoints, so the recolouring runs after the new values
        // have been set a frame earlier.
        yield return null;

        // The y axis never goes below 10, and values are truncated to int, so a peak of 12.7 sets
        // the maximum to 12.
        int heighestValue = 10;
        for (int i = 0; i < seriesCountLimit; i++)
        {
            if (seriesData.Count > i)
            {
                int j = 0;
                foreach (Vector2 data in seriesData[i].data)
                {
                    if (data.y > heighestValue)
                        heighestValue = (int) data.y;

                    // Zero-valued points get a clear marker, so only days with activity show a
                    // dot; the Count check skips points that getPoints does not return.
                    if (data.y == 0)
                    {
                        if (_series[i].getPoints().Count > j)
                            _series[i].getPoints()[j].GetComponentsInChildren<Image>()[1].color = Color.clear;
                    }
                    else
                    {
                        if (_series[i].getPoints().Count > j)
                            _series[i].getPoints()[j].GetComponentsInChildren<Image>()[1].color =
                                seriesData[i].color;
                    }

                    j++;
                }
            }
        }

        graph.yAxis.AxisMaxValue = heighestValue;
    }

    public static series_data_t EmptyData(int dataLength, string name, string model_identifier)
    {
        List<Vector2> points = new List<Vector2>();
        // Points run from x=1 to dataLength, so EmptyData(31, ...) gives days 1 to 31, each at
        // y=0.
        for (int i = 1; i <= dataLength; i++)
        {
            points.Add(new Vector2(i, 0));
        }

        series_data_t empty_data = new series_data_t();
        empty_data.name = name;
        empty_data.model_identifier = model_identifier;
        empty_data.color = new Color();
        empty_data.data = points;

        return empty_data;
    }

    public void DestroyGraph()
    {
        foreach (WMG_Series _s in _series)
        {
            // deleteSeries takes no argument, so the loop calls it once for each tracked series.
            graph.deleteSeries();
        }

        _series = new List<WMG_Series>();

        foreach (Transform child in seriesContainer)
            Destroy(child.gameObject);
    }

    string CustomTooltipLabeler(WMG_Series aSeries, WMG_Node aNode)
    {
        // Month names, the 1-based current month and graphType come from the parent Graph.
        // vr_activity labels the values as views and any other type labels them as brochures, in
        // the singular only when the value is exactly 1.
        Graph _g = GetComponentInParent<Graph>();

        string suffix = "th";
        string month = _g.monthNames[_g.currentMonth - 1];
        string yType = _g.graphType == "vr_activity"
            ? (aSeries.getNodeValue(aNode).y != 1 ? "Views" : "View")
            : (aSeries.getNodeValue(aNode).y != 1 ? "Brochures" : "Brochure");

        // Days 10 to 20 keep th; other days take st, nd or rd from their last digit. For example,
        // 22 gives 22nd, 11 gives 11th and 25 keeps th.
        if (aSeries.getNodeValue(aNode).x < 10 || aSeries.getNodeValue(aNode).x > 20)
        {
            switch (aSeries.getNodeValue(aNode).x.ToString().Last())
            {
                case '1':
                    suffix = "st";
                    break;
                case '2':
                    suffix = "nd";
                    break;
                case '3':
                    suffix = "rd";
                    break;
            }
        }

        // The tooltip has three lines: the series name, the count with its unit, and the day with
        // its suffix followed by the month name.
        return aSeries.seriesName + "\n" + aSeries.getNodeValue(aNode).y + " " + yType + "\n" + aSeries.getNodeValue(aNode).x + suffix + " " + month;
    }
}
