/*
 * Admin graph of daily lead activity: VR experiences when graphType is "vr_activity", brochures
 * sent otherwise. ViewWillAppear creates one choice button per non-kmi vehicle and labels for the
 * last twelve months, oldest first. ViewDidAppear builds the graph and selects the latest month.
 * SetMonth reloads every series for the chosen month, while SetData adds or removes one model's
 * series. Both fetch per-day counts from adminData for the first to last day of the month and pad
 * them to 31 points.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using LordaRia.UINavigation;

public class Graph : UIManagerPanel 
{
	public GraphMakerHelper graphMakerHelper;

	public ScrollRect monthScroller;
	public Text header;

	public Transform flowLayout;
	public Transform horzontalLayout;
	public GameObject modelChoicePrefab;
	public GameObject monthChoicePrefab;
	/// <summary>
	/// Indexed by month number minus one.
	/// </summary>
	public string[] monthNames = { "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };
	/// <summary>
	/// months[k] holds the calendar month of the k-th label, so index 11 is the current month.
	/// </summary>
	public List<int> months = new List<int>();
	public int currentMonth;
	public int currentYear;
	public int daysInMonth;
	public string graphType;

	/// <summary>
	/// Must be called before the panel appears, because the header and the data queries read
	/// graphType.
	/// </summary>
	public void SetType(string type)
	{
		graphType = type;
	}

	public override void ViewWillAppear(bool fromBackButton)
	{
		months = new List<int> ();

		graphMakerHelper.DestroyGraph ();

		if (graphType == "vr_activity") {
			header.text = "VR EXPERIENCES TAKEN:\nSELECT MODELS (3 MAX)";
		} else {
			header.text = "DIGITAL BROCHURES SENT:\nSELECT MODELS (3 MAX)";
		}

		foreach(Transform t in flowLayout)
		{
			Destroy(t.gameObject);
		}

		foreach(Transform t in horzontalLayout)
		{
			Destroy(t.gameObject);
		}

		foreach (VehicleModel vehicle in Data.INSTANCE.vehicles)
		{
			if (vehicle.kmi)
				continue;
			ModelChoiceBtn modelChoiceBtn = Instantiate (modelChoicePrefab, flowLayout).GetComponent<ModelChoiceBtn>();
			modelChoiceBtn.label.text = vehicle.name;
			modelChoiceBtn.model_identifier = vehicle.model_identifier;
		}

		// i runs from -11 to 0. If the current month is March, the labels run APR through MAR and
		// months holds 4 to 12, then 1, 2, 3.
		for (int i = -11; i <= 0; i++)
		{
			
			Text btn = Instantiate(monthChoicePrefab, horzontalLayout).GetComponent<Text>();

			months.Add (DateTime.Now.AddMonths(i).Month);
			btn.text = monthNames[DateTime.Now.AddMonths(i).Month - 1];
		}

		// The scroller stays hidden until ViewDidAppear scrolls it to the right end, so the jump
		// is not visible.
		monthScroller.GetComponent<CanvasGroup> ().alpha = 0;
	}

	public override void ViewDidAppear(bool fromBackButton)
	{
		graphMakerHelper.BuildGraph ();
		SetMonth (11);

		monthScroller.horizontalNormalizedPosition = 1.0f;

		monthScroller.GetComponent<CanvasGroup> ().alpha = 1;
	}

	public override void ViewWillDisappear()
	{
		foreach(Transform t in horzontalLayout)
		{
			Destroy(t.gameObject);
		}

		// Dropping the series means model selections do not carry over to the next visit.
		graphMakerHelper.seriesData = new List<GraphMakerHelper.series_data_t>();
	}

	public void SetMonth(int index)
	{
		currentMonth = months[index];
		currentYear = DateTime.Now.Year;
		// A month number later than the current month must belong to last year; in March, months 4
		// to 12 use the previous year.
		if (currentMonth > DateTime.Now.Month) {
			currentYear -= 1;
		}

		daysInMonth = DateTime.DaysInMonth(currentYear, currentMonth);

		for(int j = 0; j < graphMakerHelper.seriesData.Count; j++)
		{
			// Date strings are built without zero padding, so month 3 gives year + "-3-01" through
			// year + "-3-31".
			Dictionary<int, int> d = Data.INSTANCE.adminData.GetLeadActivity(graphType, graphMakerHelper.seriesData[j].model_identifier, currentYear + "-" + currentMonth + "-01", currentYear + "-" + currentMonth + "-" + daysInMonth);
			{
				List<Vector2> data = new List<Vector2> ();
				// Always 31 points with zeros for missing days; the x axis maximum is set to
				// daysInMonth below.
				for (int i = 1; i <= 31; i++) {
					if (d.ContainsKey (i)) {
						data.Add (new Vector2 (i, d [i]));
					} else {
						data.Add (new Vector2 (i, 0));
					}
				}

				// A new value is stored at index j, keeping the name, identifier and colour and
				// swapping in the fresh data.
				graphMakerHelper.seriesData [j] = new GraphMakerHelper.series_data_t () {
					name = graphMakerHelper.seriesData [j].name,
					model_identifier = graphMakerHelper.seriesData [j].model_identifier,
					color = graphMakerHelper.seriesData [j].color,
					data = data
				};
			}
		}

		graphMakerHelper.graph.xAxis.AxisMaxValue = daysInMonth;
		graphMakerHelper.UpdateGraph();
	}

	/// <summary>
	/// Toggles one model's series. If no series has the identifier, the first slot with an empty
	/// name receives it with the first palette colour not yet used, and that colour is returned. If
	/// a series exists, its slot is reset to empty data and white is returned. When every slot is
	/// named, nothing is added and white is returned.
	/// </summary>
	public Color? SetData(string label, string model_identifier)
	{
		Color ret = Color.white;
		var modelSeries =  graphMakerHelper.seriesData.Where (d => d.model_identifier == model_identifier);
		if (modelSeries.Count () == 0)
		{
			int index = 0;
			foreach (GraphMakerHelper.series_data_t sd in graphMakerHelper.seriesData)
			{
				if (sd.name == string.Empty)
				{
					break;
				}
				index++;	
			}

			if (index < graphMakerHelper.seriesData.Count)
			{
				IEnumerable<Color> usedColours = from series in graphMakerHelper.seriesData where graphMakerHelper.colours.Contains (series.color) select series.color;	
				// FirstOrDefault gives the default Color when every palette colour is already in
				// use.
				Color offColour = (from color in graphMakerHelper.colours where !usedColours.Contains (color) select color).FirstOrDefault ();

				Dictionary<int, int> d = Data.INSTANCE.adminData.GetLeadActivity(graphType, model_identifier, currentYear + "-" + currentMonth + "-01", currentYear + "-" + currentMonth + "-" + daysInMonth);	
				List<Vector2> data = new List<Vector2> ();
				for (int i = 1; i <= 31; i++) {
					if (d.ContainsKey (i)) {
						data.Add (new Vector2 (i, d [i]));
					} else {
						data.Add (new Vector2 (i, 0));
					}
				}

				graphMakerHelper.seriesData [index] = new GraphMakerHelper.series_data_t () 
				{
					name = label,
					model_identifier = model_identifier,
					color = offColour,
					data = data
				};

				ret = offColour;
			}
		}
		else
		{
			GraphMakerHelper.series_data_t data = modelSeries.First();
			int index = 0;
			foreach (GraphMakerHelper.series_data_t sd in graphMakerHelper.seriesData)
			{
				if (sd.Equals (data))
				{
					break;
				}
				index++;	
			}

			// The freed slot gets an empty name and identifier, so the free-slot search above can
			// reuse it.
			graphMakerHelper.seriesData [index] = GraphMakerHelper.EmptyData(daysInMonth, string.Empty, string.Empty);
		}

		graphMakerHelper.graph.xAxis.AxisMaxValue = daysInMonth;
		graphMakerHelper.UpdateGraph();

		return ret;
	}
}
