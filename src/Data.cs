/*
 * Acts as the scene-wide hub that authenticates the device, fetches or restores app content, and
 * drives the loading screen until the home panel can open. Start chooses between the login panel
 * and GetUser. GetUser registers the device, or loads the saved user when offline, and then
 * requests app data. That callback parses and saves the data, then starts the background, brochure
 * and vehicle-image downloads. Those downloads set shared flags that Update polls each frame,
 * together with the importer's batch progress, to open Home and prune old files once. A 401 reply
 * either re-authenticates and retries or logs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using BCrypt.Net;
using System.IO;
using LordaRia.UINavigation;
using System.Linq;
using TMPro;

public class Data : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake; SetupPanels and other scripts reach the live component through it.
	/// </summary>
	public static Data INSTANCE;

  public const string BASE_URL = "https://cms.example";
  public const string AUTH = "/oauth/token";
  public const string APP_DATA = "/api/v2/app-data";
  public const string REGISTER = "/api/user/register-device";
  public const string ANALYTICS = "/api/analytics";
  public const string FORGOT_PASSWORD = "/api/password/email";
  public const string PASSCODE_RESET = "/api/passcode/reset";
  public const string SUBMIT_URL_ENCRYPTED = "https://data-portal.example/api/app_api/?action=register_user";

  [Header("Settings")]
  public Sprite inputBox;
	public Sprite inputBoxAlert;
  public Color defualtInputColor;
	public Image progressBar;
	public Text progressLabel;
	public Text percentLabel;

  [Header("Data")]
	public UserModel user;
	public AdminModel adminData;
	public AppSettingsModel app_settings;
	public CustomerModel currentCustomer;
  public VehicleModel currentModel;
  public List<VehicleModel> vehicles;
  public List<PostcodeModel> postcode_locations;
  public List<DealerModel> dealers;

	[Header("Stat")]
	public string downloadError;
	public bool backgroundsDownloaded;
	public bool vehicleImagesDownloaded;
	public bool brochuresDownload;
	public bool downloadComplete;
	/// <summary>
	/// Kept in PlayerPrefs as DateTime.ToString text and parsed back on every read. With no saved
	/// key it returns 1 Jan 1970, which makes Start treat the token as expired.
	/// </summary>
	public static DateTime lastAuth { 
		get
		{
			if (PlayerPrefs.HasKey("last_auth"))
				return DateTime.Parse(PlayerPrefs.GetString("last_auth"));
			else
				return new DateTime(1970,1,1);
		}
		set
		{
			PlayerPrefs.SetString("last_auth", value.ToString());
		}
	}

	[Header("Panels")]
	public Home home;
	public ModelSelect modelSelect;

	[Header("CMS Text")]
	public string opt_in_policy;
	public string kmi_policy;
	public TextMeshProUGUI privacyPolicy;
	public TextMeshProUGUI disclaimer;

	#region Pre-Laps
	void Awake()
  {
    INSTANCE = this;
    Screen.sleepTimeout = SleepTimeout.NeverSleep;
  }

  IEnumerator Start()
  {
    // TimeSpan.Days counts whole days, so an age of 30 days 23 hours keeps the token, while 31
    // days gives Days = 31 > 30 and clears it.
    if ((DateTime.UtcNow - lastAuth).Days > 30)
    {
      OAuthConfig.accessToken = null;
    }

		// Start is a coroutine so it can yield this short delay before navigating to Login.
		if (string.IsNullOrEmpty(OAuthConfig.accessToken))
		{
			yield return new WaitForSeconds(0.5f);
			LordaRia.UINavigation.UIManager.INSTANCE.PerformSegueWithIdentifier("Login");
		}
		else
		{
			GetUser();
		}
  }

	void Update()
	{
		PushNotifications.SetBadgeNumber(DataQue.instance.que.Count);
		// This block runs until downloadComplete is set, which only the Home segue below does, so
		// the segue and CleanOldFiles fire once for each GetUser call that resets the flag.
		if (!downloadComplete && DataImporter.instance != null)
		{
			if (DataImporter.instance.isBatching)
			{
				progressBar.transform.parent.gameObject.SetActive(true);
				// Each frame the bar moves a deltaTime share of the way to the batch progress.
				progressBar.fillAmount = Mathf.Lerp(progressBar.fillAmount, DataImporter.instance.batchProgress, Time.deltaTime);
				percentLabel.text = (DataImporter.instance.batchProgress * 100).ToString("F0") + "%";
			}
			else
			{
				progressBar.transform.parent.gameObject.SetActive(false);
				// Home opens once no batch is running, the backgrounds are done and a user is
				// loaded; vehicle images and brochures are not waited for.
				if (backgroundsDownloaded && user != null)
				{
					LordaRia.UINavigation.UIManager.INSTANCE.PerformSegueWithIdentifier("Home");
					downloadComplete = true;
					CleanOldFiles();
				}
			}
		}
	}
	#endregion

	#region Data Retrival

	/// <summary>
	/// Callback for the app-data request made by GetUser. On success it fills the content fields
	/// from the data object, persists them and starts the follow-on downloads. A 401 here logs out
	/// instead of re-authenticating as GetUser and GetAdminData do.
	/// </summary>
	public void AppDataCallback(string jsonString, string error)
	{
		if (error == null)
		{
			var json = new JSONObject(jsonString);
			vehicles = VehicleModel.CreateModel(json["data"]["vehicles"]);
			postcode_locations = PostcodeModel.CreateModel(json["data"]["postcode_locations"]);
			dealers = DealerModel.CreateModel(json["data"]["dealers"]);
			app_settings = AppSettingsModel.CreateModel(json["data"]["app_settings"]);

			// Saved before the downloads start, so LoadDataFromDisk can restore the same content
			// on a later offline start.
			SaveDataToDisk();

			progressLabel.text = "Fetching content...";

			DownloadBackGrounds();
			// SetupPanels reads both app_settings and user, and both are set by this point.
			SetupPanels();
			DownloadAndUnzip(false);
			DownloadVehicleImages();
		}
		else if (error.Contains("401 Unauthorized"))
		{
			LogOut();
		}
		else 
		{
			ApiCallFailed(error);
		}
	}

	/// <summary>
	/// Collects every remote URL the current content still references and hands the list to the
	/// importer, which drops cached files not on it. Empty image and VR entries are skipped, but
	/// brochures_url is added as is.
	/// </summary>
	public void CleanOldFiles()
	{
		var keepFiles = new List<string>();

		foreach (var vehicle in vehicles)
		{
			if (!String.IsNullOrEmpty(vehicle.listing_image))
				keepFiles.Add(vehicle.listing_image);
		}

		foreach (var item in app_settings.homescreen.background_images)
		{
			if (!String.IsNullOrEmpty(item))
				keepFiles.Add(item);
		}

		keepFiles.Add(app_settings.brochures_url);

		foreach (var vehicle in vehicles)
		{
			if (!String.IsNullOrEmpty(vehicle.vr_experience))
				keepFiles.Add(vehicle.vr_experience);
		}

		DataImporter.instance.CleanUpOldWithKeepFiles(keepFiles);
	}

	/// <summary>
	/// Each object is written under a fixed name, and LoadDataFromDisk checks for those same names
	/// in persistentDataPath.
	/// </summary>
	public void SaveDataToDisk()
	{
		ObjectSerialisation.SaveObjectToDisk<List<VehicleModel>>(vehicles, "vehicles");
		ObjectSerialisation.SaveObjectToDisk<List<PostcodeModel>>(postcode_locations, "postcode_locations");
		ObjectSerialisation.SaveObjectToDisk<List<DealerModel>>(dealers, "dealers");
		ObjectSerialisation.SaveObjectToDisk<AppSettingsModel>(app_settings, "app_settings");
	}

	public void LoadDataFromDisk()
	{
		// All four files must exist. A partial cache is handled like no cache and ends in the exit
		// warning.
		if (File.Exists(Application.persistentDataPath + "/vehicles") &&
			File.Exists(Application.persistentDataPath + "/postcode_locations") &&
			File.Exists(Application.persistentDataPath + "/dealers") &&
			File.Exists(Application.persistentDataPath + "/app_settings"))
		{
			vehicles = ObjectSerialisation.LoadObjectFromDisk<List<VehicleModel>>("vehicles");
			postcode_locations = ObjectSerialisation.LoadObjectFromDisk<List<PostcodeModel>>("postcode_locations");
			dealers = ObjectSerialisation.LoadObjectFromDisk<List<DealerModel>>("dealers");
			app_settings = ObjectSerialisation.LoadObjectFromDisk<AppSettingsModel>("app_settings");
			// The policy texts come from app_settings here too, so capture works after an offline start.
			SetupPanels();

			DownloadVehicleImages();
			DownloadBackGrounds();
			// Brochures are not fetched offline; the flag is set directly and relies on whatever
			// an earlier unzip left in persistentDataPath.
			brochuresDownload = true;

			progressLabel.text = "Fetching content...";
		}
		else
		{
			LordaRia.UINavigation.UIManager.INSTANCE.ShowWarning(
			  "ERROR",
			  "Initial download requires internet connection",
			  "EXIT",
			  null,
			  (string btnString) =>
			  {
					Application.Quit();
			  }
			);
		}
	}

	/// <summary>
	/// Fetches the brochure archive through the importer and extracts it into persistentDataPath,
	/// where ShowBrochure looks for pages. brochuresDownload is set only if the downloaded file
	/// exists locally.
	/// </summary>
	public void DownloadAndUnzip(bool forceDownload = false)
  {
		DataImporter.GetFileFromUrl(app_settings.brochures_url, (FileDownload data) =>
		{
			if (File.Exists(data.localPath))
			{
				Debug.Log("Unzipping: " + data.localPath);
				ZipUtil.Unzip(data.localPath, Application.persistentDataPath);
				brochuresDownload = true;
			}
		});
  }

  /// <summary>
  /// pathExt is relative to persistentDataPath. Android and the macOS editor pass the raw path to
  /// the OS, and other platforms open a file URL in the in-app browser. When the file is missing,
  /// the warning offers a re-download and pops itself whichever button is pressed.
  /// </summary>
  public void ShowBrochure(string pathExt)
  {
    if (File.Exists(Application.persistentDataPath + "/" + pathExt))
    {
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.OSXEditor)
			{
				Application.OpenURL(Application.persistentDataPath + "/" + pathExt);
			}
			else
			{
				InAppBrowser.OpenURL("file:///" + Application.persistentDataPath + "/" + pathExt);
			}
    }
    else
    {
      Debug.LogError(("Cannot find webpage: " + Application.persistentDataPath + "/" + pathExt));
      LordaRia.UINavigation.UIManager.INSTANCE.ShowWarning(
        "ERROR",
        "Brochure has not been downloaded",
        "Download",
        "Cancel",
        (string btnString) =>
        {
          if (btnString == "Download")
          {
            DownloadAndUnzip(true);
          }

          LordaRia.UINavigation.UIManager.INSTANCE.PopPanelFromStack();
        }
      );
    }
  }

  void DownloadBackGrounds()
  {
		// Every callback captures i and counts completed downloads, failed or not. With 3 URLs,
		// the third callback makes Count() equal i and sets the flag.
		int i = 0;
    foreach (var url in app_settings.homescreen.background_images)
    {
      DataImporter.GetFileFromUrl(url, (FileDownload data) => 
			{
				// downloadError holds only the most recent callback's error.
				downloadError = data.error;
				// A texture is added even for a failed download. LoadImage replaces the 1024x1024
				// starting size with the decoded image's size.
				home.backgroundImages.Add(new Texture2D(1024, 1024));
				home.backgroundImages.Last().LoadImage(data.bytes);
				i++;

				if (app_settings.homescreen.background_images.Count() == i)
				{
					backgroundsDownloaded = true;
				}
			});
    }

		// With no images no callback would ever fire, so the flag is set here directly.
		if (app_settings.homescreen.background_images.Count() == 0)
		{
			backgroundsDownloaded = true;
		}
  }

  /// <summary>
  /// Uses the same counting as DownloadBackGrounds, but only vehicles with a listing_image are
  /// requested and counted. BuildModelsList runs once all of them have answered; if no vehicle has
  /// an image, neither the flag nor the list build happens here.
  /// </summary>
  void DownloadVehicleImages()
  {
		int i = 0;
		foreach (var vehicle in vehicles)
    {
			if (!String.IsNullOrEmpty(vehicle.listing_image))
			{
				DataImporter.GetFileFromUrl(vehicle.listing_image, (FileDownload data) =>
				{
					downloadError = data.error;
					i++;

					// The target is recounted from the current vehicles list on each callback.
					if (vehicles.Count(v => !String.IsNullOrEmpty(v.listing_image)) == i)
					{
						vehicleImagesDownloaded = true;
						modelSelect.BuildModelsList();
					}
				});
			}
    }
  }

	/// <summary>
	/// Looks up four copy blocks by name; FirstOrDefault leaves opt_in_policy or kmi_policy null
	/// when no block has that name. The privacy and disclaimer texts have &lt;DEALER&gt; replaced
	/// with the user's name, so user must be loaded first.
	/// </summary>
	void SetupPanels()
	{
		// Setup Policy CMS Texts
		opt_in_policy = INSTANCE.app_settings.copy_blocks.Where(copy => copy.name.Equals("opt_in_policy")).Select(copy => copy.copy).FirstOrDefault();
		kmi_policy = INSTANCE.app_settings.copy_blocks.Where(copy => copy.name.Equals("kmi_policy")).Select(copy => copy.copy).FirstOrDefault();
		var privacy = INSTANCE.app_settings.copy_blocks.Where(copy => copy.name.Equals("privacy_policy")).Select(copy => copy.copy).FirstOrDefault();
		var discl = INSTANCE.app_settings.copy_blocks.Where(copy => copy.name.Equals("disclaimer")).Select(copy => copy.copy).FirstOrDefault();

		privacyPolicy.text = privacy.Replace("<DEALER>", user.name);
		disclaimer.text = discl.Replace("<DEALER>", user.name);
	}
	
	/// <summary>
	/// When offline with a cached admin file, it loads that file and calls dataReady at once.
	/// Otherwise it requests analytics. A reply with a message field is shown as an error; any
	/// other reply refills adminData and saves it along with the fetch time. A 401 re-authenticates
	/// and calls this method again with the same callback.
	/// </summary>
	public void GetAdminData(Action dataReady)
	{
		if (DataImporter.isConnected == false && File.Exists(Application.persistentDataPath + "/admin"))
		{
			adminData = ObjectSerialisation.LoadObjectFromDisk<AdminModel>("admin");
			dataReady();
		}
		else
		{
			var headers = new Dictionary<string, string>() {
				{ "X-Requested-With", "XMLHttpRequest" },
				{ "Authorization", "Bearer " + OAuthConfig.accessToken }
			};

			DataImporter.GetJsonFromUrl(BASE_URL + ANALYTICS, (jsonString, error) =>
			{
				if (error == null)
				{
					var json = new JSONObject(jsonString);
					if (json.HasField("message"))
					{
						ApiCallFailed(json["message"].str);
					}
					else
					{
						adminData.CreateModel(json);
						ObjectSerialisation.SaveObjectToDisk<DateTime>(DateTime.UtcNow, "last_admin");
						ObjectSerialisation.SaveObjectToDisk<AdminModel>(adminData, "admin");
						dataReady();
					}
				}
				else if (error.Contains("401 Unauthorized"))
				{
					DataImporter.OAuth(BASE_URL + AUTH, true, () =>
					{
						GetAdminData(dataReady);
					},
					() =>
					{
						LogOut();
					},
					(_error) =>
					{
						ApiCallFailed(_error);
					});
				}
				else
				{
					ApiCallFailed(error);
				}
			}, headers);
		}
	}

	/// <summary>
	/// Resets the progress state so Update will open Home again, then either loads the cached user
	/// when offline or registers the device. Passing getContent as false refreshes only the user
	/// and skips the content loads.
	/// </summary>
	public void GetUser(bool getContent = true)
	{
		downloadComplete = false;
		vehicleImagesDownloaded = false;
		backgroundsDownloaded = false;
		progressBar.fillAmount = 0;
		progressLabel.text = "Fetching content...";

		if (DataImporter.isConnected == false)
		{
			if (File.Exists(Application.persistentDataPath + "/user"))
			{
				user = ObjectSerialisation.LoadObjectFromDisk<UserModel>("user");
				home.dealerName.text = INSTANCE.user.name;
				home.adminBtn.SetActive(!string.IsNullOrEmpty(INSTANCE.user.admin_pin));

				if (getContent)
					LoadDataFromDisk();
			}
			else
			{
				LordaRia.UINavigation.UIManager.INSTANCE.ShowWarning(
				  "ERROR",
				  "Initial download requires internet connection",
				  "EXIT",
				  null,
				  (string btnString) =>
				  {
						Application.Quit();
				  }
				);
			}
		}
		else
		{
			var headers = new Dictionary<string, string>() {
				{ "X-Requested-With", "XMLHttpRequest" },
				{ "Authorization", "Bearer " + OAuthConfig.accessToken }
			};

			var form = new WWWForm();
			// Any platform other than iPhone, editors included, is reported as android.
			form.AddField("platform", Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android");
			form.AddField("push_token", PushNotifications.INSTANCE.pushToken);
			form.AddField("model", SystemInfo.deviceModel);
			form.AddField("os", SystemInfo.operatingSystem);
			form.AddField("dui", SystemInfo.deviceUniqueIdentifier);

			DataImporter.PostFormToUrl(BASE_URL + REGISTER, form, (jsonString, error) =>
			{
				if (error == null)
				{
					var json = new JSONObject(jsonString);
					// Recording this time is what stops Start from clearing the token for the next
					// 30 days.
					Data.lastAuth = DateTime.UtcNow;

					user = UserModel.CreateModel(json["data"]);
					home.dealerName.text = INSTANCE.user.name;
					home.adminBtn.SetActive(!string.IsNullOrEmpty(INSTANCE.user.admin_pin));

					ObjectSerialisation.SaveObjectToDisk<UserModel>(user, "user");

					if (getContent)
						DataImporter.GetJsonFromUrl(BASE_URL + APP_DATA, AppDataCallback, headers);
				}
				else if (error.Contains("401 Unauthorized"))
				{
					// The three actions passed here retry GetUser with the same getContent, log
					// out, or show the error.
					DataImporter.OAuth(BASE_URL + AUTH, true, () =>
					{
						GetUser(getContent);
					},
					() => 
					{
						LogOut();
					},
					(_error) =>
					{
						ApiCallFailed(_error);
					});
				}
				else
				{
					ApiCallFailed(error);
				}
			}, headers);
		}
	}

	public void ForgotBtn(string email)
	{
		var headers = new Dictionary<string, string>() {
				{ "X-Requested-With", "XMLHttpRequest" },
				{ "Authorization", "Bearer " + OAuthConfig.accessToken }
			};

		var form = new WWWForm();
		form.AddField("email", email);

		DataImporter.PostFormToUrl(BASE_URL + FORGOT_PASSWORD, form, (json, errors) =>
		{
			// Confirms only an accepted request; otherwise the error is shown.
			ApiCallFailed(errors == null ? "Password reset requested" : errors);
		}, headers);
	}

	/// <summary>
	/// Used for confirmations as well, as ForgotBtn shows. Dismissing the warning clears
	/// downloadError and pops the warning panel.
	/// </summary>
	public void ApiCallFailed(string error)
	{
		LordaRia.UINavigation.UIManager.INSTANCE.ShowWarning(
      "ERROR",
      error,
      "OKAY",
      null,
      (string btnString) =>
      {
				this.downloadError = null;
				LordaRia.UINavigation.UIManager.INSTANCE.PopPanelFromStack();
      }
		);
	}

	public void LogOut()
  {
    // This also deletes last_auth, so a later Start reads 1970 and clears the token.
    PlayerPrefs.DeleteAll();

    // PopToRoot runs only when panels sit above the root.
    if (UIManager.INSTANCE.stack.Count > 1)
    {
      LordaRia.UINavigation.UIManager.INSTANCE.PopToRoot();
    }

		LordaRia.UINavigation.UIManager.INSTANCE.PerformSegueWithIdentifier("Login");
  }

	public void ContactUsBtn()
	{
		// Opens the device's mail handler through a mailto URI built from
		// app_settings.contact_email.
		Application.OpenURL("mailto:" +Data.INSTANCE.app_settings.contact_email);
	}
	#endregion
}
