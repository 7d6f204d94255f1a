// The example host's scene: what the Unity project's scene and prefabs hold, built in code.
// Every panel sits under the UIManager's canvas with a Content child and the objects its public
// fields reference, named after the fields; what the Inspector would wire is wired here.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LordaRia.UINavigation;
using LordaRia.XR;
using RenderHeads.Media.AVProVideo;
using RenderHeads.Media.AVProVideo.Demos;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Dir = LordaRia.UINavigation.UIManager.segueDirection_t;

/// <summary>
/// Builds the whole scene in code. `_canvas` is the parent of every panel and of the nav bar.
/// `_blank` is the shared plain sprite, which `Host` omits from button lines by its name.
/// </summary>
public static class Scene
{
    static Transform _canvas;
    static Sprite _blank;

    /// <summary>Builds the scene, then wakes it as Unity does once every object exists.</summary>
    public static void Load()
    {
        // `Reset` clears any earlier scene. `loading` is raised before `Build` and `LoadScene`
        // follows it, so the components wake only after every field in `Build` has been wired.
        EngineLoop.Reset();
        EngineLoop.loading = true;
        Build();
        EngineLoop.LoadScene();
    }

    static void Build()
    {
        // The name "blank" is what `Host` checks to leave plain sprites out of button lines.
        _blank = Sprite.Create(new Texture2D(4, 4) { name = "blank" }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        // The root is deactivated so the templates under it stay inactive. They are only handed to
        // panels through their prefab fields.
        Transform prefabs = Go("Prefabs", null).transform;
        prefabs.gameObject.SetActive(false);

        var dataObject = Go("Data", null);
        Data data = dataObject.AddComponent<Data>();
        dataObject.AddComponent<DataImporter>();
        dataObject.AddComponent<DataQue>();
        PushNotifications push = dataObject.AddComponent<PushNotifications>();
        // Every public `UnityEvent` field of `PushNotifications` gets an instance if none exists.
        // String and notification events also get a listener that logs the field name and value,
        // so pushes show in the output.
        foreach (FieldInfo f in typeof(PushNotifications).GetFields().Where(f => typeof(UnityEventBase).IsAssignableFrom(f.FieldType)))
        {
            // Copied to a local so each listener logs its own field's name.
            string eventName = f.Name;
            object unityEvent = f.GetValue(push) ?? Activator.CreateInstance(f.FieldType);
            f.SetValue(push, unityEvent);
            if (unityEvent is StringEvent s) s.AddListener(v => Debug.Log(eventName + ": " + v));
            if (unityEvent is NotificationEvent n) n.AddListener(v => Debug.Log(eventName + ": " + v.AlertBody));
        }

        var cameraObject = Go("VRCamera", null);
        cameraObject.AddComponent<Camera>();
        CardboardCamera cardboard = cameraObject.AddComponent<CardboardCamera>();
        cameraObject.AddComponent<UserPresent>();

        var canvasObject = Go("Canvas", null);
        _canvas = canvasObject.transform;
        UIManager ui = canvasObject.AddComponent<UIManager>();
        // The cover is black at 60% opacity.
        ui.coverColor = new Color(0, 0, 0, 0.6f);

        // Load
        var load = Panel<UIManagerPanel>("Load", Dir.NONE);
        load.showBackButton = false;
        Transform c = Content(load);
        Image barBack = Add<Image>(c, "progressBarBack");
        data.progressBar = Add<Image>(barBack.transform, "progressBar");
        data.progressBar.fillAmount = 0;
        data.progressLabel = Label(c, "progressLabel", "Fetching content...");
        data.percentLabel = Label(c, "percentLabel");
        ui.initialPanel = load.gameObject;

        // Login and Forgot
        var login = Panel<Login>("Login");
        login.showBackButton = false;
        login.disableNativeBack = true;
        c = Content(login);
        login.emailInputField = Field(c, "emailInputField", "Email");
        login.passwordInputField = Field(c, "passwordInputField", "Password");
        login.emailPopUp = PopUp(c, "emailPopUp", "Please enter a valid email address");
        login.spinner = Go("spinner", c);
        login.loginBtn = Btn(c, "loginBtn", "LOG IN", login.LogIn).gameObject;
        // The identifier given to `PerformSegueWithIdentifier` is the name of the panel built just
        // below.
        Btn(c, "forgotBtn", "Forgot password?", () => UIManager.INSTANCE.PerformSegueWithIdentifier("Forgot"));
        // Typing in either field clears that field's error pop-up through the panel's own clear
        // method.
        login.emailInputField.onValueChanged.AddListener(v => login.ClearEmailErrors());
        login.passwordInputField.onValueChanged.AddListener(v => login.ClearPasswordErrors());

        var forgot = Panel<Forgot>("Forgot");
        c = Content(forgot);
        forgot.emailInputField = Field(c, "emailInputField", "Email");
        forgot.emailPopUp = PopUp(c, "emailPopUp", "Please enter a valid email address");
        Btn(c, "recoverBtn", "RESET PASSWORD", forgot.Recover);
        forgot.emailInputField.onValueChanged.AddListener(v => forgot.ClearEmailErrors());

        // Home
        var home = Panel<Home>("Home");
        c = Content(home);
        home.image = Add<Image>(c, "image");
        home.dealerName = Label(c, "dealerName");
        home.queInfo = Label(c, "queInfo");
        Btn(c, "startBtn", "START", () => UIManager.INSTANCE.PerformSegueWithIdentifier("ModelSelect"));
        home.adminBtn = Btn(c, "adminBtn", "ADMIN", () => UIManager.INSTANCE.PerformSegueWithIdentifier("Passcode")).gameObject;
        Btn(c, "privacyBtn", "PRIVACY", () => UIManager.INSTANCE.PerformSegueWithIdentifier("Privacy"));
        Btn(c, "contactBtn", "CONTACT US", data.ContactUsBtn);
        // Every gesture of the swipe listener logs a line naming it, so touch actions on Home show
        // which gesture was detected.
        SwipeListener swipe = home.gameObject.AddComponent<SwipeListener>();
        swipe.detectUpDown = true;
        swipe.tap = Logged("tap"); swipe.swipeLeft = Logged("swipe left"); swipe.swipeRight = Logged("swipe right");
        swipe.swipeUp = Logged("swipe up"); swipe.swipeDown = Logged("swipe down");
        data.home = home;
        // Starts with an empty list of background images.
        home.backgroundImages = new System.Collections.Generic.List<Texture2D>();

        // Model list
        var modelSelect = Panel<ModelSelect>("ModelSelect");
        c = Content(modelSelect);
        // The badge's button runs `DownloadAllTheVR`, and the count label sits inside a circle
        // child of the badge.
        Button badge = Btn(c, "vrBadge", "", modelSelect.DownloadAllTheVR);
        modelSelect.vrNumberLabel = Label(Go("vrBadgeCircle", badge.transform).transform, "vrNumberLabel");
        modelSelect.modelContainer = Go("modelContainer", c).transform;
        ((RectTransform)modelSelect.modelContainer).anchorMin = ((RectTransform)modelSelect.modelContainer).anchorMax = ((RectTransform)modelSelect.modelContainer).pivot = new Vector2(0.5f, 1f);
        Resize resize = modelSelect.modelContainer.gameObject.AddComponent<Resize>();
        resize.content = (RectTransform)modelSelect.modelContainer;
        resize.minHeight = 400;
        resize.maxHeight = 1600;
        modelSelect.modelContainer.gameObject.AddComponent<MaxWidth>().maxWidth = 1000;
        // The row template is 1000 by 300, anchored at top centre. It has a `CanvasGroup` and
        // children button, image, description, a progress bar nested in its backing, and two TMP
        // logos.
        var row = Go("ModelListBtn", prefabs);
        ((RectTransform)row.transform).anchorMin = ((RectTransform)row.transform).anchorMax = new Vector2(0.5f, 1f);
        ((RectTransform)row.transform).sizeDelta = new Vector2(1000, 300);
        row.AddComponent<CanvasGroup>();
        ModelListBtn listBtn = row.AddComponent<ModelListBtn>();
        listBtn.button = Btn(row.transform, "button", "", null);
        listBtn.image = Add<Image>(row.transform, "image");
        listBtn.description = Label(row.transform, "description");
        listBtn.progress = Add<Image>(Add<Image>(row.transform, "progressBack").transform, "progress");
        listBtn.vrLogo = Add<TextMeshProUGUI>(row.transform, "vrLogo");
        listBtn.vrLogo.text = "VR";
        listBtn.KMIlogo = Add<TextMeshProUGUI>(row.transform, "KMIlogo");
        listBtn.KMIlogo.text = "KMI";
        modelSelect.modelListBtnPrefab = listBtn;
        data.modelSelect = modelSelect;

        // Lead capture
        GameObject optionPrefab = Go("DD_Option", prefabs);
        optionPrefab.AddComponent<Button>();
        optionPrefab.AddComponent<DD_Option>().title = Label(optionPrefab.transform, "title");

        // The four capture pages are named DataCapture1 to DataCapture4, each carrying its page
        // index and a customer header.
        var page1 = Capture(1);
        c = Content(page1);
        // The title dropdown offers six titles and clears the title error whenever a value is
        // picked.
        page1.titleDropdown = Dropdown(c, "titleDropdown", "Title", optionPrefab, "Mr", "Mrs", "Miss", "Ms", "Dr", "Mx");
        page1.titleDropdown.onValueUpdated.AddListener(page1.ClearTitleErrors);
        page1.firstnameInputField = Field(c, "firstnameInputField", "First name");
        page1.surnameInputField = Field(c, "surnameInputField", "Surname");
        page1.firstnameInputField.onValueChanged.AddListener(v => page1.ClearFirstNameErrors());
        page1.surnameInputField.onValueChanged.AddListener(v => page1.ClearSurNameErrors());
        Btn(c, "nextBtn", "NEXT", page1.Next);

        var page2 = Capture(2);
        c = Content(page2);
        page2.phoneInputField = Field(c, "phoneInputField", "Telephone");
        page2.phonePopUp = PopUp(c, "phonePopUp", "Please enter a valid phone number");
        page2.emailInputField = Field(c, "emailInputField", "Email");
        page2.emailPopUp = PopUp(c, "emailPopUp", "Please enter a valid email address");
        page2.postcodeInputField = Field(c, "postcodeInputField", "Postcode");
        page2.postcodePopUp = PopUp(c, "postcodePopUp", "Please enter a valid postcode");
        page2.phoneInputField.onValueChanged.AddListener(v => page2.ClearPhoneErrors());
        page2.emailInputField.onValueChanged.AddListener(v => page2.ClearEmailErrors());
        page2.postcodeInputField.onValueChanged.AddListener(v => page2.ClearPostcodeErrors());
        Btn(c, "nextBtn", "NEXT", page2.Next);

        var page3 = Capture(3);
        c = Content(page3);
        page3.contentFitter = c.gameObject.AddComponent<ContentSizeFitter>();
        page3.optInPolicy = Add<TextMeshProUGUI>(c, "optInPolicy");
        page3.emailToggle = Tog(c, "emailToggle", "EMAIL", page3.EmailToggleBtn);
        page3.smsToggle = Tog(c, "smsToggle", "SMS", page3.SmsToggleBtn);
        page3.phoneToggle = Tog(c, "phoneToggle", "PHONE", page3.PhoneToggleBtn);
        page3.optInConfirmBtnText = Btn(c, "nextBtn", "NEXT", page3.Next).GetComponentInChildren<Text>();

        var page4 = Capture(4);
        c = Content(page4);
        // Each label is stored in the public `DataCapture` field of the same name. A field missing
        // under that name makes `GetField` return null, and `SetValue` then throws.
        foreach (string field in new[] { "dealer", "title", "firstname", "surname", "phone", "email", "postcode" })
            typeof(DataCapture).GetField(field).SetValue(page4, Label(c, field));
        Btn(c, "nextBtn", "CONFIRM", page4.Next);

        // The postcode lookup fades in as an overlay. Dealer rows are built from the
        // `DealerOptionBtn` template with a title, description and SELECT button.
        var lookUp = Panel<PostcodeLookUp>("PostcodeLookUp", Dir.FADE, true);
        c = Content(lookUp);
        lookUp.contentView = Go("contentView", c).transform;
        var dealerRow = Go("DealerOptionBtn", prefabs);
        DealerOptionBtn dealerBtn = dealerRow.AddComponent<DealerOptionBtn>();
        dealerBtn.title = Label(dealerRow.transform, "title");
        dealerBtn.description = Label(dealerRow.transform, "description");
        dealerBtn.button = Btn(dealerRow.transform, "button", "SELECT", null);
        lookUp.dealerOptionBtnPrefab = dealerBtn;

        // Experience options and pop-ups
        var options = Panel<ExperienceOptions>("ExperienceOptions");
        c = Content(options);
        CustomerHeader(c);
        // The header is stored as its `GameObject`, not its `Text`.
        options.header = Label(c, "header", "WHAT WOULD YOU LIKE TO DO?").gameObject;
        options.vrToggle = Tog(c, "vrToggle", "VR EXPERIENCE", options.VRToggle);
        options.testDriveToggle = Tog(c, "testDriveToggle", "BOOK A TEST DRIVE", options.TestDriveToggle);
        options.brouchureToggle = Tog(c, "brouchureToggle", "DIGITAL BROCHURE", options.DigitalBrochureToggle);
        options.kmiToggle = Tog(c, "kmiToggle", "KEEP ME INFORMED", options.KmiToggle);
        Btn(c, "nextBtn", "NEXT", options.NextBtn);

        var brochure = Panel<BrochureOptionsPopUp>("BrochureOptionsPopUp", Dir.FADE, true);
        c = Content(brochure);
        // The pop-up holds the options panel's brochure toggle, so it acts on that toggle rather
        // than one of its own. The test drive pop-up below does the same with `testDriveToggle`.
        brochure.brochureToggle = options.brouchureToggle;
        brochure.emailToggle = Tog(c, "emailToggle", "EMAIL", null);
        // The SMS toggle passes its new value to `ClearPhoneErrors`. The email toggle has no
        // listener of its own beyond its image swap.
        brochure.smsToggle = Tog(c, "smsToggle", "SMS", v => brochure.ClearPhoneErrors(v));
        brochure.phoneInputField = Field(c, "phoneInputField", "Telephone");
        brochure.phonePopUp = PopUp(c, "phonePopUp", "Please enter a valid phone number");
        brochure.previewBtn = Btn(c, "previewBtn", "PREVIEW", brochure.PreviewBtn).GetComponent<Image>();
        Btn(c, "sendBtn", "SEND", brochure.Send);
        Btn(c, "cancelBtn", "CANCEL", brochure.Cancel);

        var testDrive = Panel<TestDrivePhonePopUp>("TestDrivePhonePopUp", Dir.FADE, true);
        c = Content(testDrive);
        testDrive.phoneToggle = options.testDriveToggle;
        testDrive.phoneInputField = Field(c, "phoneInputField", "Telephone");
        testDrive.phonePopUp = PopUp(c, "phonePopUp", "Please enter a valid phone number");
        testDrive.phoneInputField.onValueChanged.AddListener(v => testDrive.ClearPhoneErrors(false));
        Btn(c, "confirmBtn", "BOOK", testDrive.Confirm);
        Btn(c, "cancelBtn", "CANCEL", testDrive.Cancel);

        // Both dropdowns start with no choices. A change of make calls `SetupModelDropDown`, and
        // SUBMIT and CANCEL share one handler.
        var makeModel = Panel<MakeModelPopUp>("MakeModelPopUp", Dir.FADE, true);
        c = Content(makeModel);
        makeModel.makeDropdown = Dropdown(c, "makeDropdown", "Current make", optionPrefab);
        makeModel.modelDropdown = Dropdown(c, "modelDropdown", "Current model", optionPrefab);
        makeModel.makeDropdown.onValueUpdated.AddListener(makeModel.SetupModelDropDown);
        Btn(c, "submitBtn", "SUBMIT", makeModel.SubmitCancelBtn);
        Btn(c, "cancelBtn", "CANCEL", makeModel.SubmitCancelBtn);

        // Terms and VR
        var terms = Panel<Terms>("Terms");
        c = Content(terms);
        terms.contentSizeFitter = c.gameObject.AddComponent<ContentSizeFitter>();
        // The two terms toggles have no listener of their own. Only AGREE calls into the panel.
        terms.agreeToggle = Tog(c, "agreeToggle", "I AGREE TO THE TERMS", null);
        terms.parentToggle = Tog(c, "parentToggle", "I AM THE PARENT OR GUARDIAN AND AGREE", null);
        terms.agreeBtn = Btn(c, "agreeBtn", "AGREE", terms.AgreeBtn);

        var vr = Panel<VR>("VR");
        vr.disableNativeBack = true;
        c = Content(vr);
        Btn(c, "startBtn", "START VR", vr.StartVR);
        // The video sphere and the cardboard UI are children of the VR panel itself, not of its
        // Content. `Host.Find` reaches them as "VR/cardboardUI/…".
        vr.videoSphere = Go("videoSphere", vr.transform);
        vr.vcr = vr.gameObject.AddComponent<ImmersiveVCR>();
        vr.vcr._sphere = vr.videoSphere.transform;
        vr.vcr._videoPlayer = vr.videoSphere.AddComponent<MediaPlayer>();
        // Only the finished-playing event is acted on. It calls `VideoFinished`, and every other
        // media event is ignored.
        vr.vcr._videoPlayer.Events.AddListener((player, type, error) => { if (type == MediaPlayerEvent.EventType.FinishedPlaying) vr.VideoFinished(); });
        // The cardboard UI and its align, confirm, countdown and thank-you panels all start
        // inactive. Their labels and buttons stay hidden from `Screen` until something activates
        // them.
        vr.cardboardUI = Go("cardboardUI", vr.transform, false);
        vr.anim = vr.cardboardUI.AddComponent<Animator>();
        vr.cardboardUI.AddComponent<FollowCamera>().followCamera = cameraObject.transform;
        vr.audioSource = vr.gameObject.AddComponent<AudioSource>();
        vr.alignClip = new AudioClip { name = "align" };
        vr.countClip = new AudioClip { name = "count" };
        vr.crossHair = Go("crossHair", vr.cardboardUI.transform, false);
        Button toggleVr = Btn(vr.cardboardUI.transform, "toggleVrBtn", "CARDBOARD / TRACKING", null);
        toggleVr.onClick.AddListener(toggleVr.gameObject.AddComponent<ToggleVr>().ToggleVR);
        vr.alignPanel = Go("alignPanel", vr.cardboardUI.transform, false);
        Label(vr.alignPanel.transform, "alignText", "LOOK AT THE SPINNER AND HOLD STILL");
        // When the alignment spinner finishes, `GotoConfirmPage` runs.
        SpinnerFinished spinner = Go("spinner", vr.alignPanel.transform).AddComponent<SpinnerFinished>();
        spinner.onFinished = new UnityEvent();
        spinner.onFinished.AddListener(vr.GotoConfirmPage);
        vr.confrimPanel = Go("confrimPanel", vr.cardboardUI.transform, false);
        Label(vr.confrimPanel.transform, "confirmText", "IS THE VIEW CENTRED?");
        Btn(vr.confrimPanel.transform, "yesBtn", "YES", vr.YesBtn);
        Btn(vr.confrimPanel.transform, "noBtn", "NO", vr.NoBtn);
        vr.countdownPanel = Go("countdownPanel", vr.cardboardUI.transform, false);
        vr.modelText = Label(vr.countdownPanel.transform, "modelText");
        vr.countdownText = Label(vr.countdownPanel.transform, "countdownText");
        vr.thankYouPanel = Go("thankYouPanel", vr.cardboardUI.transform, false);
        Label(vr.thankYouPanel.transform, "thankYouText", "THANK YOU");
        // The cardboard UI is registered with the camera for recentring, with no rotation offset.
        cardboard.objectsToRecenter.Add(new CardboardCamera.videoObjects_t { objectToCenter = vr.cardboardUI.transform, rotationOffset = Vector3.zero });

        // Rate and end of the lead
        var rate = Panel<Rate>("Rate");
        c = Content(rate);
        CustomerHeader(c);
        rate.starRating = Go("starRating", c).AddComponent<StarRating>();
        // Both star sprites use an empty rect over a 4 by 4 texture named for `Host`'s sprite
        // display.
        rate.starRating.empty_star = Sprite.Create(new Texture2D(4, 4) { name = "empty_star" }, new Rect(), Vector2.zero);
        rate.starRating.filled_star = Sprite.Create(new Texture2D(4, 4) { name = "filled_star" }, new Rect(), Vector2.zero);
        // Builds five star buttons, star1 to star5. Each click passes its own number, so star3
        // calls `ImageClickedAtIndex(3)`. The stars' images form the rating's array in that order.
        rate.starRating.stars = Enumerable.Range(1, 5).Select(i =>
        {
            Button star = Btn(rate.starRating.transform, "star" + i, "", () => rate.starRating.ImageClickedAtIndex(i));
            return star.GetComponent<Image>();
        }).ToArray();
        rate.addHeader = Label(c, "addHeader", "WOULD YOU ALSO LIKE:").gameObject;
        rate.testdriveToggle = Tog(c, "testdriveToggle", "BOOK A TEST DRIVE", null);
        rate.brouchureToggle = Tog(c, "brouchureToggle", "DIGITAL BROCHURE", rate.DigitalBrochureToggle);
        Btn(c, "nextBtn", "NEXT", rate.NextBtn);

        var end = Panel<EndChoices>("EndChoices");
        c = Content(end);
        CustomerHeader(c);
        end.modelsButton = Btn(c, "modelsButton", "ADD ANOTHER MODEL", end.ModelsBtn).gameObject;
        Btn(c, "additionalBtn", "ADD A NOTE", end.AdditionalOptions);
        Btn(c, "submitBtn", "SUBMIT", end.SubmitBtn);

        // This overlay is a plain panel, but its note field belongs to `EndChoices`. SUBMIT runs
        // the same `SubmitBtn` as the end panel, and CLOSE pops this overlay.
        var additional = Panel<UIManagerPanel>("AdditionalInfo", Dir.FADE, true);
        c = Content(additional);
        end.noteInputField = Field(c, "noteInputField", "Additional information");
        end.noteInputField.onValueChanged.AddListener(end.NoteUpdated);
        Btn(c, "submitBtn", "SUBMIT", end.SubmitBtn);
        Btn(c, "closeBtn", "CLOSE", () => UIManager.INSTANCE.PopPanelFromStack());

        // Its DONE button is added at the nav bar step, because it calls `nav.Home` and the nav
        // bar is built later.
        var submitted = Panel<UIManagerPanel>("Submited");
        c = Content(submitted);
        Label(c, "thankYou", "THANK YOU, THE LEAD HAS BEEN SUBMITTED");

        // Admin
        var passcode = Panel<Passcode>("Passcode");
        c = Content(passcode);
        passcode.passcodeInputField = Field(c, "passcodeInputField", "Admin PIN");
        passcode.spinner = Go("spinner", c);
        passcode.loginBtn = Btn(c, "loginBtn", "LOG IN", passcode.LoginBtn).gameObject;
        Btn(c, "resetBtn", "RESET PIN", () => UIManager.INSTANCE.PerformSegueWithIdentifier("PasscodeReset"));

        var reset = Panel<PasscodeReset>("PasscodeReset");
        c = Content(reset);
        reset.passcodeInputField = Field(c, "passcodeInputField", "New admin PIN");
        reset.passwordInputField = Field(c, "passwordInputField", "Account password");
        reset.spinner = Go("spinner", c);
        reset.resetBtn = Btn(c, "resetBtn", "RESET", reset.ResetBtn).gameObject;

        GameObject choicePrefab = Go("ModelChoiceBtn", prefabs);
        ModelChoiceBtn choice = choicePrefab.AddComponent<ModelChoiceBtn>();
        choice.img = choicePrefab.AddComponent<Image>();
        choicePrefab.AddComponent<Button>().onClick.AddListener(choice.Toggle);
        choice.label = Label(choicePrefab.transform, "label");

        // Graph is created before the dashboard so the dashboard's buttons can capture it. Its
        // content is filled in after the dashboard.
        var graph = Panel<Graph>("Graph");
        var dashboard = Panel<AdminDashboard>("AdminDashboard");
        c = Content(dashboard);
        AdminHeader(c);
        dashboard.updateLabel = Label(c, "updateLabel");
        dashboard.brouchuerCountLabel = Label(c, "brouchuerCountLabel", "0");
        dashboard.vrCountLabel = Label(c, "vrCountLabel", "0");
        dashboard.userContainer = Go("userContainer", c).transform;
        GameObject listName = Go("ListName", prefabs);
        listName.AddComponent<CanvasGroup>();
        listName.AddComponent<ListName>().label = Label(listName.transform, "label");
        dashboard.listNamePrefab = listName;
        // Each graph button first sets the activity type, then segues, so Graph opens already set
        // to that type.
        Btn(c, "vrGraphBtn", "VR EXPERIENCES", () => { graph.SetType("vr_activity"); UIManager.INSTANCE.PerformSegueWithIdentifier("Graph"); });
        Btn(c, "brochureGraphBtn", "DIGITAL BROCHURES", () => { graph.SetType("brochure_activity"); UIManager.INSTANCE.PerformSegueWithIdentifier("Graph"); });
        Btn(c, "mostActiveBtn", "MOST ACTIVE LEADS", () => UIManager.INSTANCE.PerformSegueWithIdentifier("MostActive"));

        c = Content(graph);
        AdminHeader(c);
        graph.header = Label(c, "header");
        graph.flowLayout = Go("flowLayout", c).transform;
        graph.monthScroller = Go("monthScroller", c).AddComponent<ScrollRect>();
        graph.monthScroller.gameObject.AddComponent<CanvasGroup>();
        graph.horzontalLayout = Go("horzontalLayout", graph.monthScroller.transform).transform;
        graph.modelChoicePrefab = choicePrefab;
        graph.monthChoicePrefab = Go("MonthChoice", prefabs);
        graph.monthChoicePrefab.AddComponent<Text>();
        GameObject graphObject = Go("graph", c);
        graph.graphMakerHelper = graphObject.AddComponent<GraphMakerHelper>();
        graph.graphMakerHelper.graph = graphObject.AddComponent<WMG_Axis_Graph>();
        graph.graphMakerHelper.seriesContainer = graphObject.transform;
        // At most three series, drawn from four colours.
        graph.graphMakerHelper.seriesCountLimit = 3;
        graph.graphMakerHelper.colours = new System.Collections.Generic.List<Color> { new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.6f, 0.9f), new Color(0.3f, 0.8f, 0.3f), new Color(0.9f, 0.7f, 0.1f) };

        var mostActive = Panel<MostActive>("MostActive");
        c = Content(mostActive);
        AdminHeader(c);
        // The date fields forward each typed value through their own update methods and share one
        // end-edit handler. `Host`'s type action fires both kinds.
        mostActive.startDateInput = Field(c, "startDateInput", "dd/mm/yyyy");
        mostActive.endDateInput = Field(c, "endDateInput", "dd/mm/yyyy");
        mostActive.startDateInput.onValueChanged.AddListener(mostActive.InputFieldStartUpdated);
        mostActive.endDateInput.onValueChanged.AddListener(mostActive.InputFieldEndUpdated);
        mostActive.startDateInput.onEndEdit.AddListener(mostActive.InputFieldEnded);
        mostActive.endDateInput.onEndEdit.AddListener(mostActive.InputFieldEnded);
        mostActive.flowLayout = Go("flowLayout", c).transform;
        mostActive.modelChoicePrefab = choicePrefab;
        mostActive.userContainer = Go("userContainer", c).transform;
        mostActive.textPrefab = Go("LeadText", prefabs);
        mostActive.textPrefab.AddComponent<Text>();

        // FAQ and policies
        GameObject faqButton = Go("FAQButton", prefabs);
        faqButton.AddComponent<Button>();
        Add<TextMeshProUGUI>(faqButton.transform, "label");
        var faqCategory = Panel<FAQCatagory>("FAQCatagory");
        c = Content(faqCategory);
        faqCategory.faqButtonPrefab = faqButton;
        faqCategory.faqButtonContainer = Go("faqButtonContainer", c).transform;
        var faq = Panel<FAQ>("FAQ");
        c = Content(faq);
        faq.faqButtonPrefab = faqButton;
        faq.faqButtonContainer = Go("faqButtonContainer", c).transform;
        // The category panel holds the FAQ panel. The answer panel is a plain panel whose header
        // and body fields belong to FAQ.
        faqCategory.faq = faq;
        var answer = Panel<UIManagerPanel>("FAQAnswer");
        c = Content(answer);
        faq.answerHeader = Label(c, "answerHeader");
        faq.answerBody = Add<TextMeshProUGUI>(c, "answerBody");

        var privacy = Panel<Privacy>("Privacy");
        c = Content(privacy);
        privacy.contentSizeFitter = c.gameObject.AddComponent<ContentSizeFitter>();
        // The policy and disclaimer texts are stored on `Data`, though they sit on the Privacy
        // panel.
        data.privacyPolicy = Add<TextMeshProUGUI>(c, "privacyPolicy");
        data.disclaimer = Add<TextMeshProUGUI>(c, "disclaimer");

        var warning = Panel<UIWarning>("Warning", Dir.FADE, true);
        c = Content(warning);
        warning.title = Label(c, "title");
        warning.msg = Label(c, "msg");
        // Submit and cancel get no listener here and start with empty labels.
        warning.submit = Btn(c, "submit", "", null);
        warning.cancel = Btn(c, "cancel", "", null);
        ui.warningPanel = warning;

        // Navigation bar
        var navObject = Go("NavBar", _canvas);
        navObject.AddComponent<Canvas>();
        NavBar nav = navObject.AddComponent<NavBar>();
        ((RectTransform)Go("Content", navObject.transform).transform).sizeDelta = new Vector2(0, 150);
        // The back button gets no listener here. Home and FAQ call the nav bar's own methods.
        nav.backButton = Btn(navObject.transform, "backButton", "BACK", null);
        nav.title = Label(navObject.transform, "title");
        nav.homeBtn = Btn(navObject.transform, "homeBtn", "HOME", nav.Home).gameObject;
        nav.faqBtn = Btn(navObject.transform, "faqBtn", "FAQ", nav.FAQ).gameObject;
        ui.uiNavigationBar = nav;
        Btn(submitted.transform.Find("Content"), "doneBtn", "DONE", nav.Home);

        // Serialized defaults of the Data object
        data.inputBox = _blank;
        // The sprite named "alert" is what `Host` detects to mark an input or dropdown "(alert)".
        // `_blank` is the normal input box.
        data.inputBoxAlert = Sprite.Create(new Texture2D(4, 4) { name = "alert" }, new Rect(), Vector2.zero);
        data.defualtInputColor = new Color(0.2f, 0.2f, 0.2f);
        // Empty models give code that reads the user, customer, vehicle or settings data before
        // any import something to read.
        data.user = new UserModel { name = string.Empty, organisation_type = string.Empty, email = string.Empty, admin_pin = string.Empty, organisation = new OrganisationModel() };
        data.adminData = new AdminModel();
        data.currentCustomer = new CustomerModel { organisation = new OrganisationModel(), models = new System.Collections.Generic.List<CustomerVehicleModel>() };
        data.currentModel = new VehicleModel { customerInfo = new CustomerVehicleModel() };
        data.vehicles = new System.Collections.Generic.List<VehicleModel>();
        data.postcode_locations = new System.Collections.Generic.List<PostcodeModel>();
        data.dealers = new System.Collections.Generic.List<DealerModel>();
        data.app_settings = new AppSettingsModel { homescreen = new HomeScreenModel { background_images = new string[0] }, faq_categories = new FAQCatagoryModel[0], copy_blocks = new CopyModel[0], makes_and_models = new PreviousVehicleModel[0] };

        // In-app browser helpers and the video player demo
        var browser = Go("Browser", null);
        browser.AddComponent<InAppBrowserBridge>();
        browser.AddComponent<BrowserOpener>();
        browser.AddComponent<JSExecute>();

        // A standalone media demo that loads placeholder.mp4 from the program's folder into
        // memory. Its player and file name are private fields, set by reflection.
        var demo = Go("VideoDemo", null);
        MediaPlayer player = demo.AddComponent<MediaPlayer>();
        DemoInfo info = demo.AddComponent<DemoInfo>();
        info._title = "Load From Buffer";
        info._description = "Reads a video file into memory and plays it from there.";
        info._media = player;
        demo.AddComponent<AutoRotate>();
        LoadFromBuffer fromBuffer = demo.AddComponent<LoadFromBuffer>();
        SetPrivate(fromBuffer, "_mp", player);
        SetPrivate(fromBuffer, "_filename", Path.Combine(AppContext.BaseDirectory, "placeholder.mp4"));
        demo.AddComponent<NativeMediaOpen>().player = player;
    }

