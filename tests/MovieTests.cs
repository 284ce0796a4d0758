/*
 * Exercises the per-content panel that downloads or streams three formats (illust, sound only,
 * VR), the player scene that plays episodes through a decryption proxy, and the prologue scene.
 * OpenTrial brings the app to one content's chapter menu and opens the trial panel. The other
 * helpers list the files on disk for a content ID and read the state and seek position of a named
 * media player. Tests switch network modes with "net", answer alerts, and wait on scene names or
 * button visibility, because downloads and playback finish asynchronously.
 */
using System.IO;
using System.Linq;
using Lip;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The download and streaming panel, the episode player behind its proxy, and the prologue.</summary>
public class MovieTests : AppTest
{
    /// <summary>
    /// The current carousel item is set before the story page loads, so selectBtn opens that
    /// content. The two frames let the menu lay out before the click. Content 1 is the default.
    /// </summary>
    static void OpenTrial(int content = 1)
    {
        StartApp();
        G000.CurrentTextNo = content;
        GlobalMenuScene.Load(GlobalMenuScene.PageType.Story);
        Engine.LoadScene("GlobalMenuScene");
        Frame();
        Frame();
        Run("click selectBtn");
        Until(() => Engine.CurrentScene == "ContentScene", "chapter menu");
        Frame();
        Run("click btn_trial");
        Frame();
    }

    /// <summary>
    /// Names are sorted so they can be compared against a fixed ordered list. An empty array is
    /// returned when the content folder does not exist.
    /// </summary>
    static string[] Files(string id) => Directory.Exists(Path.Combine(DeviceInfoService.ContentsPath, id))
        ? Directory.GetFiles(Path.Combine(DeviceInfoService.ContentsPath, id)).Select(Path.GetFileName).OrderBy(f => f).ToArray()
        : new string[0];

    /// <summary>
    /// Returns null when the object is not found, so WaitPlaying can poll before the player scene
    /// has loaded.
    /// </summary>
    static MediaPlayerCtrl Player(string name) => Find(name)?.GetComponent<MediaPlayerCtrl>();

    /// <summary>
    /// The seek position is divided by 1000, so 4500 reads as 4.5 seconds.
    /// </summary>
    static float Seconds(string name) => Player(name).GetSeekPosition() / 1000f;

    static void WaitPlaying(string name)
    {
        Until(() => Player(name)?.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, name + " playing");
    }

    [Fact]
    public void ADownloadShowsProgressAndCancelThenEndsWithPlay()
    {
        OpenTrial(2);
        Assert.Equal("0.2 MB", Find("3d_mono_size").GetComponent<Text>().text);
        Run("click btn_2d_dl");
        // While a 2D download runs, its cancel button and progress bar replace both the download
        // and stream buttons, and the sound-only stream button is swapped for its disabled
        // variant.
        Assert.True(Shown("btn_2d_cancel") && Shown("2d_progress") && !Shown("btn_2d_dl") && !Shown("btn_2d_stream"));
        Assert.True(Shown("btn_soundonly_stream_disable"));
        Until(() => Shown("btn_2d_play"), "play button");
        // A finished download leaves three segments and the playlist in the content's folder, and
        // hides the cancel button, progress bar and size label.
        Assert.Equal(new[] { "seg0.ts", "seg1.ts", "seg2.ts", "stream.m3u8" }, Files("c20illust"));
        Assert.False(Shown("btn_2d_cancel") || Shown("2d_progress") || Shown("2d_size"));
        Assert.Contains("GET /files/c20illust/seg2.ts -> 200", Log);

        // Downloading mono VR also brings up the stereo play button, so both VR modes come from
        // one download.
        Run("click btn_3d_mono_dl");
        Until(() => Shown("btn_3d_stereo_play") && Shown("btn_3d_mono_play"), "both VR modes downloaded");
    }

    [Fact]
    public void CancelAndCloseAskBeforeStoppingADownload()
    {
        OpenTrial();
        // Cancelling and closing the panel both raise C-001. After answering, the panel is gone
        // and, a second later, no files remain for c10sound.
        Run("click btn_soundonly_dl");
        Run("click btn_soundonly_cancel");
        WaitAlert("C-001");
        Answer();
        Assert.True(Shown("btn_soundonly_dl"));
        Run("click btn_soundonly_dl");
        Run("click btn_close");
        WaitAlert("C-001");
        Answer();
        Assert.False(Shown("k000"));
        Wait(1);
        Assert.Empty(Files("c10sound"));
    }

