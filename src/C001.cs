/*
 * Hosts a UniWebView over this object's RectTransform that shows local HTML pages from
 * StreamingAssets, and turns messages sent by those pages into signup-code, registration and login
 * requests. The web view is created lazily on first access to WebViewInstance, which also
 * registers OnReceivedMessage and a page-finished handler. Request messages hide the web view and
 * show a loading prefab while the request runs. They then either load the next page or show an
 * alert whose completion shows the web view again. loginAccountName carries the user name from the
 * code request to the later registration request.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Lip;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class C001 : MonoBehaviour {
    /// <summary>
    /// Used after registration or login to reset the menu's default page and to switch to the Story
    /// page.
    /// </summary>
    public GlobalMenuScene globalMenu;

    /// <summary>
    /// Set only by CreateWebView. The message handlers read this field directly, because messages
    /// can only arrive from a view that already exists.
    /// </summary>
    private UniWebView _webView;

    public enum Page {
        Default,
        RecieveEmailHelp,
    }

    /// <summary>
    /// Any first access creates the view. In Unity, OnEnable runs before Start, so OnEnable is
    /// normally the caller that creates it.
    /// </summary>
    public UniWebView WebViewInstance {
        get { return _webView ?? CreateWebView(); }
    }

    /// <summary>
    /// Values outside the two cases load nothing.
    /// </summary>
    public void SetPage(Page page) {
        switch (page) {
            case Page.Default:
                WebViewInstance.Load(
                    UniWebViewHelper.StreamingAssetURLForPath("LocalPage/C-1_android.html")
                );
                break;
            case Page.RecieveEmailHelp:
                WebViewInstance.Load(
                    UniWebViewHelper.StreamingAssetURLForPath("LocalPage/Y03.html")
                );
                break;
        }
    }

    /// <summary>
    /// Assigned by InitHelpPanel during Start; OnDisable, the E2_Hint message and the Y03
    /// page-finished handler all expect it to be set.
    /// </summary>
    private GameObject HelpPanel;
    /// <summary>
    /// Holds the instance created by StartLoading until EndLoading destroys it.
    /// </summary>
    private GameObject loadingAnimation;

    /// <summary>
    /// The help panel is looked up first, so its buttons are wired before any page can be shown.
    /// </summary>
    void Start() {
        InitHelpPanel();
        SetPage(Page.Default);
    }

    void OnEnable() {
        // Show comes first, then UpdateFrame fits the view to this object's RectTransform.
        WebViewInstance.Show();
        WebViewInstance.UpdateFrame();
    }

    private void StartLoading() {
        // Each call creates a new instance from the Resources path, parents it to this object and
        // copies this object's local scale.
        loadingAnimation = (GameObject)Instantiate(Resources.Load("Prefabs/Loading"));
        loadingAnimation.transform.parent = this.gameObject.transform;
        loadingAnimation.transform.localScale = this.gameObject.transform.localScale;
        loadingAnimation.SetActive(true);
    }

    private void EndLoading() {
        Destroy(loadingAnimation);
        loadingAnimation = null;
    }

    /// <summary>
    /// Resets the view so the next enable starts on the default page with the help panel closed.
    /// </summary>
    void OnDisable() {
        WebViewInstance.Hide();
        SetPage(Page.Default);
        HelpPanel.SetActive(false);
    }

    /// <summary>
    /// Unity calls this when the rect's size changes, so the web view frame follows layout changes.
    /// </summary>
    void OnRectTransformDimensionsChange() {
        WebViewInstance.UpdateFrame();
    }

    /// <summary>
    /// Written by E1_Click and sent as UserName by the later E2_Click registration.
    /// </summary>
    private string loginAccountName = string.Empty;
    // from javascript
    void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) {
        if (message.Path == "E1_Click") {
            _webView.Hide();
            StartLoading();

            if (message.Args.ContainsKey("UserName")) {
                loginAccountName =
                    message.Args["UserName"].Replace(" ", String.Empty).Replace("　", string.Empty);
                // On success, the B003 alert appears and E-2 loads at the same time, so the new
                // page is ready when the alert's completion shows the view again.
                SignupGenerateCode.RequestAsync(loginAccountName)
                                  .Subscribe(
                                      (res) => {
                                          EndLoading();
                                          AlertUtil.ShowAlert(this.gameObject, "B003", null)
                                                   .Subscribe(_ => { }, () => { _webView.Show(); });
                                          _webView.Load(
                                              UniWebViewHelper.StreamingAssetURLForPath(
                                                  "LocalPage/E-2.html"));
                                      }, err => {
                                          EndLoading();
                                          // Maps network errors to X002, invalid-request errors to
                                          // K004 and any other error to X001.
                                          if (err is RestNetworkException) {
                                              AlertUtil.ShowAlert(this.gameObject, "X002", null)
                                                       .Subscribe(_ => { }, () => { _webView.Show(); });
                                          }
                                          else if (err is RestInvalidException) {
                                              AlertUtil.ShowAlert(this.gameObject, "K004", null)
                                                       .Subscribe(_ => { }, () => { _webView.Show(); });
                                          } else {
                                              AlertUtil.ShowAlert(this.gameObject, "X001", null)
                                                       .Subscribe(_ => { }, () => { _webView.Show(); });
                                          }
                                      });
            } else {
                // Without UserName, no request is sent; X001 is shown and loading is removed.
                AlertUtil.ShowAlert(this.gameObject, "X001", null).Subscribe(_ => { }, () => { _webView.Show(); });
                EndLoading();
            }
        }

        if (message.Path == "E2_Click") {
            _webView.Hide();
            StartLoading();
            // Both arguments are required; if either is missing, the else branch shows X001.
            if (message.Args.ContainsKey("Password") && message.Args.ContainsKey("PasswordNumber")) {
                var pass = message.Args["Password"];
                var code = message.Args["PasswordNumber"];

                // The user name comes from the earlier E1_Click and the nickname is left empty.
                var res = Lip.SignupRegister.RequestAsync(new Lip.SignupRegister.Request {
                    UserName = loginAccountName,
                    Password = pass,
                    PasswordNumber = code,
                    Nicname = string.Empty,
                });

                // Chains LoginAs onto the registration result, so a failure in either step reaches
                // the same error handler below.
                res.ContinueWith((registered) => {
                       return Lip.CredentialDataRepository.LoginAs(registered.Content.Identify);
                   })
                   .Subscribe(r => {
                                  EndLoading();
                                  globalMenu.SetX001DefaultPage();
                                  _webView.Load(
                                      UniWebViewHelper.StreamingAssetURLForPath("LocalPage/E-3.html"));
                                  _webView.Show();
                              },
                              err => {
                                  EndLoading();
                                  if (err is RestNetworkException) {
                                      AlertUtil.ShowAlert(this.gameObject, "X002", null)
                                               .Subscribe(_ => { }, () => { _webView.Show(); });
                                  }
                                  else if (err is RestInvalidException) {
                                      // Invalid-request errors here map to B004 instead of K004.
                                      AlertUtil.ShowAlert(this.gameObject, "B004", null)
                                               .Subscribe(_ => { }, () => { _webView.Show(); });
                                  }
                                  else {
                                      AlertUtil.ShowAlert(this.gameObject, "X001", null)
                                               .Subscribe(_ => { }, () => { _webView.Show(); });
                                  }
                              });
            } else {
                AlertUtil.ShowAlert(this.gameObject, "X001", null).Subscribe(_ => { }, () => { _webView.Show(); });
                EndLoading();
            }
        }

        if (message.Path == "C2_Click") {
            _webView.Hide();
            StartLoading();
            if (message.Args.ContainsKey("UserID") && message.Args.ContainsKey("Password")) {
                var id   = message.Args["UserID"].Replace(" ", String.Empty).Replace("　", string.Empty);
                var pass = message.Args["Password"];

                // The user ID has spaces stripped the same way as in E1_Click; the password is
                // sent unchanged.
                var res = Lip.Login.RequestAsync(new Lip.Login.Request { UserName = id, Password = pass });
                res.Subscribe(r => {
                                  EndLoading();
                                  // Loading ends before LoginAs finishes; the menu changes only
                                  // after it succeeds, and a failure alerts and re-shows the web view.
                                  CredentialDataRepository.LoginAs(r.Content.Identify)
                                                          .Subscribe(
                                                              success => {
                                                                  globalMenu.ChangePage(GlobalMenuScene.PageType.Story
                                                                                       );
                                                                  globalMenu.SetX001DefaultPage();
                                                              }, e => {
                                                                  // If LoginAs fails, network errors show X002 and all
                                                                  // other errors show X001.
                                                                  AlertUtil.ShowAlert(this.gameObject, e is RestNetworkException ? "X002" : "X001", null)
                                                                           .Subscribe(_ => { }, () => { _webView.Show(); });
                                                              }, () => { });
                              }, err => {
                                  EndLoading();
                                  if (err is RestNetworkException) {
                                      AlertUtil.ShowAlert(this.gameObject, "X002", null)
                                               .Subscribe(_ => { }, () => { _webView.Show(); });
                                  }
                                  else if (err is RestInvalidException) {
                                      AlertUtil.ShowAlert(this.gameObject, "X001", null)
                                               .Subscribe(_ => { }, () => { _webView.Show(); });
                                  } else if (err is RestNGException) {
                                      AlertUtil.ShowAlert(this.gameObject, "A006", null)
                                               .Subscribe(_ => { }, () => { _webView.Show(); });
                                  } else {
                                      AlertUtil.ShowAlert(this.gameObject, "X001", null)
                                               .Subscribe(_ => { }, () => { _webView.Show(); });
                                  }
                              });
            } else {
                AlertUtil.ShowAlert(this.gameObject, "X001", null).Subscribe(_ => { }, () => { _webView.Show(); });
                    EndLoading();
            }
        }

        // No request is made here. An alert answered Yes or Always quits the application, and any
        // other result shows the web view again.
        if (message.Path == "D1_Disagree") {
            _webView.Hide();
            AlertUtil.ShowAlert(this.gameObject, "A005", null).Subscribe((r) => {
                                    if (r == AlertUtil.AlertResult.Yes || r == AlertUtil.AlertResult.Always) {
                                        Application.Quit();
                                    } else {
                                        WebViewInstance.Show();
                                    }
                                }, () => {});
        }

        // The web view stays hidden behind the help panel until Btn_Return or the Y03 page load
        // shows it again.
        if (message.Path == "E2_Hint") {
            _webView.Hide();
            HelpPanel.SetActive(true);
        }

        // The view is left hidden; it is shown again by the next OnEnable.
        if (message.Path == "E3_Finished") {
            _webView.Hide();
            globalMenu.ChangePage(GlobalMenuScene.PageType.Story);
        }

        // Opens the Url argument outside the app and leaves the web view visible; without Url it
        // does nothing.
        if (message.Path == "X_ApplicationOpen") {
            if (message.Args.ContainsKey("Url")) {
                var url = message.Args["Url"];
                Application.OpenURL(url);
            }
        }
    }

    /// <summary>
    /// Builds the view on its own new GameObject, wires its events, makes its background
    /// transparent, turns off bouncing and caches it in _webView.
    /// </summary>
    private UniWebView CreateWebView() {
        var go = new GameObject("UniWebView");
        var wv = go.AddComponent<UniWebView>();
        wv.OnPageFinished += (view, statusCode, url) => {
            // Only a 200 status counts as loaded; any other status is only logged.
            if (statusCode == 200) {
                if (view.Url.Contains("E-2.html")) {
                } else if (view.Url.Contains("Y03.html")) {
                    HelpPanel.SetActive(false);
                    WebViewInstance.Show();
                }
            } else {
                Debug.LogError("Loading failed: " + url);
            }
        };
        wv.SetShowToolbar(false, false, true, false);
        // The frame follows this object's RectTransform, and UpdateFrame refits it to that rect.
        wv.ReferenceRectTransform = this.gameObject.GetComponent<RectTransform>();
        wv.OnMessageReceived += OnReceivedMessage;

        // Alpha 0 lets the Unity UI behind the view show through transparent areas of the page.
        wv.BackgroundColor = new Color(1, 1, 1, 0);
        wv.SetBouncesEnabled(false);
        _webView = wv;
        return _webView;
    }

    void InitHelpPanel() {
        // All three objects are found by name among this object's descendants.
        HelpPanel = this.gameObject.FindDescendants("HelpPanel");
        var returnBtn = this.gameObject.FindDescendants("Btn_Return").GetComponent<Button>();
        var helpBtn = this.gameObject.FindDescendants("Btn_Help").GetComponent<Button>();

        HelpPanel.SetActive(false);
        returnBtn.onClick.AddListener(() => {
                                          HelpPanel.SetActive(false);
                                          WebViewInstance.Show();
                                      });
        // The view is not shown here; the Y03 branch of the page-finished handler shows it after
        // loading.
        helpBtn.onClick.AddListener(() => { SetPage(Page.RecieveEmailHelp); });
    }
}
