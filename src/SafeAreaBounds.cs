/*
 * Clamps a RectTransform's anchors into the screen's safe area once, at Awake. ApplySafeArea turns
 * the safe-area rectangle into 0-to-1 screen fractions and clamps each existing anchor into that
 * range.
 */
using UnityEngine;

public class SafeAreaBounds : MonoBehaviour
{
    private RectTransform target;

	private void Awake()
	{
		this.target = this.GetComponent<RectTransform>();
		this.ApplySafeArea();
	}

	void ApplySafeArea()
	{
		var safeArea = Screen.safeArea;

		Vector2 min = safeArea.position;
		Vector2 max = safeArea.position + safeArea.size;
		// For example, a 1080-pixel-wide screen with a safe area from x 0 to 1000 gives min.x 0
		// and max.x about 0.926.
		min.x /= Screen.width;
		min.y /= Screen.height;
		max.x /= Screen.width;
		max.y /= Screen.height;
		this.target.anchorMin = new Vector2(Mathf.Clamp(target.anchorMin.x, min.x, max.x), Mathf.Clamp(target.anchorMin.y, min.y, max.y));
		this.target.anchorMax = new Vector2(Mathf.Clamp(target.anchorMax.x, min.x, max.x), Mathf.Clamp(target.anchorMax.y, min.y, max.y));
	}
}