    [Fact]
    public void OfflineAndMobileNetworksAreAskedAbout()
    {
        OpenTrial();
        // Offline, a download click raises X-002.
        Run("net none");
        Run("click btn_2d_dl");
        WaitAlert("X-002");
        Answer();

        // On a mobile network, C-002 asks first. Declining leaves the download button in place,
        // and accepting starts the download.
        Run("net mobile");
        Run("click btn_2d_dl");
        WaitAlert("C-002");
        Answer(false);
        Assert.True(Shown("btn_2d_dl"));
        Run("click btn_2d_dl");
        WaitAlert("C-002");
        Answer();
        Until(() => Shown("btn_2d_play"), "illust downloaded");

        Run("click btn_soundonly_dl");
        WaitAlert("C-002");
        // Turning the toggle on inside C-002 stores AllowAirDownload, so the next download on the
        // same mobile network starts with no alert.
        Run("toggle toggle on");
        Answer();
        Until(() => Shown("btn_soundonly_play"), "sound downloaded");
        Assert.True(SettingDataRepository.Instance.Refresh().AllowAirDownload);
        Run("click btn_3d_mono_dl");
        Frame();
        Assert.Null(Alert);
        Until(() => Shown("btn_3d_mono_play"), "VR downloaded");

        Run("click btn_3d_stereo_stream_disable");
        Run("click btn_close");
        Run("click btn_trial");
        Frame();
        Assert.False(Shown("btn_3d_stereo_stream"));
    }

    [Fact]
    public void AStreamedTrialPlaysThroughTheProxyWithItsControls()
    {
        OpenTrial();
        // Streaming on a mobile network raises C-003 rather than C-002.
        Run("net mobile");
        Run("click btn_soundonly_stream");
        WaitAlert("C-003");
        Answer();
        Until(() => Engine.CurrentScene == "PlayerScene", "player");
        WaitPlaying("movieViewSound");
        Assert.Contains("DecryptionProxy from: " + server.BaseUrl + "files/c10sound/", Log);
        Assert.Contains("GET /files/c10sound/seg2.ts -> 200", Log);
        Assert.Equal("0:06", Find("txt_duration").GetComponent<Text>().text);
        Assert.Equal("ホテルのエレベーター編", Find("txt_movieTitle").GetComponent<Text>().text);
        Assert.True(Shown("img_SoundOnly"));

        // Pausing must freeze the position for half a second, and resuming must move it forward.
        Run("click btn_pause");
        var paused = Seconds("movieViewSound");
        Wait(0.5f);
        Assert.Equal(paused, Seconds("movieViewSound"));
        Run("click btn_play");
        Wait(0.5f);
        Assert.True(Seconds("movieViewSound") > paused);

        // The seek is not applied at once: two frames later no "Seeked" entry is logged, and the
        // position reaches 4.5 s only afterwards.
        Run("slide slider 4.5");
        Frame();
        Frame();
        Assert.DoesNotContain("Seeked", Log);
        Until(() => Seconds("movieViewSound") >= 4.5f, "seek");
        Run("slide slider 0");
        Until(() => Seconds("movieViewSound") < 1f, "seek back");
        // After a touch and release, the top panel is at y 500 when 1.2 s have passed, and at y
        // 740 after 3.5 s more.
        Run("touch 500 500");
        Wait(0.5f);
        Run("release");
        Wait(1.2f);
        Assert.Equal(500f, Find("TopPanel").transform.position.y);
        Wait(3.5f);
        Assert.Equal(740f, Find("TopPanel").transform.position.y);

        // Left to play, the six-second episode ends back on the chapter menu.
        Until(() => Engine.CurrentScene == "ContentScene", "the end");
    }

