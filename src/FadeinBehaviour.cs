/*
 * Covers the screen with a black overlay on start, fades it out, then destroys its own GameObject.
 * Start builds a screen-space overlay canvas with sort order 100 and a 4000x4000 black image at
 * full opacity, then starts the coroutine that lowers alpha each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class FadeinBehaviour : MonoBehaviour
{
    public float FadeTime { get; set; } = 0.2f;
    private Image fadeImage;
    private float alpha = 1f;

    void Start()
	{
		Canvas fadeCanvas = gameObject.AddComponent<Canvas>();
		gameObject.AddComponent<GraphicRaycaster>();
		fadeCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
		fadeCanvas.sortingOrder = 100;
             
		this.fadeImage = new GameObject("_ImageFade").AddComponent<Image>();
		this.fadeImage.transform.SetParent(fadeCanvas.transform, false);
		this.fadeImage.rectTransform.anchoredPosition = Vector3.zero;
		this.fadeImage.rectTransform.sizeDelta = new Vector2(4000f, 4000f);
		this.fadeImage.color = new Color(0f, 0f, 0f, this.alpha);

        StartCoroutine(FadeIn());
	}

    private IEnumerator FadeIn()
    {
        while (this.alpha > 0)
        {
            this.fadeImage.color = new Color(0f, 0f, 0f, this.alpha);
            // With FadeTime 0.2 at 60 fps, alpha drops by about 0.083 per frame, so it reaches
            // zero in roughly twelve frames.
            this.alpha -= Time.deltaTime / FadeTime;
            yield return null;
        }

        // The canvas was added to this same GameObject, so destroying it also removes the overlay.
        Destroy(gameObject);
    }
}
