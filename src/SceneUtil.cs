/*
 * Provides scene transitions. FadeIn hands off to a FadeinBehaviour that removes itself when done,
 * and FadeOut is a coroutine that leaves a black overlay on screen. Load unloads unused assets,
 * turns XR off, loads the scene's bundle and picks the Cardboard device or none by screen mode,
 * along with the sleep policy. It then recenters tracking, fades out, rotates the screen if needed
 * and loads the scene by name, yielding a frame between most steps.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using System.Collections;
using Gvr.Internal;

internal static class SceneUtil
{
	public static void FadeIn(float fadeTime = 0.2f)
	{
        var fadeIn = new GameObject("_CanvasFade").AddComponent<FadeinBehaviour>();
        fadeIn.FadeTime = fadeTime;
	}

    public static IEnumerator FadeOut(float fadeTime = 0.2f)
	{
        var alpha = 0f;
        var fadeCanvasObject = new GameObject("_CanvasFade");
        var fadeCanvas = fadeCanvasObject.AddComponent<Canvas>();
        fadeCanvasObject.AddComponent<GraphicRaycaster>();
        fadeCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        fadeCanvas.sortingOrder = 100;
        	
        var fadeImage = new GameObject("_ImageFade").AddComponent<Image>();
        fadeImage.transform.SetParent(fadeCanvas.transform, false);
        fadeImage.rectTransform.anchoredPosition = Vector3.zero;
        fadeImage.rectTransform.sizeDelta = new Vector2(4000f, 4000f);
        fadeImage.color = new Color(0f, 0f, 0f, alpha);
        // This yield keeps the transparent overlay on screen for one frame before alpha starts
        // rising.
        yield return null;
     
		while (alpha < 1)
		{
			fadeImage.color = new Color(0f, 0f, 0f, alpha);
			alpha += Time.deltaTime / fadeTime;
			yield return null;
		}

		// The loop ends after setting an alpha below 1, so this forces full black. The overlay
		// stays until LoadSceneAsync replaces the scene.
		fadeImage.color = new Color(0f, 0f, 0f, 1f);
	}

	public static System.Collections.IEnumerator Load(this SceneInfo scene)
	{
		Util.Log(string.Format("SceneUtil.Load({0}): enter", scene.Name));

        Resources.UnloadUnusedAssets();
		yield return null;

        XRSettings.enabled = false;
        yield return null;

        // Load asset bundle specified with the scene
        var bundleInfo = scene.Bundle;
        if (bundleInfo != null)
        {
            BundleUtil.Load(bundleInfo);
        }
        yield return null;

        if (scene.ScreenMode == ScreenMode.Movie)
		{
            // XRSettings.LoadDeviceByName takes effect on the next frame, which the following
            // yield provides.
            XRSettings.LoadDeviceByName(DeviceCardboard);
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            QualitySettings.vSyncCount = 2;
		}
		else
		{
            XRSettings.LoadDeviceByName(DeviceNone);
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            QualitySettings.vSyncCount = 2;
		}
        yield return null;

        var mainCamera = Camera.main;
        if (mainCamera != null)
        {
            mainCamera.ResetAspect();
        }
        InputTracking.Recenter();

        yield return FadeOut();
        
		// Every mode except Portrait, Movie included, uses LandscapeLeft.
		var nextScreenOrientation = ScreenOrientation.LandscapeLeft;
		if (scene.ScreenMode == ScreenMode.Portrait)
		{
			nextScreenOrientation = ScreenOrientation.Portrait;
		}

		// Only when the orientation changes does Load wait one frame, set the orientation, then
		// wait 0.2 seconds.
		if (Screen.orientation != nextScreenOrientation)
		{
			yield return null;
			Screen.orientation = nextScreenOrientation;
			yield return new WaitForSeconds(0.2f);
		}

		Util.Log(string.Format("SceneUtil.Load({0}): Fadeout and rotation", scene.Name));
		yield return SceneManager.LoadSceneAsync(scene.Name);
	}

    /// <summary>
    /// Device names that Load passes to XRSettings.LoadDeviceByName, for Movie mode and for all
    /// other modes.
    /// </summary>
    public static string DeviceCardboard = "cardboard";
    public static string DeviceNone = "";
}
