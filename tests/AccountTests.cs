/*
 * Each test drives the app through text commands passed to Run, such as button clicks and page
 * messages with key=value arguments. It then waits for pages, alerts and log lines, and answers
 * each alert before the next step. Checks cover what is on screen, such as shown objects and
 * whether the web view is visible, and what was stored, read through CredentialDataRepository,
 * SettingDataRepository and ContentKeysDataRepository. OpenTab gathers the start-up steps, and
 * SignUpCode reads the mailed code back out of the log. Network reachability is switched off and
 * back on around single log-ins to reach the offline alerts.
 */
using System.Text.RegularExpressions;
using Lip;
using Xunit;

/// <summary>Sign-up, log-in and the settings page, with the messages their pages send.</summary>
public class AccountTests : AppTest
{
    /// <summary>
    /// Starts the app fresh, clicks the tab's button and lets one frame run, then waits until the
    /// web view has loaded the given page.
    /// </summary>
    static void OpenTab(string tab, string page)
    {
        StartApp();
        Run($"click {tab}");
        Frame();
        WaitPage(page);
    }

    /// <summary>
    /// Sends E1_Click with the address, waits for alert B-003, and returns the digits after "code
    /// for &lt;name&gt;: " in the log. Regex.Escape keeps the dots and @ of the address literal,
    /// and a log with no such line gives an empty string.
    /// </summary>
    static string SignUpCode(string name)
    {
        Run($"web E1_Click UserName={name}");
        WaitAlert("B-003");
        return Regex.Match(Log, $@"code for {Regex.Escape(name)}: (\d+)").Groups[1].Value;
    }

    [Fact]
    public void SignUpMailsACodeThenRegistersAndLogsIn()
    {
        OpenTab("Btn_Login", "C-1_android.html");
        // An empty address gives X-001, and the log shows no code request reached the server; the
        // web view is shown again once the alert is answered.
        Run("web E1_Click");
        WaitAlert("X-001");
        Answer();
        Assert.True(WebView.Visible);
        Assert.DoesNotContain("/user/signup/generate", Log);
        // A malformed address gives K-004 instead.
        Run("web E1_Click UserName=not-an-address");
        WaitAlert("K-004");
        Answer();
        Assert.True(WebView.Visible);

        // A new address each run, built from eight hex characters of a new GUID, so sign-up never
        // meets an account made before.
        var name = "new" + System.Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        var code = SignUpCode(name);
        Answer();
        WaitPage("E-2.html");
        // The register step without a code gives X-001, and a wrong code gives B-004; neither logs
        // the user in.
        Run("web E2_Click Password=abcd1234");
        WaitAlert("X-001");
        Answer();
        Run("web E2_Click Password=abcd1234 PasswordNumber=000000x");
        WaitAlert("B-004");
        Answer();
        Assert.False(CredentialDataRepository.IsLoggedIn);

        // The right code logs in, and the auto-login and content-key requests succeed. E3_Finished
        // then returns to G000 with the logged-in button.
        Run($"web E2_Click Password=abcd1234 PasswordNumber={code}");
        WaitPage("E-3.html");
        Assert.True(CredentialDataRepository.IsLoggedIn);
        Assert.Contains("POST /autologin -> OK", Log);
        Assert.Contains("POST /content/keys -> OK", Log);
        Run("web E3_Finished");
        Frame();
        Assert.True(Shown("G000"));
        Assert.True(Shown("Btn_Logined"));
    }

    [Fact]
    public void TheHelpPanelTheTermsAndTheDisagreement()
    {
        OpenTab("Btn_Login", "C-1_android.html");
        // While the help panel is open the web view is gone (WebView is null), and Btn_Return
        // brings the page back.
        Run("web E2_Hint");
        Assert.True(Shown("HelpPanel"));
        Assert.Null(WebView);
        Run("click Btn_Return");
        Assert.False(Shown("HelpPanel"));
        Assert.True(WebView.Visible);
        Run("web E2_Hint");
        // Btn_Help instead loads the help page Y03.html, and the panel closes.
        Run("click Btn_Help");
        WaitPage("Y03.html");
        Until(() => !Shown("HelpPanel"), "help page");

        // Declining A-005 keeps the terms page up, while accepting it quits the app, seen as
        // [Quit] in the log.
        Run("web D1_Disagree");
        WaitAlert("A-005");
        Answer(false);
        Assert.True(WebView.Visible);
        Run("web D1_Disagree");
        WaitAlert("A-005");
        Answer();
        Assert.Contains("[Quit]", Log);
    }

