/*
 * Turns XR rendering off and sets portrait orientation when the scene starts.
 */
using UnityEngine;
using UnityEngine.XR;
using Gvr.Internal;

public class Scene2DPortrait : MonoBehaviour
{
	void Start()
	{
		XRSettings.enabled = false;
		Screen.orientation = ScreenOrientation.Portrait;
	}
}
