/*
 * Serializable models for app settings and dealer analytics. AppSettingsModel and its nested types
 * are filled by JsonUtility from the app_settings JSON. AdminModel flattens an analytics tree of
 * dates, models and per-user entries into two lists. Its query methods filter those lists by an
 * inclusive date range and an optional model, then group the results by day of month or by user.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BCrypt.Net;
using LordaRia.UINavigation;
using TMPro;
using System.Linq;

[Serializable]
public class ActivityModel
{
  public string model_identifier;
	public long vr_views;
	public long brochure_requests;
	public DateTime date;
}

[Serializable]
public class AdminModel
{
	/// <summary>
	/// Both lists are initialised, so a new AdminModel answers every query with empty results
	/// rather than failing.
	/// </summary>
	public List<UserActivityModel> user_activity = new List<UserActivityModel>();
	public List<ActivityModel> activitys = new List<ActivityModel>();

	public AdminModel()
	{
	}

	/// <summary>
	/// Clears both lists, then for each date and each model under it adds one ActivityModel plus
	/// one UserActivityModel per user entry. Dates go through DateTime.Parse, and a missing
	/// model_identifier becomes an empty string.
	/// </summary>
	public void CreateModel(JSONObject json)
	{
		user_activity = new List<UserActivityModel>();
		activitys = new List<ActivityModel>();
		foreach (var date in json["dates"].list)
		{
			foreach (var model in date["models"].list)
			{
				foreach (var user in model["user_activity"].list)
				{
					user_activity.Add(new UserActivityModel()
					{
						model_identifier = model["model_identifier"] == null ? string.Empty : model["model_identifier"].str,
						date = DateTime.Parse(date["date"].str),
						name = user["name"].str,
						unique_id = user["unique_id"].str,
						brochure_views = user["brochure_views"].i
					});
				}

				activitys.Add(new ActivityModel
				{
				  model_identifier = model["model_identifier"] == null ? string.Empty : model["model_identifier"].str,
				  date = DateTime.Parse(date["date"].str),
					vr_views = model["vr_views"].i,
					brochure_requests = model["brochure_requests"].i
				});
			}
		}
	}

	/// <summary>
	/// Totals the per-day values for all models, from 30 days before today's midnight up to today's
	/// midnight.
	/// </summary>
	public int GetActivityCountLast30(string type)
	{
		return Data.INSTANCE.adminData.GetLeadActivity(type, null, DateTime.Now.Date.AddDays(-30).ToString(), DateTime.Now.Date.ToString()).Sum(a => a.Value);
	}

	public List<KeyValuePair<string, int>> GetMostActiveLeadsLast30()
	{
		// Returns the top five users by brochure views over the same 30-day window, across all
		// models.
		return Data.INSTANCE.adminData.GetMostActiveLeads(null, DateTime.Now.Date.AddDays(-30).Date.ToString(), DateTime.Now.Date.ToString(), 5);
	}

	public Dictionary<int,int> GetLeadActivity(string activityType, string model_identifier, string startDate, string endDate)
	{
		// Activity grouped by Day in Month
		return activitys
        .Where(activity => activity.date >= DateTime.Parse(startDate) && activity.date <= DateTime.Parse(endDate) && (model_identifier != null ? activity.model_identifier.Equals(model_identifier) : true))
        .GroupBy(activity => activity.date.Day, activity => activity)
        .OrderBy(leadGroup => leadGroup.Key)
        .Select(leadGroup => new KeyValuePair<int,int>(leadGroup.Key, activityType == "vr_activity" ?  (int)leadGroup.Sum(a => a.vr_views) : (int)leadGroup.Sum(a => a.brochure_requests))).ToDictionary(k => k.Key, v => v.Value);
	}

	/// <summary>
	/// Groups entries by unique_id, orders the groups by total brochure_views descending with
	/// unique_id breaking ties, labels each group with its first entry's name and keeps the first
	/// limit groups. For example, A with 2 + 3 views and B with 5 tie at 5, so A comes first.
	/// </summary>
	public List<KeyValuePair<string,int>> GetMostActiveLeads(string model_identifier, string startDate, string endDate, int limit = 100)
	{
		return user_activity.Where(user => user.date >= DateTime.Parse(startDate) && user.date <= DateTime.Parse(endDate) && (model_identifier != null ? user.model_identifier.Equals(model_identifier) : true))
			.GroupBy(user => user.unique_id,   user => user)
			.OrderByDescending(userGroup => userGroup.Sum(u => u.brochure_views))
			.ThenBy(userGroup => userGroup.Key)
			.Select(userGroup => new KeyValuePair<string,int>(userGroup.Select(u => u.name).First(), (int)userGroup.Sum(u => u.brochure_views)))
			.Take(limit).ToList();
	}
}

[Serializable]
public class AppSettingsModel
{
  public HomeScreenModel homescreen;
  public FAQCatagoryModel[] faq_categories;
  public CopyModel[] copy_blocks;
  public PreviousVehicleModel[] makes_and_models;
  public string brochures_url;
  public string contact_email;

	public AppSettingsModel() { }
	/// <summary>
	/// JsonUtility maps by field name, so these field names must match the JSON keys.
	/// </summary>
	public static AppSettingsModel CreateModel(JSONObject json)
    {
        return JsonUtility.FromJson<AppSettingsModel>(json.ToString());
    }
}

[Serializable]
public class HomeScreenModel
{
  public string[] background_images;
}

[Serializable]
public class FAQCatagoryModel
{
  public string title;
  public FAQModel[] faqs;
}

[Serializable]
public class FAQModel
{
  public string question;
  public string answer;
}

[Serializable]
public class CopyModel
{
  public string name;
  public string copy;
}

[Serializable]
public class PreviousVehicleModel
{
  public string make;
  public string[] models;
}
