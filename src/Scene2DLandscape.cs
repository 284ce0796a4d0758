/*
 * Turns XR rendering off and sets landscape-left orientation when the scene starts.
 */
using UnityEngine;
using UnityEngine.XR;
using Gvr.Internal;

public class Scene2DLandscape : MonoBehaviour
{
	void Start()
	{
		XRSettings.enabled = false;
		Screen.orientation = ScreenOrientation.LandscapeLeft;
	}
}
