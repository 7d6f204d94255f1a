/*
 * Runs a timed VR viewing session as a navigation panel. StartVR hides the UI, then a chain of
 * Invoke calls turns on tracking or Cardboard, shows the align prompt and starts the spin
 * animation. GotoConfirmPage, YesBtn and NoBtn move between the confirm and align panels, and Yes
 * starts a 10-second countdown that plays the selected model's video. VideoFinished shows a
 * thank-you panel before CloseVR restores the UI and segues to Rate. Escape aborts the session
 * whenever this panel is on top.
 */
using LordaRia.UINavigation;
using UnityEngine;
using UnityEngine.UI;

public class VR : UIManagerPanel
{
    public ImmersiveVCR vcr;
    public GameObject cardboardUI;
    public AudioSource audioSource;
    public GameObject videoSphere;
    public GameObject crossHair;
    public Animator anim;

    [Header("Align Panel")] public GameObject alignPanel;
    public AudioClip alignClip;

    [Header("Confirm Panel")] public GameObject confrimPanel;

    [Header("Countdown Panel")] public GameObject countdownPanel;
    public Text modelText;
    public Text countdownText;
    public AudioClip countClip;

    [Header("Thankyou Panel")] public GameObject thankYouPanel;

    /// <summary>
    /// GotoCountdownPage overwrites this with 10 before any count is shown, so the initial 5 never
    /// appears.
    /// </summary>
    private int _countdown = 5;

    public override void ViewWillAppear(bool fromBackButton)
    {
        base.ViewWillAppear(fromBackButton);
        videoSphere.SetActive(false);
        // Each time the panel appears, every sub-panel and the video sphere start hidden.
        ClearPanels();
    }

    public void ClearPanels()
    {
        alignPanel.SetActive(false);
        confrimPanel.SetActive(false);
        countdownPanel.SetActive(false);
        thankYouPanel.SetActive(false);
    }

    public void Update()
    {
        // The reset trigger is set on every frame in which the user is moving.
        if (UserPresent.INSTANCE != null)
        {
            if (UserPresent.INSTANCE.isMoving)
            {
                anim.SetTrigger("reset");
            }
        }

        // The panel stays active beneath later panels, so Escape counts only while VR is on top.
        if (Input.GetKeyDown(KeyCode.Escape) && UIManager.INSTANCE.stack[UIManager.INSTANCE.stack.Count - 1] == gameObject)
        {
            // Screens larger than 6.5 inches diagonally use tracking only, and smaller screens use
            // Cardboard mode; the same test chooses the teardown.
            if (DeviceDiagonalSizeInInches() > 6.5f) //tablets
            {
                LordaRia.XR.CardboardCamera.INSTANCE.DisableTracking();
            }
            else //phones
            {
                LordaRia.XR.CardboardCamera.INSTANCE.DisableCardboard(false);
            }

            if (vcr._videoPlayer.Control.IsPlaying())
            {
                vcr.Stop();
                videoSphere.SetActive(false);
                CloseVR();
            }
            else
            {
                videoSphere.SetActive(false);
                CloseVR();
            }

            ClearPanels();
            // CancelInvoke drops any pending step (camera, align, spin, countdown or close) so
            // that none of them fires after the exit.
            CancelInvoke();
        }
    }

    public void StartVR()
    {
        UIManager.INSTANCE.uiNavigationBar.gameObject.SetActive(false);
        content.gameObject.SetActive(false);
        // The camera switches half a second later, the align prompt follows 5 s after that, and
        // the spin starts 5 s after the prompt.
        Invoke("TurnOnVRCam", 0.5f);
    }

    void TurnOnVRCam()
    {
        if (DeviceDiagonalSizeInInches() > 6.5f) //tablets
        {
            LordaRia.XR.CardboardCamera.INSTANCE.EnableTracking();
        }
        else //phones
        {
            LordaRia.XR.CardboardCamera.INSTANCE.EnableCardboard(false);
        }

        cardboardUI.SetActive(true);

        crossHair.SetActive(true);
        Invoke("GotoAlignPanel", 5f);
    }

