/*
 * Tests the app's rules in two ways: by calling model and utility methods directly, and by driving
 * the UI with Play scripts, then reading state through Get, Find, Top, Screen and Output. Seeded
 * tests start offline and load dealers, postcodes and vehicles from data/app-data.json into
 * Data.INSTANCE. Signed-in tests run against the ServerFixture's server. Several tests change
 * process-wide state such as OAuthConfig, PlayerPrefs, environment variables and files saved by
 * ObjectSerialisation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LordaRia.SystemIO;
using LordaRia.UINavigation;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules and error paths that the jobs rest on.</summary>
public class RuleTests : AppTest
{
    public RuleTests(ServerFixture fixture) : base(fixture) { }

    /// <summary>
    /// Re-reads and re-parses the file on every access, so each use gets a fresh JSONObject.
    /// </summary>
    static JSONObject Seed { get { return new JSONObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "app-data.json"))); } }

    /// <summary>The app started offline with the seed's dealers, postcodes and vehicles in memory.</summary>
    void StartWithSeed()
    {
        // The seed assignments come after Start, so they are the collections the later model calls
        // read.
        Start(offline: true);
        Data.INSTANCE.dealers = DealerModel.CreateModel(Seed["dealers"]);
        Data.INSTANCE.postcode_locations = PostcodeModel.CreateModel(Seed["postcode_locations"]);
        Data.INSTANCE.vehicles = VehicleModel.CreateModel(Seed["vehicles"]);
    }

    [Fact]
    public void ClosestDealersByOutcodeWithOrWithoutTheSpace()
    {
        StartWithSeed();
        string[] spaced = DealerModel.GetClosestDealers("M1 2AB").Select(d => d.name).ToArray();
        Assert.Equal(new[] { "Northside Motors", "Aire Valley Garage", "Capital Cars", "Granite City Autos" }, spaced);
        // The lowercase input without a space gives the same list, so the lookup ignores case and
        // the space.
        Assert.Equal(spaced, DealerModel.GetClosestDealers("m12ab").Select(d => d.name));
        // An unknown outcode and a too-short input both give null, not an empty sequence.
        Assert.Null(DealerModel.GetClosestDealers("ZZ9 9ZZ"));
        Assert.Null(DealerModel.GetClosestDealers("AB"));
        // The 260–265 band fixes the scale and formula Distance uses for these two
        // latitude/longitude pairs.
        Assert.InRange(DealerModel.Distance(new Vector2(51.5074f, -0.1278f), new Vector2(53.4808f, -2.2426f)), 260, 265);
        Assert.Null(DealerModel.DealerNameForID(0));
    }

    [Fact]
    public void AdminActivityGroupsByDayOfMonthWithinInclusiveRanges()
    {
        var admin = new AdminModel();
        // The second November model has no model_identifier. activitys flattens one entry per
        // model per date, so that model becomes index 2 (Oct aurora, Nov aurora, Nov unnamed),
        // with an empty identifier.
        admin.CreateModel(new JSONObject(@"{""dates"": [
            {""date"": ""2026-10-01"", ""models"": [{""model_identifier"": ""aurora"", ""vr_views"": 2, ""brochure_requests"": 1, ""user_activity"": [{""name"": ""Ann Lee"", ""unique_id"": ""ann"", ""brochure_views"": 1}]}]},
            {""date"": ""2026-11-01"", ""models"": [{""model_identifier"": ""aurora"", ""vr_views"": 3, ""brochure_requests"": 0, ""user_activity"": [{""name"": ""Ben Ross"", ""unique_id"": ""ben"", ""brochure_views"": 2}]},
                                                  {""vr_views"": 1, ""brochure_requests"": 4, ""user_activity"": [{""name"": ""Ann Lee"", ""unique_id"": ""ann"", ""brochure_views"": 2}]}]},
            {""date"": ""2026-11-30"", ""models"": [{""model_identifier"": ""solstice"", ""vr_views"": 5, ""brochure_requests"": 2, ""user_activity"": []}]}]}"));
        // Keys are day of month only, so October 1 and November 1 merge. VR views: 2 + 3 + 1 = 6
        // on day 1 and 5 on day 30. Both range ends are inclusive.
        Assert.Equal(new Dictionary<int, int> { { 1, 6 }, { 30, 5 } }, admin.GetLeadActivity("vr_activity", null, "2026-10-01", "2026-11-30"));
        // The range drops Oct 1 and Nov 30, leaving only Nov 1, where brochure requests are 0 + 4
        // = 4.
        Assert.Equal(new Dictionary<int, int> { { 1, 4 } }, admin.GetLeadActivity("brochure_activity", null, "2026-10-02", "2026-11-29"));
        // The aurora filter leaves only the Nov 1 aurora entry with 3 views and excludes the
        // unnamed model.
        Assert.Equal(new Dictionary<int, int> { { 1, 3 } }, admin.GetLeadActivity("vr_activity", "aurora", "2026-11-01", "2026-11-30"));
        Assert.Equal(string.Empty, admin.activitys[2].model_identifier);

        // Brochure views are summed per name across dates and models: Ann 1 + 2 = 3, Ben 2. The
        // result is ordered highest first.
        var leads = admin.GetMostActiveLeads(null, "2026-10-01", "2026-11-30");
        Assert.Equal(new[] { "Ann Lee", "Ben Ross" }, leads.Select(l => l.Key));
        Assert.Equal(3, leads[0].Value);
        // The fourth argument caps how many leads are returned.
        Assert.Single(admin.GetMostActiveLeads(null, "2026-10-01", "2026-11-30", 1));
        // A one-day range is inclusive. Ann's Nov 1 views belong to the unnamed model, so the
        // aurora filter leaves only Ben.
        Assert.Equal(new[] { "Ben Ross" }, admin.GetMostActiveLeads("aurora", "2026-11-01", "2026-11-01").Select(l => l.Key));
    }

    [Fact]
    public void GraphMonthsOfLastYearAndTooltipSuffixes()
    {
        StartWithSeed();
        // The type is set before the segue, so the header shows the brochure wording.
        Play("wait 1\ntap Graph SetType brochure_activity\ntap Canvas PerformSegueWithIdentifier Graph\nwait 1");
        Graph graph = Get<Graph>("Graph");
        Assert.Equal("DIGITAL BROCHURES SENT:\nSELECT MODELS (3 MAX)", graph.header.text);
        for (int i = 0; i < 12; i++)
        {
            // Index 11 is the current month and index 0 is eleven months back; in March 2026, for
            // example, index 0 is April 2025. Each step also checks that daysInMonth follows the
            // chosen year and month.
            graph.SetMonth(i);
            Assert.Equal(DateTime.Now.AddMonths(i - 11).Year, graph.currentYear);
            Assert.Equal(DateTime.DaysInMonth(graph.currentYear, graph.currentMonth), graph.daysInMonth);
        }
        Play("click Graph/flowLayout/#1\nwait 0.1");
        // The loop ends on index 11, so tooltips name the current month.
        string month = graph.monthNames[DateTime.Now.Month - 1];
        // The table covers 11, 12 and 13, which take "th" even though they end in 1, 2 and 3.
        var suffixes = new Dictionary<int, string> { { 1, "1st" }, { 2, "2nd" }, { 3, "3rd" }, { 4, "4th" }, { 11, "11th" }, { 12, "12th" }, { 13, "13th" }, { 21, "21st" }, { 22, "22nd" }, { 23, "23rd" }, { 30, "30th" } };
        foreach (var day in suffixes)
            Assert.Equal("Solstice\n0 Brochures\n" + day.Value + " " + month, Get<WMG_Axis_Graph>("Graph/graph").ShowTooltip(0, day.Key - 1));
        // With no brochures in the series, the y axis maximum is still 10.
        Assert.Equal(10f, Get<WMG_Axis_Graph>("Graph/graph").yAxis.AxisMaxValue);
    }

    [Fact]
    public void MostActiveDatesGetSlashesAsTyped()
    {
        StartWithSeed();
        Play("wait 1\ntap Canvas PerformSegueWithIdentifier MostActive\nwait 1");
        InputField start = Get<InputField>("MostActive/startDateInput");
        // Slashes are inserted after the second and fourth digits once more digits follow, and
        // input stops at ten characters: "1234567890" becomes "12/34/5678". "12" gets no slash
        // yet.
        var typed = new Dictionary<string, string> { { "123", "12/3" }, { "12/345", "12/34/5" }, { "1234567890", "12/34/5678" }, { "12", "12" } };
        foreach (var entry in typed)
        {
            start.text = entry.Key;
            Assert.Equal(entry.Value, start.text);
            // The caret is moved to the end of the reformatted text.
            Assert.Equal(entry.Value.Length, start.caretPosition);
        }
        Play("type MostActive/endDateInput 1/2/2026\nwait 1");
        // The end date in short form is rejected with an Invalid date message on screen.
        Assert.Contains("msg: Invalid date", Screen);
    }

    [Fact]
    public void EncryptedLeadLongerThanOneBlockDecryptsWithThePrivateKey()
    {
        StartWithSeed();
        // Each repeat is 20 characters but 21 UTF-8 bytes because ë takes two bytes. Sixty repeats
        // give 1260 bytes.
        string message = string.Concat(Enumerable.Repeat("{\"first_name\":\"Zoë\"}", 60));
        byte[] cipher = Convert.FromBase64String(Encryption.GenerateEncrypedMessage(message, Encryption.GetKeyString("rsa-jc-public")));
        int bytes = Encoding.UTF8.GetByteCount(message);
        // Each 256-byte block carries at most 245 plaintext bytes, the 2048-bit PKCS#1 v1.5 limit.
        // 1260 bytes need (1260 + 244) / 245 = 6 blocks, or 1536 cipher bytes.
        Assert.Equal(256 * ((bytes + 244) / 245), cipher.Length);
        using RSA rsa = RSA.Create();
        rsa.FromXmlString(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "rsa-jc-private.xml")));
        var plain = new MemoryStream();
        // Blocks are decrypted one by one and concatenated before UTF-8 decoding, because a block
        // boundary can split a multi-byte character.
        for (int offset = 0; offset < cipher.Length; offset += 256)
            plain.Write(rsa.Decrypt(cipher.Skip(offset).Take(256).ToArray(), RSAEncryptionPadding.Pkcs1));
        Assert.Equal(message, Encoding.UTF8.GetString(plain.ToArray()));
    }

    [Fact]
    public void SavedQueueKeepsItsEntryTypes()
    {
        StartWithSeed();
        var headers = new Dictionary<string, string> { { "X-Requested-With", "XMLHttpRequest" } };
        var que = new List<QueObject>
        {
            new JsonQueObject { url = "https://a.example/1", json = "{}", headers = headers },
            new FormQueObject { url = "https://a.example/2", form = new byte[] { 1, 2 } },
            new MultiPartFormQueObject { url = "https://a.example/3", multiPartForm = new List<MultiPartModel> { new MultiPartModel { type = MultiPartModel.Type.file, key = "data", value = "a.txt" } } }
        };
        // The list is saved as List<QueObject>. The asserts show that reloading restores each
        // concrete subtype, the headers dictionary and the enum value.
        ObjectSerialisation.SaveObjectToDisk(que, DataQue.QUE_KEY);
        List<QueObject> loaded = ObjectSerialisation.LoadObjectFromDisk<List<QueObject>>(DataQue.QUE_KEY);
        Assert.Equal(new[] { typeof(JsonQueObject), typeof(FormQueObject), typeof(MultiPartFormQueObject) }, loaded.Select(q => q.GetType()));
        Assert.Equal("XMLHttpRequest", loaded[0].headers["X-Requested-With"]);
        Assert.Equal(MultiPartModel.Type.file, ((MultiPartFormQueObject)loaded[2]).multiPartForm[0].type);
        var when = new DateTime(2026, 3, 29, 0, 30, 0, DateTimeKind.Utc);
        ObjectSerialisation.SaveObjectToDisk(when, "last_admin");
        // The DateTime is saved as UTC; after UtcToDaylightSavings, the loaded value equals its
        // local time.
        Assert.Equal(when.ToLocalTime(), ObjectSerialisation.LoadObjectFromDisk<DateTime>("last_admin").UtcToDaylightSavings());
        // A missing key throws an IOException-derived exception instead of returning a default.
        Assert.ThrowsAny<IOException>(() => ObjectSerialisation.LoadObjectFromDisk<AdminModel>("missing"));

        // An invalid URL is logged as an error and nothing is queued.
        DataQue.AddJson("not a url", "{}");
        Assert.Empty(DataQue.instance.que);
        Assert.Contains("[Error] Invalid url", Output);
    }

    [Fact]
    public void DisplaySizeBounds()
    {
        // Units step by 1024, with one decimal from KB upward. 1048575 is one byte short of a MB,
        // so it shows as 1024.0 KB. 262144000 / 1048576 = 250.0 MB. 1288490189 / 1073741824 rounds
        // to 1.2 GB.
        var sizes = new Dictionary<long, string> { { 0, "0 B" }, { 1023, "1023 B" }, { 1024, "1.0 KB" }, { 12800, "12.5 KB" }, { 1048575, "1024.0 KB" }, { 262144000, "250.0 MB" }, { 1288490189, "1.2 GB" } };
        foreach (var size in sizes)
            Assert.Equal(size.Value, FileSystem.DISPLAY_SIZE(size.Key));
    }

    [Fact]
    public void EmailsAndUrls()
    {
        Assert.True(DataImporter.IsValidEmail("ann.lee@example.com"));
        // Each rejected address lacks a local part, an @, a domain, or a dot in the domain, or
        // contains a space.
        foreach (string bad in new[] { "ann", "ann@", "@example.com", "ann@example", "ann lee@example.com" })
            Assert.False(DataImporter.IsValidEmail(bad), bad);
        Assert.True(URL.IsUrlValid("https://data-portal.example/api/app_api/?action=register_user"));
        // An ftp scheme and a relative path are both rejected.
        Assert.False(URL.IsUrlValid("ftp://example.com/file"));
        Assert.False(URL.IsUrlValid("/api/app_api"));
    }

    [Fact]
    public void StaleTokenIsRefreshedAtStartAndAnUnreachableServerIsAnError()
    {
        SignIn();
        // The stale token is set after signing in, so the next Start must refresh it before
        // reaching Home.
        OAuthConfig.accessToken = "stale";
        Start();
        Play("wait 3");
        Assert.Equal("Home", Top);
        Assert.NotEqual("stale", OAuthConfig.accessToken);

        // cms.example is pointed at loopback port 1. PlayerPrefs are cleared so the app comes up
        // at Login and the login request fails to connect.
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "cms.example=http://127.0.0.1:1");
        PlayerPrefs.DeleteAll();
        Start();
        Play("wait 1\ntype Login/emailInputField dealer@example.com\ntype Login/passwordInputField dealer123\nclick Login/loginBtn\nwait 1");
        Assert.Contains("title: ERROR", Screen);
        Assert.Contains("msg: Cannot connect to destination host", Screen);
    }

    [Fact]
    public void SigningInAgainRebuildsTheModelListAndKeepsDownloadedVR()
    {
        SignIn();
        Play("click Home/startBtn\nwait 1\nclick Warning/submit\nwait 2\nkey Escape\nwait 1\nkey Escape\nwait 1\nclick Warning/submit\nwait 1");
        Assert.Equal("Login", Top);
        // Signing in again in the same run rebuilds the model list.
        Play("type Login/emailInputField dealer@example.com\ntype Login/passwordInputField dealer123\nclick Login/loginBtn\nwait 3\nclick Home/startBtn\nwait 1");
        Assert.Equal("ModelSelect", Top);
        ModelSelect select = Data.INSTANCE.modelSelect;
        Assert.Equal(4, select.modelOptions.Count);
        // Four rows, each alive and parented to modelContainer, show the rebuild leaves no
        // destroyed or detached rows.
        Assert.All(select.modelOptions, row => Assert.True(row != null && row.transform.parent == select.modelContainer));
        // The cached VR file for aurora stays on disk across the sign-out.
        Assert.True(File.Exists(DataImporter.GetLocalCahcheFilePathForUrl("https://cms.example/files/vr/aurora.mp4")));
        Assert.False(Find("ModelSelect/vrBadge").activeSelf);
    }

    [Fact]
    public void HomeButtonGoesStraightHomeFromAdminPanels()
    {
        SignIn();
        Play("click Home/adminBtn\nwait 1\nclick NavBar/homeBtn\nwait 1");
        // Home is pushed straight above Load, with no admin panel left between them.
        Assert.Equal(new[] { "Load", "Home" }, UIManager.INSTANCE.stack.Select(p => p.name));
    }

    [Fact]
    public void UnselectedMakeAndModelAreStoredEmpty()
    {
        SignIn();
        PickModel(3);
        Capture();
        Play("click DataCapture3/nextBtn\nwait 1\nclick DataCapture4/nextBtn\nwait 1\ntoggle ExperienceOptions/kmiToggle on\nwait 1");
        // The show output includes options, so the dropdown opened before cancelling.
        Assert.Contains("options", Play("click MakeModelPopUp/makeDropdown\nshow"));
        Play("click MakeModelPopUp/cancelBtn\nwait 1");
        // Cancelling stores empty strings, not null, for both make and model.
        Assert.Equal(string.Empty, Data.INSTANCE.currentCustomer.current_make);
        Assert.Equal(string.Empty, Data.INSTANCE.currentCustomer.current_model);
    }
}
