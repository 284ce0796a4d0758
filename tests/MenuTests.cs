/*
 * Drives the app from start-up through the global menu with simulated clicks. It asserts on the
 * request log, the stored repositories and which objects are shown. Each test starts the app
 * through the shared base helpers and then checks one path: a normal start with a stored user, an
 * outdated version code, no network, an unreachable catalogue server, tab switching, and the lobby
 * buttons. Several tests change process-wide state (reachability, the version code, an environment
 * variable) before starting, so setup must come before the start call.
 */
using Lip;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Start-up, the global menu and the lobby.</summary>
public class MenuTests : AppTest
{
    [Fact]
    public void StartUpFetchesTheCatalogueLogsTheStoredUserInAndOpensTheMenuAtTop()
    {
        // The user is logged in before the app starts, so start-up finds a stored credential and
        // fetches the content keys. The logged-in button is then expected in place of the login
        // button.
        LoginNewUser();
        StartApp();
        Assert.Contains("POST /version -> OK", Log);
        Assert.Equal(10, ContentInfoRepository.Instance.Refresh().Contents.Count);
        Assert.NotNull(CredentialDataRepository.Instance.Refresh().CustomerID);
        Assert.Contains("POST /content/keys -> OK", Log);
        Assert.True(Shown("topPage"));
        Assert.False(Shown("GlobalMenu"));
        Assert.True(Shown("Btn_Logined"));
        Assert.False(Shown("Btn_Login"));
    }

    [Fact]
    public void AnOldVersionOpensTheStorePageAndStays()
    {
        // A version code of zero is set before the first scene loads, so the version check sees an
        // outdated build. One second after the store page opens, the scene must still be
        // InitialScene.
        AndroidJavaObject.VersionCode = 0;
        Start("InitialScene");
        Until(() => Log.Contains("[OpenURL] " + server.BaseUrl + "store"), "store page");
        Wait(1);
        Assert.Equal("InitialScene", Engine.CurrentScene);
    }

    [Fact]
    public void OfflineTheMenuOpensOnlyWithAStoredCatalogue()
    {
        Application.internetReachability = NetworkReachability.NotReachable;
        Start("InitialScene");
        // With no network and no stored catalogue, the app raises X-002 and stays on the initial
        // scene.
        WaitAlert("X-002");
        Wait(1);
        Assert.Equal("InitialScene", Engine.CurrentScene);

        // A stored catalogue with a single entry is enough for the offline start to reach the top
        // page.
        ContentInfoRepository.Instance.Store(new ContentInfoData { Contents = new System.Collections.Generic.List<ContentInfo> { new ContentInfo { Number = 10 } } });
        StartApp();
        Assert.True(Shown("topPage"));
    }

    [Fact]
    public void AFailedCatalogueRequestStillOpensTheMenu()
    {
        // The API server points at a free port where nothing listens, so the catalogue request
        // fails. The finally block restores the address so that later tests reach the test server
        // again.
        System.Environment.SetEnvironmentVariable("LIP_API_SERVER", $"http://localhost:{FreePort()}/");
        try
        {
            StartApp();
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("LIP_API_SERVER", server.BaseUrl);
        }
        Assert.Contains("/contents", Log);
        Assert.True(Shown("topPage"));
    }

    [Fact]
    public void EachTabShowsItsPageAloneInWhite()
    {
        StartApp();
        // Each pair is a tab and the page it opens. Btn_Top comes last, so the loop ends back on
        // the top page.
        var pages = new[] { ("Btn_Story", "G000"), ("Btn_Login", "c001"), ("Btn_Setting", "x001"), ("Btn_Top", "topPage") };
        foreach (var (tab, page) in pages)
        {
            Run($"click {tab}");
            Frame();
            foreach (var (otherTab, otherPage) in pages)
            {
                Assert.Equal(otherPage == page, Shown(otherPage));
                // The clicked tab's image must have a red channel of 1, and every other tab the
                // lower value asserted here.
                Assert.Equal(otherTab == tab ? 1f : 0.6117647f, Find(otherTab).GetComponent<Image>().color.r);
            }
        }
        Assert.False(Shown("bgMask"));
    }

    [Fact]
    public void TheLobbyOpensThePrologueTheStoriesAndTheGuide()
    {
        StartApp();
        Run("click btn_howto");
        Assert.Contains("[OpenURL] https://vr-guide.example/", Log);
        Run("click btn_story");
        Frame();
        Assert.True(Shown("G000"));
        Assert.False(Shown("topPage"));
        Run("click Btn_Top");
        Run("click btn_prologue");
        Until(() => Engine.CurrentScene == "PrologueScene", "prologue");
    }
}