    [Fact]
    public void LogInTakesTheRightPasswordOnlyAndAutoLoginKeepsOrDropsTheUser()
    {
        var user = NewUser();
        OpenTab("Btn_Login", "C-1_android.html");
        // A missing password gives X-001 and a wrong one A-006.
        Run($"web C2_Click UserID={user.Name}");
        WaitAlert("X-001");
        Answer();
        Run($"web C2_Click UserID={user.Name} Password=wrong1234");
        WaitAlert("A-006");
        Answer();
        // With no network the right password still ends in X-002.
        UnityEngine.Application.internetReachability = UnityEngine.NetworkReachability.NotReachable;
        Run($"web C2_Click UserID={user.Name} Password={user.Password}");
        WaitAlert("X-002");
        Answer();
        UnityEngine.Application.internetReachability = UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork;
        Run($"web C2_Click UserID={user.Name} Password={user.Password}");
        // Here the network goes off only after the message is sent; the log-in still ends in X-002
        // and the page stays visible.
        UnityEngine.Application.internetReachability = UnityEngine.NetworkReachability.NotReachable;
        WaitAlert("X-002");
        Answer();
        Assert.True(WebView.Visible);
        UnityEngine.Application.internetReachability = UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork;
        Run($"web C2_Click UserID={user.Name} Password={user.Password}");
        Until(() => Shown("G000"), "story page");
        Assert.True(Shown("Btn_Logined"));
        // After a restart the same Identify and the logged-in button remain. A stored Identify the
        // server doesn't know is dropped at the next start, and the login button returns.
        var identify = CredentialDataRepository.Identify;

        StartApp();
        Assert.Equal(identify, CredentialDataRepository.Identify);
        Assert.True(Shown("Btn_Logined"));

        CredentialDataRepository.Instance.Store(new CredentialData { Identify = "unknown" });
        StartApp();
        Assert.False(CredentialDataRepository.IsLoggedIn);
        Assert.True(Shown("Btn_Login"));
    }

    [Fact]
    public void TheSettingsPageFollowsTheLoginStateAndStoresTheAppSettings()
    {
        OpenTab("Btn_Setting", "X.html");
        // When logged out, the settings page is sent loggedOut(), which shows up in the scripts
        // run on the page.
        Until(() => WebView.Scripts.Contains("loggedOut();"), "loggedOut()");
        Run("web X_Login");
        Frame();
        Assert.True(Shown("c001"));

        Run("click Btn_Setting");
        WaitPage("X.html");
        // X21 sends the stored air flags to the page as AllowAir(streaming,download). Enabling
        // streaming, then enabling and disabling download, stores true and false, which the next
        // X21 shows.
        Run("web X21");
        Until(() => WebView.Scripts.Contains("AllowAir(false,false);"), "AllowAir");
        Run("web X21_check_str_enable");
        Run("web X21_check_dl_enable");
        Run("web X21_check_dl_disable");
        Assert.True(SettingDataRepository.Instance.Refresh().AllowAirStreaming);
        Assert.False(SettingDataRepository.Instance.Refresh().AllowAirDownload);
        Run("web X21");
        Until(() => WebView.Scripts.Contains("AllowAir(true,false);"), "AllowAir again");

        // The query inside the Url argument reaches the opened address unchanged.
        Run("web X_ApplicationOpen Url=https://example.com/a?b=c");
        Assert.Contains("[OpenURL] https://example.com/a?b=c", Log);
        // Y91_Faq loads the server's contacts page with an Identify query, and the server log
        // shows the GET.
        Run("web Y91_Faq");
        WaitPage("contacts?Identify=");
        Until(() => Log.Contains("GET /contacts -> 200"), "contact page");
    }

    [Fact]
    public void LoggedInTheSettingsShowDevicesDeleteDownloadsAndLogOut()
    {
        var user = NewUser();
        OpenTab("Btn_Login", "C-1_android.html");
        Run($"web C2_Click UserID={user.Name} Password={user.Password}");
        Until(() => Shown("G000"), "log-in");
        Run("click Btn_Setting");
        // WebView?. covers the frames in which no web view exists yet.
        Until(() => WebView?.Scripts.Contains("loggedIn();") == true, "loggedIn()");

        Run("web X21_ShowDeviceList");
        WaitPage("devices?Identify=" + CredentialDataRepository.Identify);
        Until(() => Log.Contains("GET /devices -> 200"), "device page");

        // A file is written into the contents folder for X21_DeleteAlldl to remove; accepting
        // E-003 leaves no downloaded files.
        System.IO.File.WriteAllText(System.IO.Path.Combine(DeviceInfoService.ContentsPath, "file"), "x");
        Run("web X21_DeleteAlldl");
        WaitAlert("E-003");
        Answer();
        Until(() => Shown("G000"), "story page");
        Assert.Empty(Util.EnumerateDownloadedFiles());

        Run("click Btn_Setting");
        Until(() => WebView?.Scripts.Contains("loggedIn();") == true, "loggedIn()");
        // Log-out asks G-001. Declining keeps the page, and accepting clears the credential and
        // the content keys and returns to G000.
        Run("web X_Logout");
        WaitAlert("G-001");
        Answer(false);
        Assert.True(WebView.Visible);
        Run("web X_Logout");
        WaitAlert("G-001");
        Answer();
        Assert.False(CredentialDataRepository.IsLoggedIn);
        Assert.Null(ContentKeysDataRepository.Instance.Refresh().Keys);
        Assert.True(Shown("G000"));
    }

    [Fact]
    public void APageThatFailsShowsX002ThenGoesBack()
    {
        OpenTab("Btn_Setting", "X.html");
        // When logged out the device list fails, so X-002 appears with the web view gone;
        // answering brings the view back and runs history.back() on it.
        Run("web X21_ShowDeviceList");
        WaitAlert("X-002");
        Assert.Null(WebView);
        Answer();
        Assert.Contains("javascript: history.back();", WebView.Scripts);
    }
}
