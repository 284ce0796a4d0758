/*
 * Each test loads a scene, drives it with the host's click, touch, release and key commands, lets
 * frames pass with Frame, and checks component state on the scene's objects. Global settings such
 * as XRSettings.enabled, Screen.orientation and Screen.safeArea are set before a scene starts.
 * They are read back afterwards to see what the scene changed.
 */
using UnityEngine;
using UnityEngine.XR;
using Xunit;

/// <summary>The small components: the test alert, the 360° look, the VR video and the scene helpers.</summary>
public class ComponentTests : AppTest
{
    [Fact]
    public void TheTestButtonShowsOneAlertAtATimeAndLogsTheAnswer()
    {
        // A second click while D-006 is open is refused and logged as a resign and a Failed
        // result; answering No then logs No.
        Start("TestScene");
        Run("click btn_3dmovie");
        Assert.Equal("D-006", Alert);
        Assert.True(Shown("btn_left"));
        Run("click btn_3dmovie");
        Assert.Contains("Other dialog was present, resign D006", Log);
        Assert.Contains("[Log] Failed", Log);
        Answer(false);
        Assert.Contains("[Log] No", Log);
    }

    [Fact]
    public void TheLookTurnsWithDragsInTheMiddleBandAndResetsInVr()
    {
        StartApp();
        // Loads the player in single-eye VR straight from the top page's component, which runs the
        // coroutine.
        Find("topPage").GetComponent<A000>().StartCoroutine(PlayerScene.LoadPlayer(10, PlayerScene.PlayerMode.VrSingle));
        Until(() => Shown("CameraVrSingle"), "single-eye VR");
        var look = Find("CameraVrSingle").transform;
        // A horizontal drag of 200 pixels at y=1000 leaves the rotation as it was. The same drag
        // at y=540 turns it, with frames run after each move so the look can react.
        Run("touch 500 1000");
        Frame();
        var before = look.localRotation;
        Run("touch 700 1000");
        Frame();
        Frame();
        Assert.Equal(before.ToString(), look.localRotation.ToString());
        Run("release");
        Frame();
        Run("touch 500 540");
        Frame();
        Run("touch 700 540");
        Frame();
        Frame();
        Assert.NotEqual(before.ToString(), look.localRotation.ToString());
        // Turning XR on resets the look to identity on the next frame.
        XRSettings.enabled = true;
        Frame();
        Assert.Equal(Quaternion.identity.ToString(), look.localRotation.ToString());
    }

    [Fact]
    public void TheVrVideoPlaysResumesMutedOnATouchAndLeavesOnEscape()
    {
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        Start("VideoScene");
        var video = Find("Video").GetComponent<GvrVideoPlayerTexture>();
        Assert.False(video.IsPaused);
        // A pause and volume 100 are forced, and a single touch resumes playback at volume 0.
        video.IsPaused = true;
        video.CurrentVolume = 100;
        Run("touch 10 10");
        Frame();
        Assert.False(video.IsPaused);
        Assert.Equal(0, video.CurrentVolume);
        // Escape unloads the XR device (its name reads None), turns the screen back to portrait
        // and leads to GlobalMenuScene.
        Run("key Escape");
        Frame();
        Frame();
        Assert.Equal("None", XRSettings.loadedDeviceName);
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
        Until(() => Engine.CurrentScene == "GlobalMenuScene", "menu");
    }

    [Fact]
    public void TheSceneHelpersTurnXrOffSetTheOrientationAndKeepTheSafeArea()
    {
        XRSettings.enabled = true;
        // On a 1080 by 1920 screen this safe area spans y 96 to 1824, so the canvas anchors become
        // 96/1920 = 0.05 and 1824/1920 = 0.95, with full width.
        Screen.safeArea = new Rect(0, 96, 1080, 1728);
        Start("GlobalMenuScene");
        Assert.False(XRSettings.enabled);
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
        var canvas = Find("Canvas").GetComponent<RectTransform>();
        Assert.Equal(0.05f, canvas.anchorMin.y, 4);
        Assert.Equal(0.95f, canvas.anchorMax.y, 4);
        Assert.Equal(1f, canvas.anchorMax.x);

        Screen.safeArea = new Rect(0, 0, 1080, 1920);
        XRSettings.enabled = true;
        // ContentScene also turns XR off, but sets landscape.
        Start("ContentScene");
        Assert.False(XRSettings.enabled);
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
    }
}