    [Fact]
    public void ADownloadedTrialSwitchesModesAndEntersVr()
    {
        OpenTrial();
        Run("click btn_2d_dl");
        Until(() => Shown("btn_2d_play"), "illust downloaded");
        Run("click btn_2d_play");
        Until(() => Engine.CurrentScene == "PlayerScene", "player");
        WaitPlaying("movieViewIllust");
        Assert.Contains("DecryptionProxy from: file://", Log);
        Run("slide slider 4.5");
        Until(() => Seconds("movieViewIllust") >= 4.6f, "4.6 s");

        // btn_switch cycles from illust to sound to the VR sphere and back to illust. The sound
        // player is expected between 1.5 and 2.5 s.
        Run("click btn_switch");
        WaitPlaying("movieViewSound");
        Assert.InRange(Seconds("movieViewSound"), 1.5f, 2.5f);
        Run("click btn_switch");
        WaitPlaying("movieSphere");
        Assert.True(Shown("CameraVrSingle") && Shown("btn_vr"));

        // Entering VR first shows img_vr. A touch and release then turns on XR with the stereo
        // camera, and Escape returns to the single camera with XR off.
        Run("click btn_vr");
        Wait(0.2f);
        Assert.True(Shown("img_vr"));
        Run("touch 500 500");
        Frame();
        Run("release");
        Wait(0.2f);
        Assert.True(Shown("CameraVr") && UnityEngine.XR.XRSettings.enabled);
        Assert.False(Shown("img_vr"));
        Run("key Escape");
        Wait(0.2f);
        Assert.True(Shown("CameraVrSingle") && !UnityEngine.XR.XRSettings.enabled);
        Run("click btn_switch");
        WaitPlaying("movieViewIllust");

        // Switching while offline raises X-002, and answering it leaves the player for the chapter
        // menu.
        Run("net none");
        Run("click btn_switch");
        WaitAlert("X-002");
        Answer();
        Until(() => Engine.CurrentScene == "ContentScene", "back to the chapters");
    }

    [Fact]
    public void EscapeLeavesThePlayerAndAFailedUrlRequestShowsX002()
    {
        OpenTrial();
        Run("click btn_2d_stream");
        Until(() => Engine.CurrentScene == "PlayerScene", "player");
        WaitPlaying("movieViewIllust");
        Run("key Escape");
        Until(() => Engine.CurrentScene == "ContentScene", "chapters");
        Frame();

        // The coroutine is started on the chapter menu's component. The URL request for content 11
        // is logged as NoAuth, and the player shows X-002.
        Find("h000").GetComponent<H000>().StartCoroutine(PlayerScene.LoadPlayer(11, PlayerScene.PlayerMode.Illust));
        Until(() => Engine.CurrentScene == "PlayerScene", "player");
        WaitAlert("X-002");
        Assert.Contains("POST /content/url -> NoAuth", Log);
    }

    [Fact]
    public void TheProloguePlaysPausesSeeksAndReturnsToTheMenu()
    {
        StartApp();
        Run("click btn_prologue");
        Until(() => Engine.CurrentScene == "PrologueScene", "prologue");
        WaitPlaying("movieViewIllust");
        // The prologue's duration label reads five seconds.
        Assert.Equal("0:05", Find("txt_duration").GetComponent<Text>().text);
        Run("click btn_pause");
        var paused = Seconds("movieViewIllust");
        Wait(0.5f);
        Assert.Equal(paused, Seconds("movieViewIllust"));
        Run("click btn_play");
        Run("slide slider 3");
        Until(() => Seconds("movieViewIllust") >= 3f, "seek");
        Run("slide slider 0");
        Until(() => Seconds("movieViewIllust") < 1f, "seek back");
        // After 3.6 s of playback with no touch, the top panel has moved above y 500.
        Wait(3.6f);
        Assert.True(Find("TopPanel").transform.position.y > 500f);
        Run("click btn_back");
        Until(() => Engine.CurrentScene == "GlobalMenuScene", "menu");

        Run("click btn_prologue");
        Until(() => Engine.CurrentScene == "PrologueScene", "prologue");
        WaitPlaying("movieViewIllust");
        Wait(3.5f);
        // Sliding to zero after 3.5 s of play must leave the player paused two frames later.
        Run("slide slider 0");
        Frame();
        Frame();
        Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED, Player("movieViewIllust").GetCurrentState());
        Run("key Escape");
        Until(() => Engine.CurrentScene == "GlobalMenuScene", "menu");

        // Left alone, the prologue plays to its end and returns to the global menu.
        Run("click btn_prologue");
        Until(() => Engine.CurrentScene == "PrologueScene", "prologue");
        Until(() => Engine.CurrentScene == "GlobalMenuScene", "the end");
    }
}