    void GotoAlignPanel()
    {
        audioSource.PlayOneShot(alignClip);
        alignPanel.SetActive(true);
        Invoke("StillDelay", 5f);
    }

    void StillDelay()
    {
        anim.SetBool("shouldSpin", true);
    }

    public void GotoConfirmPage()
    {
        anim.SetBool("shouldSpin", false);
        LordaRia.XR.CardboardCamera.INSTANCE.RecenterView(0f);
        alignPanel.SetActive(false);
        confrimPanel.SetActive(true);
    }

    public void NoBtn()
    {
        confrimPanel.SetActive(false);
        // Declining shows the align prompt again, and the spin is set once more 5 s later.
        GotoAlignPanel();
    }

    public void YesBtn()
    {
        GotoCountdownPage();
    }

    void GotoCountdownPage()
    {
        audioSource.PlayOneShot(countClip);
        crossHair.SetActive(false);
        confrimPanel.SetActive(false);
        countdownPanel.SetActive(true);

        // The count shows 10, then StartCountdown decrements it once a second down to 0, when the
        // video starts, about 10 seconds after Yes.
        _countdown = 10;
        modelText.text = Data.INSTANCE.currentModel.name;
        countdownText.text = _countdown.ToString();

        Invoke("StartCountdown", 1f);
    }

    void StartCountdown()
    {
        _countdown--;
        countdownText.text = _countdown.ToString();
        if (_countdown < 1)
        {
            StartVideo();
        }
        else
        {
            Invoke("StartCountdown", 1f);
        }
    }

    void StartVideo()
    {
        ClearPanels();
        videoSphere.SetActive(true);

        vcr.SetSphereOffset(Data.INSTANCE.currentModel.vr_experience_offset);

        // vr_experience_type must name a StereoPacking value, matched without regard to case;
        // Enum.Parse throws on any other string.
        RenderHeads.Media.AVProVideo.StereoPacking packing =
            (RenderHeads.Media.AVProVideo.StereoPacking) System.Enum.Parse(
                typeof(RenderHeads.Media.AVProVideo.StereoPacking), Data.INSTANCE.currentModel.vr_experience_type,
                true);

        vcr.SetStereoPacking(packing);
        // The video is opened from the local cache path derived from the model's vr_experience
        // URL.
        vcr.OnOpenVideoFile(DataImporter.GetLocalCahcheFilePathForUrl(Data.INSTANCE.currentModel.vr_experience), false,
            false, true);
    }

    #region Video

    public void VideoFinished()
    {
        videoSphere.SetActive(false);
        thankYouPanel.SetActive(true);
        // The thank-you panel stays up for 10 s before CloseVR runs, unless Escape cancels it
        // first.
        Invoke("CloseVR", 10f);
    }

    #endregion

    void CloseVR()
    {
        UIManager.INSTANCE.uiNavigationBar.gameObject.SetActive(true);

        if (DeviceDiagonalSizeInInches() > 6.5f) //tablets
        {
            LordaRia.XR.CardboardCamera.INSTANCE.DisableTracking();
        }
        else //phones
        {
            LordaRia.XR.CardboardCamera.INSTANCE.DisableCardboard(false);
        }

        cardboardUI.SetActive(false);

        UIManager.INSTANCE.PerformSegueWithIdentifier("Rate");
    }

    public static float DeviceDiagonalSizeInInches()
    {
        // Pixels divided by dpi give inches. For example, 1080x1920 at 400 dpi is 2.7 by 4.8
        // inches, about 5.5 diagonally, so phone mode. A dpi of 0 makes the division infinite,
        // which counts as a tablet.
        float screenWidth = Screen.width / Screen.dpi;
        float screenHeight = Screen.height / Screen.dpi;
        float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));

        Debug.Log("Getting device inches: " + diagonalInches);

        return diagonalInches;
    }
}
