using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Lip;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: one server stand-in and one phone for the process (the engine's state is
/// global), and a fresh scene, data folder and device state for each test.
/// </summary>
public abstract class AppTest : IDisposable
{
    /// <summary>
    /// Console output lands here: NewUser finds sign-up codes in it, and a failed Until prints all
    /// of it.
    /// </summary>
    static readonly StringWriter log = new StringWriter();
    static readonly string dataFolder = Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));
    protected static readonly Server.ApiServer server;

    static AppTest()
    {
        server = new Server.ApiServer(FreePort());
        server.Start();
        // This must be set before any request, because Const reads the variable again on every
        // use.
        Environment.SetEnvironmentVariable("LIP_API_SERVER", server.BaseUrl);
        // The writer is synchronized so that writes from other threads don't interleave with it,
        // and the Log getter locks the same object.
        Console.SetOut(TextWriter.Synchronized(log));
        Example.Program.Phone(dataFolder);
        Example.Scenes.Register();
    }

    protected AppTest()
    {
        Engine.Reset();
        lock (log) log.GetStringBuilder().Clear();
        if (Directory.Exists(DeviceInfoService.ContentsPath)) Directory.Delete(DeviceInfoService.ContentsPath, true);
        Directory.CreateDirectory(DeviceInfoService.ContentsPath);
        SettingDataRepository.Instance.Clear();
        CredentialDataRepository.Instance.Clear();
        ContentKeysDataRepository.Instance.Clear();
        ContentInfoRepository.Instance.Clear();
        // Phone is run again to undo device facts that a previous test changed. VersionCode is
        // then forced to 1, overriding any LIP_VERSION_CODE value.
        Example.Program.Phone(dataFolder);
        AndroidJavaObject.VersionCode = 1;
        UniAndroidPermission.Answer = true;
        UnityEngine.XR.XRSettings.enabled = false;
        Input.ReleaseTouch();
        AlertUtil.ClearTemporarySkipSetting();
        GlobalMenuScene.Load(GlobalMenuScene.PageType.Top);
        G000.CurrentTextNo = 1;
        Frame();
    }

    public void Dispose()
    {
        Engine.Reset();
    }

    protected static string Log
    {
        get { lock (log) return log.ToString(); }
    }

    protected static void Frame()
    {
        Engine.Frame(Example.Program.FrameTime);
    }

    /// <summary>Runs frames (a little slower than real time allows) until the condition holds.</summary>
    protected static void Until(Func<bool> condition, string what, double seconds = 20)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            // The timeout counts wall-clock time, not game time.
            Assert.True(clock.Elapsed.TotalSeconds < seconds, $"timed out waiting for {what}\n{Log}");
            Frame();
            Thread.Sleep(1);
        }
    }

    /// <summary>Runs frames for that much game time.</summary>
    protected static void Wait(float seconds)
    {
        // Wait(0.5f) runs about 30 frames, that is 0.5 divided by 1/60.
        for (var i = 0; i < seconds / Example.Program.FrameTime; i++) Frame();
    }

    protected static void Run(string command)
    {
        Assert.True(Example.Commands.Run(command));
    }

    protected static int FreePort()
    {
        // Port 0 makes the OS choose a free port, which is released before returning so that the
        // server can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    protected static GameObject Find(string name) => GameObject.Find(name);

    protected static bool Shown(string name) => Find(name) != null;

    protected static void Start(string scene)
    {
        Engine.LoadScene(scene);
        Frame();
    }

    protected static void StartApp(string until = "GlobalMenuScene")
    {
        Start("InitialScene");
        Until(() => Engine.CurrentScene == until, until);
        Frame();
    }

    /// <summary>The code (such as "X-002") of the alert that is open, or null.</summary>
    protected static string Alert
    {
        get
        {
            var text = Find("txt_msg")?.GetComponent<Text>().text;
            // The pattern takes a code in parentheses at the end of the text, so "... (X-002)"
            // gives "X-002". A message with no code gives an empty string, not null.
            return text == null ? null : Regex.Match(text, @"\(([A-Z]-\d+)\)$").Groups[1].Value;
        }
    }

    protected static void WaitAlert(string code)
    {
        Until(() => Alert == code, $"alert {code}");
    }

    /// <summary>Closes the open alert with its right (yes) or left (no) button.</summary>
    protected static void Answer(bool yes = true)
    {
        Run(yes ? "click btn_right" : "click btn_left");
        Frame();
    }

    protected static UniWebView WebView => Example.Commands.WebView();

    protected static void WaitPage(string page)
    {
        // WebView is null until a page opens, and comparing with true turns that null into false.
        Until(() => WebView?.Url?.EndsWith(page) == true, page);
    }

    /// <summary>Signs up a new user through the server (as the pages would), logged out afterwards.</summary>
    protected static (string Name, string Password) NewUser()
    {
        // The random local part keeps users distinct, since one server serves every test in the
        // process.
        var name = $"u{Guid.NewGuid().ToString("N").Substring(0, 12)}@example.com";
        var password = "abcd1234";
        Lip.SignupGenerateCode.RequestAsync(name).Subscribe(_ => { });
        Until(() => Log.Contains($"code for {name}:"), "code");
        var code = Regex.Match(Log, $@"code for {Regex.Escape(name)}: (\d+)").Groups[1].Value;
        var done = false;
        Lip.SignupRegister.RequestAsync(new Lip.SignupRegister.Request { UserName = name, Password = password, PasswordNumber = code, Nicname = "" })
            .Subscribe(_ => done = true);
        Until(() => done, "sign-up");
        return (name, password);
    }

    /// <summary>A new user's identify from the server, stored as the app's credential.</summary>
    protected static string LoginNewUser()
    {
        var user = NewUser();
        string identify = null;
        Lip.Login.RequestAsync(new Lip.Login.Request { UserName = user.Name, Password = user.Password }).Subscribe(r => identify = r.Content.Identify);
        Until(() => identify != null, "log-in");
        // Only the identify is stored and no auto-login runs, so CustomerID and the content keys
        // stay empty.
        CredentialDataRepository.Instance.Store(new CredentialData { Identify = identify });
        return identify;
    }
}
