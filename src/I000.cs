/*
 * Shows a panel that previews the device camera, decodes a QR code from each new frame and
 * registers the extracted serial with the server. Show makes the panel visible, then either starts
 * the camera or requests camera permission, and Update reads the answer on a later frame. When a
 * frame decodes, the camera stops: matching text goes to registerQR, and any other text raises an
 * alert that restarts the camera when it closes. Every outcome of registerQR ends in an alert
 * whose completion calls Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Linq;
using ZXing;
using UniRx;
using Lip;
using Lip.RegisterSerial;
using Lip.GetContentKeys;

public class I000 : MonoBehaviour {
	ContentScene scene;
	private RawImage rawImage;
	private WebCamDevice cameraDevice;
	private WebCamTexture cameraTexture;
	BarcodeReader reader = new BarcodeReader();
	/// <summary>
	/// Group 1 is the run of digits and capital letters after "LIP_", digits and "+"; for example
	/// "LIP_12+AB3C" yields "AB3C".
	/// </summary>
	static Regex QrRegex = new Regex(@"LIP_\d+\+([0-9A-Z]+)");
	bool permissionRequesting = false;

	// Use this for initialization
	void Start ()
	{
		scene = GameObject.Find ("Canvas").GetComponent<ContentScene> ();
		rawImage = Util.FindDescendants (gameObject, "qrPreview").GetComponent<RawImage> ();

		Util.FindDescendants (gameObject, "btn_back").GetComponent<Button> ()
			.onClick.AddListener (() => {
			Hide ();
		});
	}

	public void Hide ()
	{
		if (cameraTexture != null) {
			cameraTexture.Stop ();
		}
		cameraTexture = null;
		LazyLoadUIUtil.SetVisible (gameObject, false);
	}

	// Update is called once per frame
	void Update ()
	{
		if (cameraTexture != null && cameraTexture.didUpdateThisFrame) {
			string text = decodeQr (cameraTexture);
			if (text != null) {
				cameraTexture.Stop ();
				var result = QrRegex.Match (text);
				if (result != null && result.Success) {
					registerQR (result.Groups [1].Value);
				} else {
					AlertUtil.ShowAlert (gameObject, "Q004").Subscribe (_ => {
					}, () => {
						cameraTexture.Play ();
					});
				}
			}
		}
		// Show sets this flag after requesting permission. It is cleared before acting, so the
		// permission result is handled only once.
		if (permissionRequesting) {
			permissionRequesting = false;
			if (UniAndroidPermission.IsPermitted(AndroidPermission.CAMERA)) {
				initCamera ();
			} else {
				onRejectCamera ();
			}
		}
	}

	void registerQR (string code)
	{
		// The content number times ten plus one selects the content ID; for example, content
		// number 3 looks up 31.
		string contentID = ContentInfoRepository.GetContentID (ContentScene.ContentNumber * 10 + 1);
		RegisterSerial.RequestAsync (contentID, code)
			.Do (res => {
				// An error in any result throws, which skips to the Catch handlers below.
				res.Content.Results.Each (r => r.ThrowIfError());
			})
			.ContinueWith(res => ContentKeysDataRepository.SyncFromServer())
			.ContinueWith (keys => {
				// Success is judged by whether the key for this content is held once the sync from
				// the server has finished.
				if (ContentKeysDataRepository.HasKey (contentID)) {
				    Util.FindDescendants (scene.gameObject, "h000").GetComponent<H000>().UpdateRights ();
					return AlertUtil.ShowAlert (gameObject, "Q008");
				}
				return AlertUtil.ShowAlert (gameObject, "X001");
			})
			.Catch ((RestNGException _) => {
				return AlertUtil.ShowAlert (gameObject, "Q006");
			})
			.Catch ((RestNoContentException _) => {
				return AlertUtil.ShowAlert (gameObject, "Q007");
			})
			.Catch ((RestUnauthorizedException _) => {
				return AlertUtil.ShowAlert (gameObject, "Q005");
			})
			.Catch ((Exception _) => {
				return AlertUtil.ShowAlert (gameObject, "Q005");
			})
			.Subscribe ((_) => {
			}, () => {
				Hide ();
			});
	}

	static string decodeQr (WebCamTexture tex)
	{
		BarcodeReader reader = new BarcodeReader ();
		Color32[] pixels = tex.GetPixels32 ();
		var result = reader.Decode (pixels, tex.width, tex.height);
		return result == null ? null : result.Text;
	}

	public IEnumerator Show ()
	{
		permissionRequesting = false;
		LazyLoadUIUtil.SetVisible (gameObject, true);
		yield return null;
		LazyLoadUIUtil.SetVisible (rawImage.gameObject, false);
		yield return null;
		if (UniAndroidPermission.IsPermitted(AndroidPermission.CAMERA)) {
			initCamera ();
		} else {
			this.permissionRequesting = true;
			UniAndroidPermission.RequestPermission (AndroidPermission.CAMERA);
			yield return null;
		}
	}

	void onRejectCamera ()
	{
		AlertUtil.ShowAlert (gameObject, "Q014").Subscribe (r => {
			LazyLoadUIUtil.SetVisible (gameObject, false);
		}, () => {
		});
	}

	void initCamera ()
	{
		cameraDevice = WebCamTexture.devices.FirstOrDefault ();
		// With no cameras, FirstOrDefault returns a default struct whose name is empty, so no
		// texture is started and the preview stays hidden.
		if (!string.IsNullOrEmpty (cameraDevice.name)) {
			cameraTexture = new WebCamTexture (cameraDevice.name, 720, 720, 15);
			rawImage.texture = cameraTexture;
			cameraTexture.Play ();
			LazyLoadUIUtil.SetVisible (rawImage.gameObject, true);
		}
	}
}
