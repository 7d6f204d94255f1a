/*
 * Builds and runs the vehicle picker, which lists one row per vehicle and handles VR downloads.
 * BuildModelsList fills modelOptions, and CheckVRAvailable and OnGUI depend on that list having a
 * row for each vehicle. A VR experience counts as pending when its cached file is not on disk and
 * no download for its URL is active; CheckVRAvailable, DownloadAllTheVR and ModelClicked each
 * apply that same test. itemSelected is shared by DownloadAllTheVR and ModelClicked so that only
 * one of them acts per appearance, and only ViewWillAppear clears it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net.Mime;
using LordaRia.SystemIO;
using LordaRia.UINavigation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Model select.
/// </summary>
public class ModelSelect : UIManagerPanel
{
    public ModelListBtn               modelListBtnPrefab;
    public Transform                  modelContainer;
    public Text                       vrNumberLabel;
    public List<ModelListBtn>         modelOptions = new List<ModelListBtn>();

    /// <summary>
    /// Set by DownloadAllTheVR and ModelClicked to ignore further taps; it stays true after their
    /// dialogs close until ViewWillAppear runs again.
    /// </summary>
    public bool itemSelected = false;

    /// <summary>
    /// Makes the bulk-download prompt appear at most once for this panel instance, since
    /// ViewDidAppear clears it after the first prompt.
    /// </summary>
    public bool showWarning = true;

    public override void ViewWillAppear(bool fromBackButton)
    {
        // Clears the selection each time the panel opens; ModelSelected sets it again when a row
        // is chosen.
        Data.INSTANCE.currentModel = new VehicleModel();
        
        // When returning with the back button the fade is skipped, so the rows keep whatever alpha
        // they already have.
        if (!fromBackButton)
        {
            foreach (Transform child in modelContainer)
            {
                child.GetComponent<CanvasGroup>().alpha = 0f;
            }
            // The rows are hidden first and faded in after 0.15 s so they do not flash at full
            // opacity before ScrollFade runs.
            Invoke("ScrollFade", 0.15f);
        }

        itemSelected = false;
    }
    
    public override void ViewDidAppear(bool fromBackButton)
    {
        base.ViewDidAppear(fromBackButton);
        
        // CheckVRAvailable also refreshes vrNumberLabel, which DownloadAllTheVR then uses for the
        // count in its message.
        if (CheckVRAvailable() > 0 && showWarning)
        {
            DownloadAllTheVR(); 
            showWarning = false;
        }
    }

    void ScrollFade()
    {
        // Staggers the rows by 0.05 s each, so the first row starts at once and the fourth at 0.15
        // s.
        float delay = 0;
        foreach (Transform child in modelContainer) {
            StartCoroutine(FadeInCanvas(child.GetComponent<CanvasGroup>(), delay));
            delay += 0.05f;
        }
    }

    /// <summary>
    /// Fade in the specified canvas.
    /// </summary>
    /// <returns>The in canvas.</returns>
    /// <param name="canvas">Canvas.</param>
    IEnumerator FadeInCanvas(CanvasGroup canvas, float startDelay)
    {
        // Each step moves alpha toward 1 by a fraction of the remaining distance, and that
        // fraction grows with progress. The increment comes from the frame time when the loop
        // starts, so at a steady frame rate progress reaches 1 after about 0.4 s.
        yield return new WaitForSeconds(startDelay);

        float progress  = 0f;
        float increment = Time.deltaTime / 0.4f;
        while (progress < 1f)
        {
            canvas.alpha = Mathf.Lerp(canvas.alpha, 1f, progress);
            progress += increment;
            yield return new WaitForSeconds(Time.deltaTime);
        }
    }

    /// <summary>
    /// Builds the models list.
    /// </summary>
    public void BuildModelsList()
    {
        // Remove old
        foreach (Transform child in modelContainer)
        {
            // Destroy is deferred until the end of the frame, but modelOptions is cleared right
            // away, so lookups never see the old rows.
            Destroy(child.gameObject);
        }
        modelOptions.Clear();
        
        // Display models
        foreach (VehicleModel vehcile in Data.INSTANCE.vehicles)
        {
            ModelListBtn modelOption = Instantiate(modelListBtnPrefab, modelContainer);
            modelOption.vehicle = vehcile;
            
            modelOption.description.text = vehcile.name;

            Texture2D img;
            // Each row gets its own texture for the downloaded image to fill: the size of the
            // prefab sprite's texture if there is one, otherwise 1024x1024.
            if (modelOption.image.sprite == null)
            {
                img = new Texture2D(1024, 1024);
            }
            else
            {
                img = new Texture2D(modelOption.image.sprite.texture.width, modelOption.image.sprite.texture.height);
            }

            DataImporter.GetTextureFromUrl(vehcile.listing_image, img);
            modelOption.image.sprite = img.ToSprite();
            
            // The foreach variable is a fresh variable on each pass, so every button's lambda
            // keeps its own vehicle.
            modelOption.button.onClick.AddListener(() => ModelClicked(vehcile));
            // The VR badge is shown only for vehicles that have a VR URL; CheckVRAvailable later
            // dims it to 0.25 alpha while the file is still pending.
            modelOption.vrLogo.gameObject.SetActive(!string.IsNullOrEmpty(vehcile.vr_experience));
            modelOption.KMIlogo.gameObject.SetActive(vehcile.kmi);

            // The list was cleared above, so after a rebuild it holds only the rows on screen.
            modelOptions.Add(modelOption);
        }
    }
    
    /// <summary>
    /// Counts VR experiences that are neither cached on disk nor downloading, and sets each row's
    /// VR logo alpha. Every vehicle with a VR URL must have a row in modelOptions, because Find is
    /// used without checking for a missing row.
    /// </summary>
    public int CheckVRAvailable()
    {
        int count = 0;
        foreach (VehicleModel vehicle in Data.INSTANCE.vehicles)
        {
            if (!string.IsNullOrEmpty(vehicle.vr_experience))
            {
                // Check if file is on disk
                if (!DataImporter.instance.allFilesOnDisk.Contains(DataImporter.GetLocalCahcheFilePathForUrl(vehicle.vr_experience)) && DataImporter.instance.downloads.Find(d => d.url == vehicle.vr_experience) == null)
                {
                    count += 1;

                    modelOptions.Find(m => m.vehicle == vehicle).vrLogo.alpha = 0.25f;
                }
                else
                {
                    modelOptions.Find(m => m.vehicle == vehicle).vrLogo.alpha = 1f;
                }
            }
        }
        
        // Display the number of pending downloads
        if (count != 0)
        {
            // The label's grandparent is the badge container. It is shown with the count only when
            // at least one download is pending.
            vrNumberLabel.transform.parent.parent.gameObject.SetActive(true);
            vrNumberLabel.text = count.ToString();
        }
        else
        {
            vrNumberLabel.transform.parent.parent.gameObject.SetActive(false);
        }
        
        return count;
    }
    
    public void DownloadAllTheVR()
    {
        // Shares the itemSelected guard with ModelClicked, so once this prompt appears, row taps
        // are ignored until the panel reappears.
        if (itemSelected) { return; }
        itemSelected = true;
        
        // The URL list is built when the prompt opens, and the Download button uses that same
        // snapshot later.
        List<string> urlsToDownload = new List<string>();
        // The sizes are added as long, so several large files do not overflow the total.
        long total_download_size = 0;

        foreach (VehicleModel vehicle in Data.INSTANCE.vehicles)
        {
            if (!string.IsNullOrEmpty(vehicle.vr_experience))
            {
                // Check if file is on disk
                if (!DataImporter.instance.allFilesOnDisk.Contains(DataImporter.GetLocalCahcheFilePathForUrl(vehicle.vr_experience)) && DataImporter.instance.downloads.Find(d => d.url == vehicle.vr_experience) == null)
                {
                    urlsToDownload.Add(vehicle.vr_experience);

                    total_download_size += vehicle.vr_experience_file_size;
                }
            }
        }
        
        // Ask if the customer wants to download the model
        UIManager.INSTANCE.ShowWarning(string.Empty,
                                       vrNumberLabel.text + " VR experiences are available would you like to download them?\n\n" + FileSystem.DISPLAY_SIZE(total_download_size),
                                       "Download",
                                       "Later",
                                       (btnString) =>
                                       {
                                           // The dialog is closed before any download starts; when
                                           // Later is chosen, nothing else happens.
                                           UIManager.INSTANCE.PopPanelFromStack();
                                           
                                           if (btnString == "Download")
                                           {
                                               foreach (string url in urlsToDownload)
                                               {
                                                   DataImporter.GetFileFromUrl(url);
                                               }
                                           }
                                       });
    }

    /// <summary>
    /// Models the clicked.
    /// </summary>
    /// <param name="vehcile">Vehcile.</param>
    public void ModelClicked (VehicleModel vehcile)
    {
        // The guard is kept for both answers, so after Download the user stays on this panel with
        // taps ignored until it reappears.
        if (itemSelected) { return; }
        itemSelected = true;
        
        bool downloadAVailable = false;

        // This is the same pending test as CheckVRAvailable, but for one vehicle only.
        if (!string.IsNullOrEmpty(vehcile.vr_experience))
        {
            // Check if file is on disk
            if (!DataImporter.instance.allFilesOnDisk.Contains(DataImporter.GetLocalCahcheFilePathForUrl(vehcile.vr_experience)) && DataImporter.instance.downloads.Find(d => d.url == vehcile.vr_experience) == null)
            {
                downloadAVailable = true;
            }
        }
        
        // If download is available ask if the customer wants to download the model
        if (downloadAVailable)
        {
            UIManager.INSTANCE.ShowWarning(string.Empty,
                                           "VR content is available for this model would you like to download it?\n\n" + FileSystem.DISPLAY_SIZE(vehcile.vr_experience_file_size),
                                           "Download",
                                           "Later",
                                           (btnString) =>
                                           {
                                               UIManager.INSTANCE.PopPanelFromStack();
                                               
                                               if (btnString == "Download")
                                               {
                                                   DataImporter.GetFileFromUrl(vehcile.vr_experience);
                                               }
                                               else
                                               {
                                                   // Only Later continues to the model. Choosing
                                                   // Download starts the file and does not navigate.
                                                   ModelSelected(vehcile);
                                               }
                                           });
        }
        else
        {
            // No pending VR download exists, either because there is no VR URL or the file is
            // already cached or downloading, so selection happens at once.
            ModelSelected(vehcile);
        }
    }

    /// <summary>
    /// Models the selected.
    /// </summary>
    /// <param name="model">Model.</param>
    public void ModelSelected (VehicleModel model)
    {
        // Create new customer.
        string segueIdentifier = "ExperienceOptions";
        // A customer who has not been completed is replaced with a new one and sent to data
        // capture first; a completed customer goes straight to ExperienceOptions.
        if (!Data.INSTANCE.currentCustomer.isComplete)
        {
            CustomerModel.NewCustomer();
            
            segueIdentifier = "DataCapture1";
        }

        Data.INSTANCE.currentModel = model;
        // These four customerInfo flags are reset each time a model is chosen, so earlier answers
        // for this model do not carry over.
        Data.INSTANCE.currentModel.customerInfo.vr_taken = false;
        Data.INSTANCE.currentModel.customerInfo.book_testdrive = false;
        Data.INSTANCE.currentModel.customerInfo.email_send_digital_brochure = false;
        Data.INSTANCE.currentModel.customerInfo.sms_send_digital_brochure = false;
        
        UIManager.INSTANCE.PerformSegueWithIdentifier(segueIdentifier);
    }
    
    /// <summary>
    /// Runs on every GUI event. It shows each row's progress bar while a download for that row's VR
    /// URL is active, using the download's 0 to 1 progress, and hides the bar otherwise.
    /// </summary>
    public void OnGUI()
    {
        foreach (ModelListBtn modelBtn in modelOptions) {
            // Get file dowmload
            FileDownload download = DataImporter.instance.downloads.Find((FileDownload file) => { return modelBtn.vehicle.vr_experience == file.url; });
            if (download != null)
            {
                modelBtn.progress.transform.parent.gameObject.SetActive(true);
                modelBtn.progress.fillAmount = download.www.downloadProgress;
            }
            else
            {
                modelBtn.progress.transform.parent.gameObject.SetActive(false);
            }
        }

        // Recounting here keeps the badge number and logo alpha current as downloads finish or
        // start.
        CheckVRAvailable();
    }
}
