using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using System.Collections;
using Gvr.Internal;


/// <summary>
/// Starts the Gvr video on load, resumes it on touch while it is paused, and returns to the global
/// menu on Escape.
/// </summary>
public class VideoPlayer : MonoBehaviour
{
    public GvrVideoPlayerTexture player;

	void Start()
	{
        player.Play();
	}

	void Update()
	{
		if (Input.touchCount > 0 && player.IsPaused)
		{
			player.Play();
			player.CurrentVolume = 0; // ミュート解除されてないはず。うるさい場合は100に上げてください。
		}
        
        if (Input.GetKeyDown(KeyCode.Escape))
		{
			StartCoroutine(LoadSceneAndDevice(GlobalMenuScene.Scene.Name, false, "None"));
        }
	}

	private IEnumerator LoadSceneAndDevice(string scene, bool vrMode, string device)
	{
		// With vrMode, the screen turns landscape before the device loads. Without it, the screen
		// turns portrait after XR is disabled. Camera.main must exist.
		if (vrMode)
		{
			// VR表示で入るシーンは、とりあえず横表示にしてから開始
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}

		XRSettings.LoadDeviceByName(device);
		yield return null;

		XRSettings.enabled = vrMode;

		if (vrMode == false)
		{
			// 2Dシーンは縦表示に戻す
			Screen.orientation = ScreenOrientation.Portrait;
		}

		Camera.main.ResetAspect();

		InputTracking.Recenter();

		yield return null;

		yield return SceneManager.LoadSceneAsync(scene);
	}
}
