/*
 * Builds an admin summary each time the panel appears fresh rather than through the back button.
 * It shows the stored last-update time, rebuilds the lead list from adminData and fetches two
 * 30-day activity totals as targets. After 0.15 s the rows fade in one after another.
 * CountUpCounts then ticks both labels upward, using the label text itself as the running count,
 * until the targets are reached or five seconds pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LordaRia.UINavigation;

public class AdminDashboard : UIManagerPanel
{
    public Transform userContainer;

    public GameObject listNamePrefab;

    public Text brouchuerCountLabel;
    public Text vrCountLabel;
    /// <summary>
    /// Set in ViewWillAppear and read by CountUpCounts to stop the count five seconds later.
    /// </summary>
    public float startCountTime;

    public Text updateLabel;

    int _brouchureTargetCount = 0;
    int _vrTargetCount = 0;

	public override void ViewWillAppear(bool fromBackButton){
		if (!fromBackButton){

            brouchuerCountLabel.text = "0";
            vrCountLabel.text = "0";

            startCountTime = Time.time;

            updateLabel.text = "UPDATED: "+ObjectSerialisation.LoadObjectFromDisk<System.DateTime>("last_admin").UtcToDaylightSavings().ToString();

            // Destroy takes effect at the end of the frame, so the old rows are gone by the time
            // ScrollFade runs 0.15 s later, and only the new rows get faded.
            foreach (Transform child in userContainer)
            {
                Destroy(child.gameObject);
            }

            List<KeyValuePair<string, int>> activeLeads = Data.INSTANCE.adminData.GetMostActiveLeadsLast30();

            _brouchureTargetCount = Data.INSTANCE.adminData.GetActivityCountLast30("brochure_activity");
            _vrTargetCount = Data.INSTANCE.adminData.GetActivityCountLast30("vr_activity");


            foreach (KeyValuePair<string,int> val in activeLeads)
            {

                ListName view = GameObject.Instantiate(listNamePrefab,userContainer).GetComponent<ListName>();
                view.label.text = val.Key;
                // Rows start invisible, and the coroutines started by ScrollFade bring them up.
                view.GetComponent<CanvasGroup>().alpha = 0f;


            }

            Invoke("ScrollFade", 0.15f);
            // The repeat interval is the frame time at the moment of this call and stays fixed
            // after that; CountUpCounts cancels itself.
            InvokeRepeating("CountUpCounts",0.15f,Time.deltaTime);


		}
	}

    void ScrollFade()
    {
        float delay = 0f;
        foreach (Transform child in userContainer)
        {
            StartCoroutine(FadeInCanvas(child.GetComponent<CanvasGroup>(),delay));
            // Each row starts 0.05 s after the previous one, so the fifth row begins fading 0.2 s
            // after the first.
            delay += 0.05f;
        }
    }

    IEnumerator FadeInCanvas(CanvasGroup canvas, float startDelay)
    {
        yield return new WaitForSeconds(startDelay);

        float progress = 0;
        // The step is fixed from one frame's time: at 60 fps it is about 0.042, so the loop runs
        // about 24 times. Lerping from the current alpha makes the rise ease in rather than stay
        // linear.
        float increment = Time.deltaTime / 0.4f; 
        while (progress < 1)
        {
            canvas.alpha = Mathf.Lerp(canvas.alpha, 1, progress);
            progress += increment;
            yield return new WaitForSeconds(Time.deltaTime);
        }
        canvas.alpha = 1;
    }

    public void CountUpCounts()
    {
        bool brochureComplete = false;
        bool vrComplete = false;

        // The labels hold the running counts, so ViewWillAppear must first reset them to "0". With
        // targets 3 and 1 the labels go 1/1, 2/1, 3/1, and the fourth tick finds both equal and
        // cancels.
        int brochureCount = int.Parse(brouchuerCountLabel.text);
        int vrCount = int.Parse(vrCountLabel.text);

        if (brochureCount != _brouchureTargetCount)
        {
            brochureCount += 1;
            brouchuerCountLabel.text = brochureCount.ToString();
        }
        else
        {
            brochureComplete = true;
        }

        if (vrCount != _vrTargetCount)
        {
            vrCount += 1;
            vrCountLabel.text = vrCount.ToString();
        }
        else
        {
            vrComplete = true;
        }

        // Whichever stop condition fires, both labels are snapped to their exact targets.
        if ((brochureComplete && vrComplete) || (Time.time - startCountTime) > 5f)
        {
            brouchuerCountLabel.text = _brouchureTargetCount.ToString();
            vrCountLabel.text = _vrTargetCount.ToString();
            CancelInvoke("CountUpCounts");
        }

    }

}
