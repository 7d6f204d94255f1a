/*
 * End-to-end tests that drive the example host through the app's flows, one test per job. Each
 * test starts a Host on the temp data folder from AppTest, either directly or through SignIn. It
 * feeds scripted actions through Play. It then checks the top panel of the UIManager stack, the
 * Screen text dump, found objects and components, and the records the shared CmsServer has
 * received. One server serves the whole collection, so tests take counts or Last() before and
 * after acting instead of expecting empty lists. Several tests steer the app by setting static
 * state directly, such as Application.platform, OAuthConfig tokens, DataQue.instance.pollTime and
 * the UNITY_HOSTS variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using LordaRia.UINavigation;
using LordaRia.XR;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using Xunit;

/// <summary>One test a job of JOBS.md, played from the example host's scene.</summary>
public class JobTests : AppTest
{
    /// <summary>
    /// The fixture is the collection-wide ServerFixture, and the base constructor points
    /// UNITY_HOSTS at its port and captures console output for Play.
    /// </summary>
    public JobTests(ServerFixture fixture) : base(fixture) { }

    [Fact]
    public void J01_SignIn()
    {
        // Start runs only 0.1 s of frames, so the Load panel is still on top until the one-second
        // wait moves on to Login.
        Start();
        Assert.Equal("Load", Top);
        Play("wait 1");
        Assert.Equal("Login", Top);
        // With both fields empty, no request is made; both are expected to be marked Required with
        // an alert flag in the Screen dump.
        Play("click Login/loginBtn");
        Assert.Contains("emailInputField = \"\" (Required) (alert)", Screen);
        Assert.Contains("passwordInputField = \"\" (Required) (alert)", Screen);
        Play("type Login/emailInputField bad\ntype Login/passwordInputField x\nclick Login/loginBtn");
        Assert.Contains("emailPopUp/text: Please enter a valid email address", Screen);
        // A wrong password is expected to come back as a Warning titled OOPS, and dismissing it
        // leaves the login button usable.
        Play("type Login/emailInputField dealer@example.com\ntype Login/passwordInputField wrong\nclick Login/loginBtn\nwait 1");
        Assert.Contains("title: OOPS", Screen);
        Play("click Warning/submit\nwait 1");
        Assert.True(Find("Login/loginBtn").activeSelf);
        // Devices grows across the whole collection, so the count taken here is the index of the
        // record this sign-in adds.
        int devices = server.Devices.Count;
        // With the platform set to IPhonePlayer, the registered device is expected to say "ios"
        // and carry the stored push token and the SystemInfo model, OS and unique id.
        Application.platform = RuntimePlatform.IPhonePlayer;
        Play("type Login/emailInputField dealer@example.com\ntype Login/passwordInputField dealer123\nclick Login/loginBtn\nwait 3");
        Assert.Equal("Home", Top);
        var device = server.Devices[devices];
        Assert.Equal("ios", (string)device["platform"]);
        Assert.Equal(PlayerPrefs.GetString("push_token"), (string)device["push_token"]);
        Assert.Equal(SystemInfo.deviceModel, (string)device["model"]);
        Assert.Equal(SystemInfo.operatingSystem, (string)device["os"]);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)device["dui"]);
        Assert.True(Find("Home/adminBtn").activeSelf);
    }

    [Fact]
    public void J02_SignInExpiresAfterThirtyDays()
    {
        SignIn();
        // Backdates last_auth by 31 days in DateTime.ToString's current-culture form, so the
        // restart is expected to drop the session and show Login.
        PlayerPrefs.SetString("last_auth", DateTime.UtcNow.AddDays(-31).ToString());
        Start();
        Play("wait 1");
        Assert.Equal("Login", Top);

        // A fresh sign-in rewrites last_auth, so the restart goes straight to Home with only Load
        // beneath it on the stack.
        SignIn();
        Start();
        Play("wait 3");
        Assert.Equal(new[] { "Load", "Home" }, UIManager.INSTANCE.stack.Select(p => p.name));
    }

    [Fact]
    public void J03_ForgotPassword()
    {
        Start();
        // Recovering with an empty field is expected to mark it Required; "nobody@" has no domain
        // and should raise the email popup.
        Play("wait 1\nclick Login/forgotBtn\nwait 1\nclick Forgot/recoverBtn");
        Assert.Contains("emailInputField = \"\" (Required)", Screen);
        Play("type Forgot/emailInputField nobody@\nclick Forgot/recoverBtn");
        Assert.True(Find("Forgot/emailPopUp").activeSelf);
        Play("type Forgot/emailInputField dealer@example.com\nclick Forgot/recoverBtn\nwait 1");
        Assert.Contains("msg: Password reset requested", Screen);
        // An unknown address is expected to surface the server's 422 status line in the warning
        // message.
        Play("click Warning/submit\nwait 1\ntype Forgot/emailInputField nobody@example.com\nclick Forgot/recoverBtn\nwait 1");
        Assert.Contains("msg: HTTP/1.1 422", Screen);
    }

    [Fact]
    public void J04_ContentDownloadAndCache()
    {
        // A stale file is planted in the cache before start; after the download the cache should
        // hold exactly 7 files, and this one should be gone.
        Directory.CreateDirectory(data + "/cache");
        File.WriteAllText(data + "/cache/old.png", "old");
        Start();
        Play("wait 1\ntype Login/emailInputField dealer@example.com\ntype Login/passwordInputField dealer123\nclick Login/loginBtn");
        // The predicate runs every frame, so the bar only needs to be visible with a "%" label on
        // some frame; Run stops as soon as Home is on top.
        bool barShown = false;
        Run(5, () =>
        {
            barShown |= Data.INSTANCE.progressBar.transform.parent.gameObject.activeSelf && Data.INSTANCE.percentLabel.text.EndsWith("%");
            return Top == "Home";
        });
        Assert.True(barShown);
        Assert.Equal("Home", Top);
        // Each path is passed as the assertion message, so a failure names the missing file.
        foreach (string file in new[] { "vehicles", "dealers", "postcode_locations", "app_settings", "user", "brochures/aurora/index.html" })
            Assert.True(File.Exists(data + "/" + file), file);
        Assert.Equal(7, Directory.GetFiles(data + "/cache").Length);
        Assert.False(File.Exists(data + "/cache/old.png"));
        Assert.True(File.Exists(DataImporter.GetLocalCahcheFilePathForUrl("https://cms.example/files/brochures.zip")));
    }

    [Fact]
    public void J05_OfflineStart()
    {
        // Signing in first leaves the downloaded content and session in the data folder, so the
        // offline start must reach Home from local files alone.
        SignIn();
        Start(offline: true);
        Play("wait 1");
        Assert.Equal("Home", Top);
        Assert.Contains("dealerName: Northside Motors", Screen);
        // The Screen dump prints images with their size, which shows the home image was loaded
        // from disk at 1080x1920.
        Assert.Contains("[image] image 1080x1920", Screen);
        Assert.Equal(4, Data.INSTANCE.modelSelect.modelOptions.Count);
        Play("click Home/privacyBtn\nwait 1");
        Assert.Contains("privacyPolicy: Your details are held by Northside Motors", Screen);

        // With the data folder gone, an offline start has nothing to load; the expected warning
        // should quit the host once dismissed.
        Directory.Delete(data, true);
        Start(offline: true);
        Play("wait 1");
        Assert.Contains("msg: Initial download requires internet connection", Screen);
        Play("click Warning/submit");
        Assert.True(host.quit);
    }

    [Fact]
    public void J06_Home()
    {
        // A staff account is expected to have the admin button hidden both after online sign-in
        // and after an offline restart.
        SignIn("staff@example.com", "staff123");
        Assert.False(Find("Home/adminBtn").activeSelf);
        Start(offline: true);
        Play("wait 1");
        Assert.False(Find("Home/adminBtn").activeSelf);
        Assert.NotNull(Get<Image>("Home/image").sprite);
        // Two entries are queued directly, so Home is expected to report 2 unsynced leads and set
        // the badge number to 2 within 0.2 s.
        DataQue.AddJson("https://data-portal.example/api/app_api/?action=register_user", "{}");
        DataQue.AddJson("https://data-portal.example/api/app_api/?action=register_user", "{}");
        Play("wait 0.2");
        Assert.Contains("queInfo: This device has 2 unsynced leads", Screen);
        Assert.Equal(2, NPBinding.Utility.badgeNumber);
    }

    [Fact]
    public void J07_ModelList()
    {
        SignIn();
        Play("click Home/startBtn\nwait 1");
        // "\\n" in these strings is a literal backslash and n, so the Screen dump is expected to
        // show line breaks escaped; 8.0 KB is the total for both experiences.
        Assert.Contains("2 VR experiences are available would you like to download them?\\n\\n8.0 KB", Screen);
        Play("click Warning/cancel\nwait 1");
        string list = Screen;
        Assert.Contains("vrNumberLabel: 2", list);
        Assert.Contains("description: Aurora", list);
        // Models without downloaded VR are expected to show the VR logo at alpha 0.25; after the
        // download it reaches 1.
        Assert.Contains("vrLogo: VR (alpha 0.25)", list);
        Assert.Contains("description: Zephyr\\nConcept", list);
        // Exactly one model row is expected to show the KMI logo.
        Assert.Single(Data.INSTANCE.modelSelect.modelOptions.Where(m => m.KMIlogo.gameObject.activeSelf));
        Play("click ModelSelect/modelContainer/#0/button\nwait 1");
        Assert.Contains("VR content is available for this model would you like to download it?\\n\\n4.0 KB", Screen);
        // The predicate never returns true, so Run uses the full 2 s while watching for row 0's
        // progress bar; afterwards the available count drops from 2 to 1.
        Play("click Warning/submit");
        bool progressShown = false;
        Run(2, () =>
        {
            progressShown |= Data.INSTANCE.modelSelect.modelOptions[0].progress.transform.parent.gameObject.activeSelf;
            return false;
        });
        Assert.True(progressShown);
        Assert.Equal(1f, Data.INSTANCE.modelSelect.modelOptions[0].vrLogo.alpha);
        Assert.Contains("vrNumberLabel: 1", Screen);
        // Going back to Home and returning is expected to land on ModelSelect again, and declining
        // row 1's prompt leads on to DataCapture1.
        Play("key Escape\nwait 1\nclick Home/startBtn\nwait 1");
        Assert.Equal("ModelSelect", Top);
        Play("click ModelSelect/modelContainer/#1/button\nwait 1\nclick Warning/cancel\nwait 1");
        Assert.Equal("DataCapture1", Top);

        // Giving the prefab a new 640x360 sprite and rebuilding must still yield four distinct
        // textures across the four rows, so no two rows share one.
        Data.INSTANCE.modelSelect.modelListBtnPrefab.image.sprite = new Texture2D(640, 360).ToSprite();
        Data.INSTANCE.modelSelect.BuildModelsList();
        Play("wait 1");
        Assert.Equal(4, Data.INSTANCE.modelSelect.modelOptions.Select(m => m.image.sprite.texture).Distinct().Count());
    }

    [Fact]
    public void J08_LeadCapturePages()
    {
        SignIn();
        PickModel(3);
        // An empty first page is expected to flag the title dropdown with an alert and the first
        // name as Required.
        Play("click DataCapture1/nextBtn");
        Assert.Contains("titleDropdown = \"Required\" (alert)", Screen);
        Assert.Contains("firstnameInputField = \"\" (Required)", Screen);
        Play("pick DataCapture1/titleDropdown Dr\ntype DataCapture1/firstnameInputField Ann\ntype DataCapture1/surnameInputField Lee\nclick DataCapture1/nextBtn\nwait 1");
        // A 7-digit phone, "ann@" and "M1" should each raise their popup; "M1 2AB 3CDE" is too
        // long and still fails, while "M12AB" without a space passes.
        Play("type DataCapture2/phoneInputField 0770090\ntype DataCapture2/emailInputField ann@\ntype DataCapture2/postcodeInputField M1\nclick DataCapture2/nextBtn");
        string page2 = Screen;
        Assert.Contains("phonePopUp", page2);
        Assert.Contains("emailPopUp", page2);
        Assert.Contains("postcodePopUp", page2);
        Play("type DataCapture2/postcodeInputField M1 2AB 3CDE\nclick DataCapture2/nextBtn");
        Assert.Contains("postcodePopUp", Screen);
        // A blank phone is accepted but a blank email is not, so only the email field is expected
        // to be marked Required.
        Play("type DataCapture2/phoneInputField \"\"\ntype DataCapture2/emailInputField \"\"\ntype DataCapture2/postcodeInputField M12AB\nclick DataCapture2/nextBtn");
        Assert.Contains("emailInputField = \"\" (Required)", Screen);
        Play("type DataCapture2/emailInputField ann@example.com\nclick DataCapture2/nextBtn\nwait 1");
        Assert.Equal("DataCapture3", Top);
        // The opt-in text should name the signed-in dealer, and the SMS toggle is expected to be
        // hidden for this lead.
        Assert.Contains("optInPolicy: By continuing you agree that Northside Motors may contact you", Screen);
        Assert.Contains("nextBtn \"AGREE & CONTINUE\"", Screen);
        Assert.False(Find("DataCapture3/smsToggle").activeSelf);
        // The summary should print "No telephone" for the blank phone and show the postcode as
        // typed.
        Play("click DataCapture3/nextBtn\nwait 1");
        string summary = Screen;
        Assert.Contains("dealer: Northside Motors", summary);
        Assert.Contains("title: Dr", summary);
        Assert.Contains("phone: No telephone", summary);
        Assert.Contains("postcode: M12AB", summary);
    }

    [Fact]
    public void J09_PostcodeDealerLookup()
    {
        // For the event account, postcode AB1 2CD is expected to open PostcodeLookUp instead of
        // DataCapture3, listing the four dealers in this order.
        SignIn("event@example.com", "event123");
        PickModel(2);
        Capture(postcode: "AB1 2CD");
        Assert.Equal("PostcodeLookUp", Top);
        string[] listed = Find("PostcodeLookUp/contentView").GetComponentsInChildren<DealerOptionBtn>().Select(d => d.title.text).ToArray();
        Assert.Equal(new[] { "Granite City Autos", "Aire Valley Garage", "Northside Motors", "Capital Cars" }, listed);
        // Row 1 is Aire Valley Garage; choosing it should set dealer_id 104 and continue to
        // DataCapture3.
        Play("click PostcodeLookUp/contentView/#1/button\nwait 1");
        Assert.Equal(104, Data.INSTANCE.currentCustomer.organisation.dealer_id);
        Assert.Equal("DataCapture3", Top);
    }

    [Fact]
    public void J10_ExperienceOptionsAndPopUps()
    {
        SignIn();
        PickModel(0);
        Capture();
        // Switching SMS on with no phone stored is expected to send the user back to DataCapture2
        // with the phone flagged; moving on without a number leaves the toggle off.
        Play("toggle DataCapture3/smsToggle on\nwait 1");
        Assert.Equal("DataCapture2", Top);
        Assert.Contains("phoneInputField = \"\" (Telephone) (alert)", Screen);
        Play("click DataCapture2/nextBtn\nwait 1");
        Assert.False(Get<Toggle>("DataCapture3/smsToggle").isOn);
        Play("click DataCapture3/nextBtn\nwait 1\nclick DataCapture4/nextBtn\nwait 1");
        Assert.False(Find("ExperienceOptions/vrToggle").activeSelf);
        // The test drive popup rejects an empty number as Required and "0770" with a popup; a full
        // number sets book_testdrive.
        Play("toggle ExperienceOptions/testDriveToggle on\nwait 1");
        Assert.Equal("TestDrivePhonePopUp", Top);
        Play("click TestDrivePhonePopUp/confirmBtn");
        Assert.Contains("phoneInputField = \"\" (Required)", Screen);
        Play("type TestDrivePhonePopUp/phoneInputField 0770\nclick TestDrivePhonePopUp/confirmBtn");
        Assert.True(Find("TestDrivePhonePopUp/phonePopUp").activeSelf);
        Play("type TestDrivePhonePopUp/phoneInputField 07700900123\nclick TestDrivePhonePopUp/confirmBtn\nwait 1");
        Assert.True(Data.INSTANCE.currentModel.customerInfo.book_testdrive);

        // Preview stays white while brochuresDownload is true; clearing the flag should dim it
        // within 0.1 s.
        Play("toggle ExperienceOptions/brouchureToggle on\nwait 1");
        Assert.Equal(Color.white, Get<Image>("BrochureOptionsPopUp/previewBtn").color);
        Data.INSTANCE.brochuresDownload = false;
        Play("wait 0.1");
        Assert.Contains("previewBtn \"PREVIEW\" (dimmed)", Screen);
        Data.INSTANCE.brochuresDownload = true;
        // SMS with a blank phone blocks sending; with no delivery option ticked, send leaves the
        // popup on top, and cancel unticks the brochure toggle.
        Play("type BrochureOptionsPopUp/phoneInputField \"\"\ntoggle BrochureOptionsPopUp/smsToggle on\nclick BrochureOptionsPopUp/sendBtn");
        Assert.Contains("phoneInputField = \"\" (Required)", Screen);
        Play("toggle BrochureOptionsPopUp/smsToggle off\nclick BrochureOptionsPopUp/sendBtn");
        Assert.Equal("BrochureOptionsPopUp", Top);
        Play("click BrochureOptionsPopUp/cancelBtn\nwait 1");
        Assert.False(Get<Toggle>("ExperienceOptions/brouchureToggle").isOn);
        // Emailing the brochure sets email_send_digital_brochure, and unticking the toggle
        // afterwards clears it.
        Play("toggle ExperienceOptions/brouchureToggle on\nwait 1\ntoggle BrochureOptionsPopUp/emailToggle on\nclick BrochureOptionsPopUp/sendBtn\nwait 1");
        Assert.True(Data.INSTANCE.currentModel.customerInfo.email_send_digital_brochure);
        Play("toggle ExperienceOptions/brouchureToggle off\nwait 1");
        Assert.False(Data.INSTANCE.currentModel.customerInfo.email_send_digital_brochure);

        // Five Escapes from ExperienceOptions are expected to step back through DataCapture4 to 1
        // and end on ModelSelect.
        Play("key Escape\nwait 1\nkey Escape\nwait 1\nkey Escape\nwait 1\nkey Escape\nwait 1\nkey Escape\nwait 1");
        Assert.Equal("ModelSelect", Top);
        // Details are already captured, so row 3 goes straight to ExperienceOptions with the
        // header hidden and only the KMI option shown.
        Play("click ModelSelect/modelContainer/#3/button\nwait 1");
        Assert.Equal("ExperienceOptions", Top);
        Assert.False(Find("ExperienceOptions/header").activeSelf);
        Assert.Equal(new[] { "kmiToggle" }, new[] { "vrToggle", "testDriveToggle", "brouchureToggle", "kmiToggle" }.Where(t => Find("ExperienceOptions/" + t).activeSelf));
        Play("toggle ExperienceOptions/kmiToggle on\nwait 1");
        // The model list stays empty until a make is picked; submitting should store make and
        // model and set newsletter_request.
        Assert.Empty(Get<Dropdown_OBDAREX>("MakeModelPopUp/modelDropdown").content.Cast<Transform>());
        Play("pick MakeModelPopUp/makeDropdown Vauxhall\npick MakeModelPopUp/modelDropdown Astra\nclick MakeModelPopUp/submitBtn\nwait 1");
        Assert.Equal("Vauxhall", Data.INSTANCE.currentCustomer.current_make);
        Assert.Equal("Astra", Data.INSTANCE.currentCustomer.current_model);
        Assert.True(Data.INSTANCE.currentModel.customerInfo.newsletter_request);
    }

    /// <summary>Signs in, downloads Aurora's VR and takes a lead up to the VR panel.</summary>
    void UpToVR()
    {
        SignIn();
        // Accepts the download prompt and waits 2 s, then goes back and re-enters, so row 0
        // (Aurora) has its VR content when picked.
        Play("click Home/startBtn\nwait 1\nclick Warning/submit\nwait 2\nkey Escape\nwait 1\nclick Home/startBtn\nwait 1\nclick ModelSelect/modelContainer/#0/button\nwait 1");
        Capture();
        Play("click DataCapture3/nextBtn\nwait 1\nclick DataCapture4/nextBtn\nwait 1\ntoggle ExperienceOptions/vrToggle on\nclick ExperienceOptions/nextBtn\nwait 1");
        // Agree is expected to stay disabled until a consent toggle is ticked; here it is
        // parentToggle, and J11 later uses agreeToggle.
        Assert.False(Get<Button>("Terms/agreeBtn").interactable);
        Play("toggle Terms/parentToggle on\nwait 0.1\nclick Terms/agreeBtn\nwait 1");
        Assert.Equal("VR", Top);
    }

    [Fact]
    public void J11_TermsAndVRExperience()
    {
        UpToVR();
        // Starting is expected to switch the camera into cardboard mode and the screen to
        // LandscapeLeft; 4.6 s later the align panel should show.
        Play("click VR/startBtn\nwait 1");
        Assert.True(CardboardCamera.INSTANCE.isCardboardEnabled);
        Assert.Equal(ScreenOrientation.LandscapeLeft, UnityEngine.Screen.orientation);
        Play("wait 4.6");
        Assert.True(Find("VR/alignPanel").activeSelf);
        VR vr = Get<VR>("VR");
        // The host's head action sets the reported head pose, and this turn is expected to set the
        // "reset" trigger on the animator.
        Play("head 30 40 0\nwait 1");
        Assert.True(vr.anim.GetTrigger("reset"));
        Play("tap VR/spinner SpinnerFinishedAnim\nclick VR/yesBtn\nwait 1.1");
        Assert.Contains("countdownText: 9", Screen);
        Assert.Contains("modelText: Aurora", Screen);
        // Play returns only what was printed during the call, so this holds the 9.5 s of output in
        // which the cached vr_experience file should start in TopBottom layout.
        string video = Play("wait 9.5");
        Assert.Contains("[Video] playing " + DataImporter.GetLocalCahcheFilePathForUrl(Data.INSTANCE.currentModel.vr_experience) + " (TopBottom)", video);
        // The precision argument of 1 compares to one decimal place, so the video sphere's yaw
        // must round to 90.0.
        Assert.Equal(90f, vr.videoSphere.transform.localEulerAngles.y, 1);
        Play("wait 3.5");
        Assert.Contains("thankYouText: THANK YOU", Screen);
        Play("wait 10");
        Assert.Equal("Rate", Top);
        Assert.True(Data.INSTANCE.currentModel.customerInfo.vr_taken);

        // Next, Cancel and Escape are expected to unwind to ExperienceOptions, and the stack
        // beneath it is checked panel by panel.
        Play("click Rate/nextBtn\nwait 1\nkey Cancel\nwait 1\nkey Escape\nwait 1");
        Assert.Equal(new[] { "Load", "Home", "ModelSelect", "DataCapture1", "DataCapture2", "DataCapture3", "DataCapture4", "ExperienceOptions" }, UIManager.INSTANCE.stack.Select(p => p.name));
        Play("click ExperienceOptions/nextBtn\nwait 1\ntoggle Terms/agreeToggle on\nwait 0.1\nclick Terms/agreeBtn\nwait 1");
        // With dpi set to 160, the second start is expected to enable head tracking; Escape during
        // playback returns to Rate and turns tracking off again.
        UnityEngine.Screen.dpi = 160;
        Play("click VR/startBtn\nwait 1");
        Assert.True(CardboardCamera.INSTANCE.trackingEnabled);
        Play("wait 6\nkey Escape\nwait 1");
        Assert.Equal("Rate", Top);
        Assert.False(CardboardCamera.INSTANCE.trackingEnabled);
    }

    [Fact]
    public void J12_Rate()
    {
        SignIn();
        PickModel(2);
        Capture(phone: "07700900123");
        Play("click DataCapture3/nextBtn\nwait 1\nclick DataCapture4/nextBtn\nwait 1");
        // The rating is preset to 3 before Rate is opened through the Canvas segue, so three stars
        // should use the filled_star sprite.
        Data.INSTANCE.currentModel.customerInfo.star_rating = 3;
        Play("tap Canvas PerformSegueWithIdentifier Rate\nwait 1");
        Assert.Equal(3, Get<StarRating>("Rate/starRating").stars.Count(s => s.sprite.name == "filled_star"));
        Assert.True(Find("Rate/testdriveToggle").activeSelf);
        Assert.True(Find("Rate/brouchureToggle").activeSelf);
        Play("toggle Rate/brouchureToggle on\nwait 1\ntoggle BrochureOptionsPopUp/emailToggle on\nclick BrochureOptionsPopUp/sendBtn\nwait 1");
        // Clicking star5 should overwrite the rating with 5, and the test drive toggle should set
        // book_testdrive before EndChoices.
        Play("click Rate/starRating/star5\ntoggle Rate/testdriveToggle on\nclick Rate/nextBtn\nwait 1");
        Assert.Equal("EndChoices", Top);
        Assert.Equal(5, Data.INSTANCE.currentModel.customerInfo.star_rating);
        Assert.True(Data.INSTANCE.currentModel.customerInfo.book_testdrive);
        // Back on Rate after booking, the test drive toggle and addHeader are expected hidden; one
        // more step back should show the brochure choice made on Rate already ticked.
        Play("key Escape\nwait 1");
        Assert.Equal("Rate", Top);
        Assert.False(Find("Rate/testdriveToggle").activeSelf);
        Assert.False(Find("Rate/addHeader").activeSelf);
        Play("key Escape\nwait 1");
        Assert.Equal("ExperienceOptions", Top);
        Assert.True(Get<Toggle>("ExperienceOptions/brouchureToggle").isOn);
    }

    [Fact]
    public void J13_EndChoicesAndLeadSubmit()
    {
        SignIn();
        PickModel(2);
        Capture(email: "j13@example.com");
        Play("click DataCapture3/nextBtn\nwait 1\nclick DataCapture4/nextBtn\nwait 1\nclick ExperienceOptions/nextBtn\nwait 1");
        // From EndChoices, a second model (row 0) is added and returns to ExperienceOptions for
        // it; after a third (row 1), the models button is expected hidden.
        Play("click EndChoices/modelsButton\nwait 1\nclick ModelSelect/modelContainer/#0/button\nwait 1\nclick Warning/cancel\nwait 1");
        Assert.Equal("ExperienceOptions", Top);
        Play("click ExperienceOptions/nextBtn\nwait 1");
        Assert.True(Find("EndChoices/modelsButton").activeSelf);
        Play("click EndChoices/modelsButton\nwait 1\nclick ModelSelect/modelContainer/#1/button\nwait 1\nclick Warning/cancel\nwait 1\nclick ExperienceOptions/nextBtn\nwait 1");
        Assert.False(Find("EndChoices/modelsButton").activeSelf);
        // The lead is expected to carry the note as additional_info and the models in the order
        // they were chosen (rows 2, 0 then 1); afterwards the queue is empty and the customer is
        // cleared.
        Play("click EndChoices/additionalBtn\nwait 1\ntype AdditionalInfo/noteInputField Wants a blue one\nclick AdditionalInfo/closeBtn\nwait 1\nclick EndChoices/submitBtn\nwait 2");
        Assert.Equal("Submited", Top);
        var lead = server.Leads.Last();
        Assert.Equal("j13@example.com", (string)lead["email"]);
        Assert.Equal("Wants a blue one", (string)lead["additional_info"]);
        Assert.Equal(new[] { "meridian", "aurora", "solstice" }, lead["models"].Select(m => (string)m["model_identifier"]));
        Assert.Empty(DataQue.instance.que);
        Assert.Null(Data.INSTANCE.currentCustomer.first_name);
    }

    [Fact]
    public void J14_OfflineQueue()
    {
        SignIn();
        // Only leads past this count are compared, since the shared server keeps leads from
        // earlier tests.
        int before = server.Leads.Count;
        // With the host offline, both leads queue; after restarting offline, Home shows the count,
        // and going online should send them in submission order.
        Play("offline");
        SubmitLead(2, "first@example.com");
        Play("click Submited/doneBtn\nwait 1");
        SubmitLead(2, "second@example.com");
        Assert.Equal(2, DataQue.instance.que.Count);

        Start(offline: true);
        Play("wait 2");
        Assert.Contains("This device has 2 unsynced leads", Screen);
        Play("online\nwait 11");
        Assert.Empty(DataQue.instance.que);
        Assert.Equal(new[] { "first@example.com", "second@example.com" }, server.Leads.Skip(before).Select(l => (string)l["email"]));

        // The data portal is pointed at a loopback port no test listens on, so the lead stays
        // queued; restoring the hosts should send it within 3 s at a 2 s poll.
        DataQue.instance.pollTime = 2;
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "data-portal.example=http://127.0.0.1:1,cms.example=http://127.0.0.1:" + server.Port);
        SubmitLead(2, "third@example.com");
        Play("wait 1");
        Assert.Single(DataQue.instance.que);
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "data-portal.example=http://127.0.0.1:" + server.Port + ",cms.example=http://127.0.0.1:" + server.Port);
        Play("wait 3");
        Assert.Empty(DataQue.instance.que);
        Assert.Equal("third@example.com", (string)server.Leads.Last()["email"]);

        // Added while the first is still in flight, and queued offline then sent with a poll every frame:
        // each lead goes once.
        Data.INSTANCE.currentCustomer.first_name = "Ann";
        // Submits two leads back to back, so the second is queued while the first is still in
        // flight.
        foreach (string email in new[] { "fourth@example.com", "fifth@example.com" })
        {
            Data.INSTANCE.currentCustomer.email = email;
            CustomerModel.SubmitCustomer();
        }
        Play("wait 1");
        // A poll time of 0 polls every frame while three leads queue offline half a second apart;
        // the last five leads must then be these, in order, each once.
        DataQue.instance.pollTime = 0;
        Play("offline");
        foreach (string email in new[] { "sixth@example.com", "seventh@example.com", "eighth@example.com" })
        {
            Data.INSTANCE.currentCustomer.email = email;
            CustomerModel.SubmitCustomer();
            Play("wait 0.5");
        }
        Play("online\nwait 2");
        Assert.Empty(DataQue.instance.que);
        Assert.Equal(new[] { "fourth", "fifth", "sixth", "seventh", "eighth" }, server.Leads.TakeLast(5).Select(l => ((string)l["email"]).Split('@')[0]));

        // A queued form keeps its headers, and a queued file its name and bytes.
        int devices = server.Devices.Count;
        // A form queued with an Authorization header must reach the register endpoint; Single
        // fails if no new device or more than one appears.
        var form = new WWWForm();
        form.AddField("dui", "queued");
        DataQue.AddForm(Data.BASE_URL + Data.REGISTER, form, new Dictionary<string, string> { { "Authorization", "Bearer " + OAuthConfig.accessToken } });
        Play("wait 1");
        Assert.Equal("queued", (string)server.Devices.Skip(devices).Single()["dui"]);

        // A separate HttpListener on another free port receives the upload, and Run stops as soon
        // as the request has arrived.
        string url = "http://127.0.0.1:" + ServerFixture.FreePort() + "/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        var request = listener.GetContextAsync();
        byte[] photo = { 0x89, 0x50, 0x4E, 0x47, 0xFF, 0xD8, 0x00, 0xC3 };
        DataQue.AddMultipartForm(url + "upload", new List<IMultipartFormSection> { new MultipartFormFileSection("photo", photo, "photo.png", "image/png") });
        Run(1, () => request.IsCompleted);
        Assert.True(request.IsCompleted);
        var body = new MemoryStream();
        request.Result.Request.InputStream.CopyTo(body);
        // Closing the response ends the HTTP exchange on the listener's side.
        request.Result.Response.Close();
        // Latin-1 maps each byte to one char, so the photo bytes, including 0xFF and 0x00, can be
        // matched exactly inside the decoded body.
        string sent = Encoding.Latin1.GetString(body.ToArray());
        Assert.Contains("name=\"photo\"; filename=\"photo.png\"", sent);
        Assert.Contains(Encoding.Latin1.GetString(photo), sent);
    }

    [Fact]
    public void J15_AdminPinSignIn()
    {
        SignIn();
        // With an expired access token, the admin button is expected to lead to Passcode; a wrong
        // pin shows OOPS.
        OAuthConfig.accessToken = "expired";
        Play("click Home/adminBtn\nwait 2");
        Assert.Equal("Passcode", Top);
        Play("type Passcode/passcodeInputField 000000\nclick Passcode/loginBtn\nwait 1");
        Assert.Contains("title: OOPS", Screen);
        Play("click Warning/submit\nwait 1");
        OAuthConfig.accessToken = "expired";
        // The token is expired again before the correct pin, so reaching the dashboard must come
        // with a replaced token and an admin file in the data folder.
        Play("type Passcode/passcodeInputField 123456\nclick Passcode/loginBtn\nwait 2");
        Assert.Equal("AdminDashboard", Top);
        Assert.NotEqual("expired", OAuthConfig.accessToken);
        Assert.True(File.Exists(data + "/admin"));

        // While offline, the same pin is still expected to open the dashboard.
        Play("key Escape\nwait 1\noffline\ntype Passcode/passcodeInputField 123456\nclick Passcode/loginBtn\nwait 1");
        Assert.Equal("AdminDashboard", Top);

        Play("online\nkey Escape\nwait 1");
        // An expired access token with a revoked refresh token is expected to end at Login with
        // access_token removed from PlayerPrefs.
        OAuthConfig.accessToken = "expired";
        OAuthConfig.refreshToken = "revoked";
        Play("type Passcode/passcodeInputField 123456\nclick Passcode/loginBtn\nwait 2");
        Assert.Equal("Login", Top);
        Assert.False(PlayerPrefs.HasKey("access_token"));
    }

    [Fact]
    public void J16_AdminDashboard()
    {
        SignIn();
        Play("click Home/adminBtn\nwait 1\ntype Passcode/passcodeInputField 123456\nclick Passcode/loginBtn");
        // Label text is sampled every frame; Subset takes the superset first, so 0, 1, 2 and the
        // final count must each have appeared on some frame.
        var counts = new System.Collections.Generic.HashSet<string>();
        bool faded = false;
        Run(3, () =>
        {
            counts.Add(Get<Text>("AdminDashboard/brouchuerCountLabel").text);
            // A first row seen below full opacity at any frame counts as a fade; at the end all
            // five rows should be present, and the last should be fully opaque.
            faded |= Find("AdminDashboard/userContainer").transform.childCount > 0 && Get<CanvasGroup>("AdminDashboard/userContainer/#0").alpha < 1;
            return false;
        });
        Assert.Equal("AdminDashboard", Top);
        int brochures = Data.INSTANCE.adminData.GetActivityCountLast30("brochure_activity");
        int vr = Data.INSTANCE.adminData.GetActivityCountLast30("vr_activity");
        Assert.Subset(counts, new System.Collections.Generic.HashSet<string> { "0", "1", "2", brochures.ToString() });
        Assert.True(faded);
        string screen = Screen;
        Assert.Contains("brouchuerCountLabel: " + brochures, screen);
        Assert.Contains("vrCountLabel: " + vr, screen);
        Assert.Contains("adminInfo/text: ADMIN: NORTHSIDE MOTORS", screen);
        // Compares the first ten characters of DateTime.Now.ToString(), which is the date part in
        // cultures whose short date has ten characters, such as dd/MM/yyyy.
        Assert.Contains("updateLabel: UPDATED: " + DateTime.Now.ToString().Substring(0, 10), screen);
        Assert.Equal(5, Find("AdminDashboard/userContainer").transform.childCount);
        Assert.Equal(1f, Get<CanvasGroup>("AdminDashboard/userContainer/#4").alpha);
    }

    [Fact]
    public void J17_ActivityGraph()
    {
        SignIn();
        Play("click Home/adminBtn\nwait 1\ntype Passcode/passcodeInputField 123456\nclick Passcode/loginBtn\nwait 1\nclick AdminDashboard/vrGraphBtn\nwait 1");
        // Twelve month labels are expected, ending with the current month; monthNames is indexed
        // from 0, so January is Month 1 minus 1.
        Text[] months = Find("Graph/horzontalLayout").GetComponentsInChildren<Text>();
        Assert.Equal(12, months.Length);
        Assert.Equal(Get<Graph>("Graph").monthNames[DateTime.Now.Month - 1], months.Last().text);
        // Turning on three series should give three distinct non-white colours, each series 31
        // points, and a y axis of at least 10.
        Play("click Graph/flowLayout/#0\nclick Graph/flowLayout/#1\nclick Graph/flowLayout/#2\nwait 0.1");
        Color[] colours = Enumerable.Range(0, 3).Select(i => Get<Image>("Graph/flowLayout/#" + i).color).ToArray();
        Assert.Equal(3, colours.Distinct().Count());
        Assert.DoesNotContain(Color.white, colours);
        WMG_Axis_Graph graph = Get<WMG_Axis_Graph>("Graph/graph");
        Assert.All(graph.lineSeries, s => Assert.Equal(31, s.getPoints().Count));
        Assert.True(graph.yAxis.AxisMaxValue >= 10);
        // onFirst is the count for day 1 of this month, or 0 if absent, so the tooltip reads "1
        // View" for one and, for example, "0 Views" otherwise.
        var views = Data.INSTANCE.adminData.GetLeadActivity("vr_activity", "aurora", DateTime.Now.ToString("yyyy-MM-01"), DateTime.Now.ToString("yyyy-MM-dd"));
        int onFirst = views.ContainsKey(1) ? views[1] : 0;
        string tip = Play("tap Graph/graph ShowTooltip 0 0");
        Assert.Contains("[Tooltip] Aurora\\n" + onFirst + (onFirst == 1 ? " View" : " Views") + "\\n1st " + months.Last().text, tip);
        // Clicking the first series again should switch it off and return its button to white.
        Play("click Graph/flowLayout/#0\nwait 0.1");
        Assert.Equal(Color.white, Get<Image>("Graph/flowLayout/#0").color);
    }

    [Fact]
    public void J18_MostActiveLeads()
    {
        SignIn();
        Play("click Home/adminBtn\nwait 1\ntype Passcode/passcodeInputField 123456\nclick Passcode/loginBtn\nwait 1\nclick AdminDashboard/mostActiveBtn\nwait 1");
        // The start date is expected to default to 30 days ago in dd/MM/yyyy.
        Assert.Equal(DateTime.Now.AddDays(-30).ToString("dd/MM/yyyy"), Get<InputField>("MostActive/startDateInput").text);
        Assert.Contains("userContainer/LeadText(Clone): 1. Ann Lee", Screen);
        // Selecting the second filter should leave a single lead row and grey that button.
        Play("click MostActive/flowLayout/#1");
        Assert.Equal(new[] { "1. Ann Lee" }, Find("MostActive/userContainer").GetComponentsInChildren<Text>().Select(t => t.text));
        Assert.Equal(Color.gray, Get<Image>("MostActive/flowLayout/#1").color);
        // Typed digits are expected to be masked as 12/34/567, and one second later rejected with
        // "Invalid date".
        Play("type MostActive/startDateInput 1234567");
        Assert.Equal("12/34/567", Get<InputField>("MostActive/startDateInput").text);
        Play("wait 1");
        Assert.Contains("msg: Invalid date", Screen);
        // Calling SelectData with null is expected to leave exactly one Warning on the stack.
        Play("tap MostActive SelectData null\nwait 1");
        Assert.Single(UIManager.INSTANCE.stack, p => p.name == "Warning");
    }

    [Fact]
    public void J19_AdminPinReset()
    {
        // Serve also repoints UNITY_HOSTS at the new server's port, so the pin change lands on
        // this separate server, which is stopped in finally.
        CmsServer own = ServerFixture.Serve();
        try
        {
            SignIn();
            // A 5-digit pin is expected to be refused with a length message; a wrong password with
            // 403; the right password sets 222222, which then opens the dashboard.
            Play("click Home/adminBtn\nwait 1\nclick Passcode/resetBtn\nwait 1\ntype PasscodeReset/passcodeInputField 12345\nclick PasscodeReset/resetBtn\nwait 1");
            Assert.Contains("msg: Admin pin length must be\\n6 characters", Screen);
            Play("click Warning/submit\nwait 1\ntype PasscodeReset/passcodeInputField 222222\ntype PasscodeReset/passwordInputField wrong\nclick PasscodeReset/resetBtn\nwait 1");
            Assert.Contains("msg: HTTP/1.1 403 Forbidden", Screen);
            Play("click Warning/submit\nwait 1\ntype PasscodeReset/passcodeInputField 222222\ntype PasscodeReset/passwordInputField dealer123\nclick PasscodeReset/resetBtn\nwait 1");
            Assert.Contains("msg: Your new admin pin is: 222222", Screen);
            Play("click Warning/submit\nwait 1");
            Assert.Equal("Passcode", Top);
            Play("type Passcode/passcodeInputField 222222\nclick Passcode/loginBtn\nwait 2");
            Assert.Equal("AdminDashboard", Top);
        }
        finally
        {
            own.Stop();
        }
    }

    [Fact]
    public void J20_FAQ()
    {
        SignIn();
        // Categories are expected in this order; opening category 0, then question 1, should show
        // its answer with the FAQ button hidden.
        Play("click NavBar/faqBtn\nwait 1");
        Assert.Equal("FAQCatagory", Top);
        Assert.Equal(new[] { "Using the app", "VR experience" }, Find("FAQCatagory/faqButtonContainer").GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
        Play("click FAQCatagory/faqButtonContainer/#0\nwait 1\nclick FAQ/faqButtonContainer/#1\nwait 1");
        Assert.Equal("FAQAnswer", Top);
        Assert.Contains("answerHeader: Can I work offline?", Screen);
        Assert.Contains("answerBody: Yes. Leads are queued and sent once the device is online.", Screen);
        Assert.False(Find("NavBar/faqBtn").activeSelf);
    }

    [Fact]
    public void J21_PoliciesAndContact()
    {
        SignIn();
        // Privacy text should name the dealer, and the contact button should open a mailto link,
        // seen in the output of that Play call alone.
        Play("click Home/privacyBtn\nwait 1");
        Assert.Contains("privacyPolicy: Your details are held by Northside Motors", Screen);
        Assert.Contains("disclaimer: Images shown by Northside Motors are for illustration only.", Screen);
        Assert.Contains("[OpenURL] mailto:support@cms.example", Play("key Escape\nwait 1\nclick Home/contactBtn"));
    }

    [Fact]
    public void J22_NavigationBar()
    {
        // Before sign-in the FAQ button is hidden; on Home the home button is hidden, and Cancel
        // offers a log-out prompt that can be declined.
        Start();
        Play("wait 1");
        Assert.False(Find("NavBar/faqBtn").activeSelf);
        SignIn();
        Assert.False(Find("NavBar/homeBtn").activeSelf);
        Play("key Cancel\nwait 1");
        Assert.Contains("title: LOG OUT", Screen);
        Play("click Warning/cancel\nwait 1");
        Assert.Equal("Home", Top);
        // On a capture page, the home button asks before clearing the lead; cancelling keeps the
        // lead for Capture.
        PickModel(2);
        Assert.True(Find("NavBar/homeBtn").activeSelf);
        Play("click NavBar/homeBtn\nwait 1");
        Assert.Contains("msg: Are you sure you want to clear current lead data?", Screen);
        Play("click Warning/cancel\nwait 1");
        Capture();
        // Four Escapes from DataCapture3 are expected to raise a HOME warning over ModelSelect;
        // confirming it returns Home and clears the customer.
        Play("key Escape\nwait 1\nkey Escape\nwait 1\nkey Escape\nwait 1\nkey Escape\nwait 1");
        Assert.Equal("ModelSelect", UIManager.INSTANCE.stack[UIManager.INSTANCE.stack.Count - 2].name);
        Assert.Contains("title: HOME", Screen);
        Play("click Warning/submit\nwait 1");
        Assert.Equal("Home", Top);
        Assert.Null(Data.INSTANCE.currentCustomer.first_name);
    }

    [Fact]
    public void J23_LogOut()
    {
        SignIn();
        // Three Escapes from the model flow are expected to reach a log-out prompt; confirming
        // leaves Load and Login and removes both stored auth keys.
        Play("click Home/startBtn\nwait 1\nkey Escape\nwait 1\nkey Escape\nwait 1\nkey Escape\nwait 1\nclick Warning/submit\nwait 1");
        Assert.Equal(new[] { "Load", "Login" }, UIManager.INSTANCE.stack.Select(p => p.name));
        Assert.False(PlayerPrefs.HasKey("access_token"));
        Assert.False(PlayerPrefs.HasKey("last_auth"));
    }

    [Fact]
    public void J24_BrochurePreview()
    {
        SignIn();
        PickModel(0);
        Capture();
        Play("click DataCapture3/nextBtn\nwait 1\nclick DataCapture4/nextBtn\nwait 1\ntoggle ExperienceOptions/brouchureToggle on\nwait 1");
        // On the default platform the preview opens the local index with OpenURL; on iPhone it
        // opens it in the in-app browser as a file URL.
        Assert.Contains("[OpenURL] " + data + "/brochures/aurora/index.html", Play("click BrochureOptionsPopUp/previewBtn"));
        Application.platform = RuntimePlatform.IPhonePlayer;
        Assert.Contains("[InAppBrowser] open file:///" + data + "/brochures/aurora/index.html", Play("click BrochureOptionsPopUp/previewBtn"));
        // With the brochures deleted, the preview should warn, and dismissing the warning should
        // download them again.
        Directory.Delete(data + "/brochures", true);
        Play("click BrochureOptionsPopUp/previewBtn\nwait 1");
        Assert.Contains("msg: Brochure has not been downloaded", Screen);
        Play("click Warning/submit\nwait 1");
        Assert.True(File.Exists(data + "/brochures/aurora/index.html"));
    }

    [Fact]
    public void J25_PushNotifications()
    {
        Start();
        string token = PlayerPrefs.GetString("push_token");
        // A 64-character push token is expected to be stored at start, and calling Register again
        // should not log the finish callback.
        Assert.Equal(64, token.Length);
        Assert.DoesNotContain("onFinishRegisterForRemoteNotification", Play("tap Data Register\nwait 0.5"));
        PushNotifications push = Get<PushNotifications>("Data");
        // A local notification with a delay of 0 is expected to be delivered within 0.1 s.
        string log = Play("tap Data CreateLocalNotification Reminder null 0 NONE\nwait 0.1");
        Assert.Contains("onReceiveLocalNotification: Reminder", log);
        push.CreateLocalNotification("Later", null, 3600, eNotificationRepeatInterval.NONE);
        push.CreateLocalNotification("Tomorrow", null, 86400, eNotificationRepeatInterval.DAY);
        // Cancelling by ID removes only the first scheduled notification; calling with no argument
        // removes every one.
        push.CancelLocalNotification(NPBinding.NotificationService.scheduled[0].ID);
        Assert.Equal("Tomorrow", NPBinding.NotificationService.scheduled.Single().AlertBody);
        push.CancelLocalNotification();
        Assert.Empty(NPBinding.NotificationService.scheduled);
        // Delivering with both flags set is expected to log the launch callback; clearing should
        // empty the delivered list, and unregistering should log the old token and clear it.
        NPBinding.NotificationService.Deliver(new CrossPlatformNotification { AlertBody = "Opened", AndroidProperties = new CrossPlatformNotification.AndroidSpecificProperties() }, true, true);
        Assert.Contains("onLaunchWithRemoteNotification: Opened", Output);
        Play("tap Data ClearNotifications");
        Assert.Empty(NPBinding.NotificationService.delivered);
        Assert.Contains("onUnRegisterFromRemoteNotification: " + token, Play("tap Data UnRegister"));
        Assert.Equal(string.Empty, PlayerPrefs.GetString("push_token"));
    }

    [Fact]
    public void J26_InAppBrowserHelpers()
    {
        Start();
        // Single requires exactly one output line running the alert, although two callbacks were
        // sent.
        string log = Play("tap Browser OnButtonClicked\ntap Browser OnClearCacheClicked\ntap Browser JSCallback ping\ntap Browser JSCallback pong");
        Assert.Contains("[InAppBrowser] open http://www.google.com title: InAppBrowser example", log);
        Assert.Contains("[InAppBrowser] cache cleared", log);
        Assert.Single(log.Split('\n'), l => l == "[InAppBrowser] run alert('pong!')");
    }

    [Fact]
    public void J27_VRCameraHelpers()
    {
        UpToVR();
        CardboardCamera camera = CardboardCamera.INSTANCE;
        // The toggle is expected to swap cardboard mode for tracking, and the camera's yaw should
        // follow the head's 50.
        Play("click VR/startBtn\nwait 1\nclick VR/toggleVrBtn\nhead 10 50 0\nwait 0.1");
        Assert.True(camera.trackingEnabled && !camera.isCardboardEnabled);
        Assert.Equal(50f, camera.transform.eulerAngles.y, 1);
        Transform ui = Find("VR/cardboardUI").transform;
        // The UI is expected to turn toward the head gradually: part-way after 0.1 s, and at 50
        // (whole degrees) after 2 s.
        Play("wait 0.1");
        Assert.InRange(ui.eulerAngles.y, 1f, 49f);
        Play("wait 2");
        Assert.Equal(50f, ui.eulerAngles.y, 0);
        Assert.False(UserPresent.INSTANCE.isMoving);
        // A turn from 50 to 120 is expected to count as moving only after about half a second, and
        // to stop counting a second later.
        Play("head 10 120 0\nwait 0.1");
        Assert.False(UserPresent.INSTANCE.isMoving);
        Play("wait 0.5");
        Assert.True(UserPresent.INSTANCE.isMoving);
        Play("wait 1");
        Assert.False(UserPresent.INSTANCE.isMoving);
        // 359 to 1 is a 2-degree turn across the wrap, so it must not count as moving.
        Play("head 10 359 0\nwait 1\nhead 10 1 0\nwait 0.5");
        Assert.False(UserPresent.INSTANCE.isMoving);
        // Recentering should bring the UI's yaw level with the camera's, and toggling again
        // returns to cardboard mode with tracking off.
        camera.DoRecenter();
        Assert.Equal(camera.transform.eulerAngles.y, ui.eulerAngles.y, 1);
        Play("click VR/toggleVrBtn\nwait 0.1");
        Assert.True(camera.isCardboardEnabled && !camera.trackingEnabled);
    }

    [Fact]
    public void J28_UIWidgets()
    {
        SignIn();
        PickModel(2);
        Dropdown_OBDAREX title = Get<Dropdown_OBDAREX>("DataCapture1/titleDropdown");
        // Opening the dropdown lists all six titles; picking Mx should set the label and close the
        // list.
        Play("click DataCapture1/titleDropdown");
        Assert.Contains("options: Mr, Mrs, Miss, Ms, Dr, Mx", Screen);
        Play("pick DataCapture1/titleDropdown Mx");
        Assert.Equal("Mx", title.selected.text);
        Assert.False(title.options.activeSelf);
        Assert.Contains("customerInfo/text: MODEL SELECTED: Meridian", Screen);

        Play("key Escape\nwait 1");
        // Back on ModelSelect, the container's content height should be 1200 and its width capped
        // at 1000.
        Resize resize = Get<Resize>("ModelSelect/modelContainer");
        Assert.Equal(1200f, resize.content.sizeDelta.y);
        MaxWidth maxWidth = Get<MaxWidth>("ModelSelect/modelContainer");
        Assert.Equal(1000f, ((RectTransform)maxWidth.transform).sizeDelta.x);

        // The first touch moves 400 along the first axis, the second barely moves, and the third
        // drops 500 on the second; they should log swipe right, tap and swipe down.
        string swipes = Play("key Escape\nwait 1\ntouch 500 500 900 520\ntouch 500 500 510 505\ntouch 500 900 500 400");
        Assert.Contains("SwipeListener: swipe right", swipes);
        Assert.Contains("SwipeListener: tap", swipes);
        Assert.Contains("SwipeListener: swipe down", swipes);

        // The checkmark sprite should swap between ticked and blank with the toggle, and the
        // spinner's finish event should reach an added listener.
        Play("toggle Terms/agreeToggle on");
        Assert.Equal("ticked", Get<Image>("Terms/agreeToggle/Checkmark").sprite.name);
        Play("toggle Terms/agreeToggle off");
        Assert.Equal("blank", Get<Image>("Terms/agreeToggle/Checkmark").sprite.name);
        Get<SpinnerFinished>("VR/spinner").onFinished.AddListener(() => Debug.Log("spinner finished"));
        Assert.Contains("spinner finished", Play("tap VR/spinner SpinnerFinishedAnim"));
    }

    [Fact]
    public void J29_AVProDemoScripts()
    {
        // The AVPro demo objects in the scene are expected to load a 4108-byte buffer and turn the
        // demo object within a second.
        Start();
        Assert.Contains("[gui] Currently Playing: buffer (4108 bytes)", Screen);
        Assert.Equal("Load From Buffer", Get<RenderHeads.Media.AVProVideo.Demos.DemoInfo>("VideoDemo")._title);
        Quaternion before = Find("VideoDemo").transform.rotation;
        Play("wait 1");
        Assert.NotEqual(before.eulerAngles, Find("VideoDemo").transform.rotation.eulerAngles);
    }

    [Fact]
    public void J30_NavigationLibrary()
    {
        SignIn();
        // After 0.1 s the transition has not finished, so Home is still on top; after a second the
        // Warning shows with exactly one OVERLAY_COVER.
        Play("click Home/startBtn\nwait 0.1");
        Assert.Equal("Home", Top);
        Play("wait 1");
        Assert.Equal("Warning", Top);
        Assert.Single(GameObject.FindGameObjectsWithTag("OVERLAY_COVER"));
        Assert.True(Find("Warning/submit").activeSelf && Find("Warning/cancel").activeSelf);
        Play("click Warning/cancel\nwait 1\nclick ModelSelect/modelContainer/#2/button\nwait 1");
        Assert.Empty(GameObject.FindGameObjectsWithTag("OVERLAY_COVER"));
        RectTransform content = (RectTransform)Get<UIManagerPanel>("DataCapture1").content;
        // Focusing the first-name field should raise the content above half the screen within 0.5
        // s, and unfocusing should drop it back to 0.
        Get<InputField>("DataCapture1/firstnameInputField").isFocused = true;
        Play("wait 0.5");
        Assert.True(content.anchorMin.y > 0.5f);
        Get<InputField>("DataCapture1/firstnameInputField").isFocused = false;
        Play("wait 0.5");
        Assert.Equal(0f, content.anchorMin.y);
        Play("tap Canvas PopToPanelWithIdentifier Home\nwait 1");
        Assert.Equal(new[] { "Load", "Home" }, UIManager.INSTANCE.stack.Select(p => p.name));
        // With no segue direction, Privacy is expected on top straight after the click, without
        // waiting.
        Get<UIManagerPanel>("Privacy").segueDirection = UIManager.segueDirection_t.NONE;
        Play("click Home/privacyBtn");
        Assert.Equal("Privacy", Top);
        Play("tap Canvas PopToRoot\nwait 1");
        Assert.Equal(new[] { "Load" }, UIManager.INSTANCE.stack.Select(p => p.name));
        // Passing null for the cancel action is expected to hide the cancel button.
        Play("tap Canvas ShowWarning Note Saved OKAY null null\nwait 1");
        Assert.False(Find("Warning/cancel").activeSelf);
    }
}