    /// <summary>
    /// Creates a new event with a single listener that logs the gesture name.
    /// </summary>
    static UnityEvent Logged(string what)
    {
        var e = new UnityEvent();
        e.AddListener(() => Debug.Log("SwipeListener: " + what));
        return e;
    }

    /// <summary>
    /// Only instance non-public fields are found. A missing name makes `GetField` return null, and
    /// `SetValue` then throws.
    /// </summary>
    static void SetPrivate(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// A null parent leaves the object top-level. `active` false creates it inactive.
    /// </summary>
    static GameObject Go(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(Transform parent, string name) where T : Component { return Go(name, parent).AddComponent<T>(); }

    /// <summary>
    /// Every panel sits under the canvas with an empty Content child. It defaults to a right segue
    /// and not being an overlay.
    /// </summary>
    static T Panel<T>(string name, Dir direction = Dir.RIGHT, bool overlay = false) where T : UIManagerPanel
    {
        T panel = Add<T>(_canvas, name);
        panel.segueDirection = direction;
        panel.isOverlay = overlay;
        Go("Content", panel.transform);
        return panel;
    }

    /// <summary>
    /// Builds one of the four capture pages and gives its Content a customer header.
    /// </summary>
    static DataCapture Capture(int page)
    {
        DataCapture capture = Panel<DataCapture>("DataCapture" + page);
        capture.pageIndex = page;
        CustomerHeader(Content(capture));
        return capture;
    }

    /// <summary>
    /// Finds only a direct child named "Content".
    /// </summary>
    static Transform Content(Component panel) { return panel.transform.Find("Content"); }

    /// <summary>
    /// The header is an object with a "text" label child. Its info component is added after the
    /// label exists, on the header object.
    /// </summary>
    static void CustomerHeader(Transform parent) { Label(Go("customerInfo", parent).transform, "text").transform.parent.gameObject.AddComponent<CustomerInfo>(); }
    static void AdminHeader(Transform parent) { Label(Go("adminInfo", parent).transform, "text").transform.parent.gameObject.AddComponent<AdminInfo>(); }

    static Text Label(Transform parent, string name, string text = "")
    {
        Text label = Add<Text>(parent, name);
        label.text = text;
        return label;
    }

    /// <summary>
    /// The pop-up starts inactive, holding one "text" label with the message.
    /// </summary>
    static GameObject PopUp(Transform parent, string name, string message)
    {
        GameObject popUp = Go(name, parent, false);
        Label(popUp.transform, "text", message);
        return popUp;
    }

    /// <summary>
    /// Each button has the blank image, a `Button` and a child label named "Text". `Describe` skips
    /// that label and prints its text on the button's line. A null action leaves the button with no
    /// listener.
    /// </summary>
    static Button Btn(Transform parent, string name, string label, UnityAction onClick)
    {
        GameObject go = Go(name, parent);
        go.AddComponent<Image>().sprite = _blank;
        Button button = go.AddComponent<Button>();
        Label(go.transform, "Text", label);
        if (onClick != null)
            button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// Adds the blank image, then sets the placeholder text.
    /// </summary>
    static InputField Field(Transform parent, string name, string placeholder)
    {
        GameObject go = Go(name, parent);
        go.AddComponent<Image>().sprite = _blank;
        InputField field = go.AddComponent<InputField>();
        ((Text)field.placeholder).text = placeholder;
        return field;
    }

    /// <summary>
    /// The checkmark swap listener is added before the caller's own listener. The checkmark shows
    /// the sprite named "ticked" when on and `_blank` when off.
    /// </summary>
    static Toggle Tog(Transform parent, string name, string label, UnityAction<bool> changed)
    {
        GameObject go = Go(name, parent);
        Toggle toggle = go.AddComponent<Toggle>();
        Label(go.transform, "Label", label);
        ToggleImage toggleImage = go.AddComponent<ToggleImage>();
        toggleImage.image = Add<Image>(go.transform, "Checkmark");
        toggleImage.selectedImage = Sprite.Create(new Texture2D(4, 4) { name = "ticked" }, new Rect(), Vector2.zero);
        toggleImage.deselectedImage = _blank;
        toggle.onValueChanged.AddListener(toggleImage.ToggleValueChanged);
        if (changed != null)
            toggle.onValueChanged.AddListener(changed);
        return toggle;
    }

    /// <summary>
    /// A click on the dropdown's button toggles its options. These sit in an inactive "options"
    /// object with a "content" child, which `Host.Pick` searches for options. The "selected" label
    /// starts with the no-selection text.
    /// </summary>
    static Dropdown_OBDAREX Dropdown(Transform parent, string name, string noSelection, GameObject optionPrefab, params string[] choices)
    {
        GameObject go = Go(name, parent);
        go.AddComponent<Image>().sprite = _blank;
        Dropdown_OBDAREX dropdown = go.AddComponent<Dropdown_OBDAREX>();
        dropdown.onValueUpdated = new UnityEvent();
        dropdown.noSelectionText = noSelection;
        dropdown.selected = Label(go.transform, "selected", noSelection);
        go.AddComponent<Button>().onClick.AddListener(dropdown.ToggleOptions);
        dropdown.options = Go("options", go.transform, false);
        dropdown.content = Go("content", dropdown.options.transform).transform;
        dropdown.optionPrefab = optionPrefab;
        dropdown.mDropdownOptions = choices;
        return dropdown;
    }
}
