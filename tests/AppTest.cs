using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LordaRia.UINavigation;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One CMS stand-in on a free loopback port, which UNITY_HOSTS points the app at.</summary>
public class ServerFixture : IDisposable
{
    public readonly CmsServer Server;

    public ServerFixture() { Server = Serve(); }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public static CmsServer Serve(int tokenSeconds = 3600)
    {
        int port = FreePort();
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "cms.example=http://127.0.0.1:" + port + ",data-portal.example=http://127.0.0.1:" + port);
        return new CmsServer(Path.Combine(AppContext.BaseDirectory, "data"), port, tokenSeconds);
    }

    public void Dispose() { Server.Stop(); }
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<ServerFixture> { }

/// <summary>Runs the example host's scene on a fresh data folder and plays the user's actions.</summary>
[Collection("App")]
public abstract class AppTest : IDisposable
{
    protected readonly CmsServer server;
    protected readonly string data = Path.Combine(Path.GetTempPath(), "dealer-test-" + Guid.NewGuid().ToString("N"));
    protected Host host;
    readonly StringWriter _out = new StringWriter();
    readonly TextWriter _console = Console.Out;

    protected AppTest(ServerFixture fixture)
    {
        server = fixture.Server;
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "cms.example=http://127.0.0.1:" + server.Port + ",data-portal.example=http://127.0.0.1:" + server.Port);
        Console.SetOut(_out);
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        if (Directory.Exists(data)) Directory.Delete(data, true);
        File.Delete(data + ".playerprefs");
    }

    protected void Start(bool offline = false)
    {
        host = new Host(data, offline);
        host.Wait(0.1f);
    }

    /// <summary>Plays the actions, one a line, and answers what was printed meanwhile; a wait is Run's.</summary>
    protected string Play(string actions)
    {
        int mark = _out.GetStringBuilder().Length;
        foreach (string line in actions.Split('\n'))
            if (line.StartsWith("wait "))
                Run(float.Parse(line.Substring(5), CultureInfo.InvariantCulture));
            else
                host.Do(line);
        return _out.ToString().Substring(mark);
    }

    /// <summary>Runs frames until that many seconds have passed with no request in flight, so that a
    /// wait lasts until every answer has come however slow the machine; stops early once done says so.</summary>
    protected void Run(float seconds, Func<bool> done = null)
    {
        for (float t = 0; t < seconds && !host.quit && !(done != null && done()); )
        {
            host.Frame();
            if (UnityWebRequest.pending == 0)
                t += 1f / 60f;
        }
    }

    protected string Output { get { return _out.ToString(); } }
    protected string Screen { get { return host.Screen(); } }
    protected string Top { get { return UIManager.INSTANCE.stack.Last().name; } }
    protected GameObject Find(string path) { return host.Find(path); }
    protected T Get<T>(string path) { return Find(path).GetComponent<T>(); }

    protected void SignIn(string email = "dealer@example.com", string password = "dealer123")
    {
        Start();
        Play("wait 1\ntype Login/emailInputField " + email + "\ntype Login/passwordInputField " + password + "\nclick Login/loginBtn\nwait 3");
        Assert.Equal("Home", Top);
    }

    /// <summary>From Home, the model at row n up to capture page 1 (declining the VR download prompts).</summary>
    protected void PickModel(int row)
    {
        Play("click Home/startBtn\nwait 1");
        if (Top == "Warning") Play("click Warning/cancel\nwait 1");
        Play("click ModelSelect/modelContainer/#" + row + "/button\nwait 1");
        if (Top == "Warning") Play("click Warning/cancel\nwait 1");
    }

    protected void Capture(string email = "ann.lee@example.com", string phone = "", string postcode = "M1 2AB")
    {
        Play("pick DataCapture1/titleDropdown Ms\ntype DataCapture1/firstnameInputField Ann\ntype DataCapture1/surnameInputField Lee\nclick DataCapture1/nextBtn\nwait 1\n"
            + "type DataCapture2/phoneInputField " + (phone == "" ? "\"\"" : phone) + "\ntype DataCapture2/emailInputField " + email
            + "\ntype DataCapture2/postcodeInputField " + postcode + "\nclick DataCapture2/nextBtn\nwait 1");
    }

    /// <summary>A whole lead for the model at row n with no extras, submitted.</summary>
    protected void SubmitLead(int row = 2, string email = "ann.lee@example.com")
    {
        PickModel(row);
        Capture(email);
        Play("toggle DataCapture3/emailToggle on\nclick DataCapture3/nextBtn\nwait 1\nclick DataCapture4/nextBtn\nwait 1\nclick ExperienceOptions/nextBtn\nwait 1\nclick EndChoices/submitBtn\nwait 2");
    }
}
