/*
 * Hosts one lazily created UniWebView that shows local and server pages for the settings tab.
 * SetPage chooses the URL, while OnEnable and OnDisable show or hide the view, and disabling also
 * returns it to the default page. When a page finishes loading, handlers push the login state or
 * the stored flags into it through JavaScript. Messages sent back from the page drive logout,
 * login, deletion of downloads, setting toggles and navigation, several of them through
 * globalMenu.
 */
using UniRx;
using UnityEngine;

public class X001 : MonoBehaviour
{
    /// <summary>
    /// Message handlers call ChangePage on this, so it needs to be assigned for logout, login and
    /// deletion to switch tabs.
    /// </summary>
    public GlobalMenuScene globalMenu;
    
    public enum Page
    {
        Default,
        Help,
        RecieveEmailHelp,
        DeviceList,
        AppSetting,
        Faq,
    }

    private UniWebView _webView;

    /// <summary>
    /// Creates the web view on first access, so whichever of Start, OnEnable or SetPage runs first
    /// builds it.
    /// </summary>
    public UniWebView WebViewInstance
    {
        get
        {
            if (_webView != null) return _webView;
            return CreateWebView();
        }
    }

    public void SetPage(Page page)
    {
        // Only DeviceList and Faq use this id, to build their server URLs.
        var deviceId = Lip.CredentialDataRepository.Identify;
        switch (page)
        {
            case Page.Default:
                WebViewInstance.Load(UniWebViewHelper.StreamingAssetURLForPath("LocalPage/X.html"));
                break;
            case Page.Help:
                WebViewInstance.Load(UniWebViewHelper.StreamingAssetURLForPath("LocalPage/Y.html"));
                break;
            case Page.DeviceList:
                WebViewInstance.Load(Lip.Const.ApiDevicesUri(deviceId).AbsoluteUri);
                break;
            case Page.AppSetting:
                WebViewInstance.Load(UniWebViewHelper.StreamingAssetURLForPath("LocalPage/X21.html"));
                break;
            case Page.Faq:
                WebViewInstance.Load(Lip.Const.ApiContactsUri(deviceId).AbsoluteUri);
                break;
            case Page.RecieveEmailHelp:
                WebViewInstance.Load(UniWebViewHelper.StreamingAssetURLForPath("LocalPage/Y03.html"));
                break;
            default:
                break;
        }
    }

    private void Start()
    {
        SetPage(Page.Default);
    }

    private void OnEnable()
    {
        WebViewInstance.Show();
        WebViewInstance.UpdateFrame();
    }

    private void OnDisable()
    {
        WebViewInstance.Hide();
        SetPage(Page.Default); // OnDisabled の呼ばれるタイミング次第で必要
    }

    private UniWebView CreateWebView()
    {
        var obj = new GameObject("UniWebView");
        var webView = obj.AddComponent<UniWebView>();
        // On a load error while this object is active, the view is hidden behind the alert. Once
        // the alert completes, it steps back in history and is shown again.
        webView.OnPageErrorReceived += (view, err, errorMessage) =>
        {
            if (!gameObject.activeSelf) return;
            
            webView.Hide();
            
            AlertUtil.ShowAlert(gameObject, "X002")
              .Subscribe(
                _ => { },  // 何もしない
                () =>
                {
                    webView.EvaluateJavaScript("javascript: history.back();", null);
                    webView.Show();
                }
              );
        };
        webView.OnPageFinished += (view, statusCode, url) =>
        {
            // 正常にページが読み込めた時
            if (statusCode == 200)
            {
                // Only loads with status 200 get state. The default page is told the login state,
                // and the app-setting page gets both stored flags as JavaScript booleans, for
                // example AllowAir(true,false).
                if (view.Url.Contains("X.html"))
                { // 正しく読み込めているか一応確認
                    if (Lip.CredentialDataRepository.IsLoggedIn)
                    {
                        _webView.EvaluateJavaScript("loggedIn();", null);
                    } else
                    {
                        _webView.EvaluateJavaScript("loggedOut();", null);
                    }
                }
                else if (view.Url.Contains("X21.html"))
                {
                    var AllowAirStreaming = Lip.SettingDataRepository.Instance.Get().GetBool("AllowAirStreaming") ? "true" : "false";
                    var AllowAirDownload = Lip.SettingDataRepository.Instance.Get().GetBool("AllowAirDownload") ? "true" : "false";
                    _webView.EvaluateJavaScript("AllowAir(" + AllowAirStreaming + "," + AllowAirDownload + ");", null);
                }

            }
            else
            {
                Debug.LogError($"Loading failed: {url}");
            }
        };
        // Sizes the web view to this object's RectTransform; OnEnable and
        // OnRectTransformDimensionsChange refresh the frame later.
        webView.ReferenceRectTransform = gameObject.GetComponent<RectTransform>();
        webView.OnMessageReceived += OnReceivedMessage;
        webView.BackgroundColor = new Color(1, 1, 1, 0); // α値で透明にする
        webView.SetBouncesEnabled(false); // ぷるぷる禁止

        webView.SetShowToolbar(false, false, true, false); // ツールバーを非表示

        _webView = webView;
        return _webView;
    }

    /// <summary>
    /// Dispatches on message.Path. Unknown paths are ignored, and X_ApplicationOpen without a Url
    /// argument does nothing.
    /// </summary>
    private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
    {
        if (message.Path == "X_Logout")
        {
            WebViewInstance.Hide();

            AlertUtil.ShowAlert(gameObject, "G001")
                .Subscribe(r =>
                {
                    // Yes and Always both confirm. Logout is started without being awaited and the
                    // menu switches to Story at once; any other answer shows the web view again.
                    if (r == AlertUtil.AlertResult.Yes || r == AlertUtil.AlertResult.Always)
                    {
                        #pragma warning disable 4014
                        Lip.CredentialDataRepository.Logout();
                        #pragma warning restore 4014
                        globalMenu.ChangePage(GlobalMenuScene.PageType.Story);
                    }
                    else
                    {
                        WebViewInstance.Show();
                    }
                }, () => { });
        }
        else if (message.Path == "X_Login")
        {
            WebViewInstance.Hide();
            globalMenu.ChangePage(GlobalMenuScene.PageType.Login);
        }
        else if (message.Path == "Y91_Faq")
        {
            SetPage(Page.Faq);
        }
        else if (message.Path == "X21_check_dl_enable")
        {
            // These toggles write straight to the settings store, and X21.html reads them back
            // through AllowAir on its next successful load.
            Lip.SettingDataRepository.Instance.Value.SetBool("AllowAirDownload", true);
        }
        else if (message.Path == "X21_check_dl_disable")
        {
            Lip.SettingDataRepository.Instance.Value.SetBool("AllowAirDownload", false);
        }
        else if (message.Path == "X21_check_str_enable")
        {
            Lip.SettingDataRepository.Instance.Value.SetBool("AllowAirStreaming", true);
        }
        else if (message.Path == "X21_check_str_disable")
        {
            Lip.SettingDataRepository.Instance.Value.SetBool("AllowAirStreaming", false);
        }
        else if (message.Path == "X21")
        {
            SetPage(Page.AppSetting);
        }
        else if (message.Path == "X21_DeleteAlldl")
        {
            WebViewInstance.Hide();
            AlertUtil.ShowAlert(gameObject, "E003")
                .Subscribe(
                    res =>
                    {
                        if (res == AlertUtil.AlertResult.Yes)
                        {
                            // Runs the deletion coroutine and switches to Story only when it
                            // completes.
                            UniRx.Observable.FromCoroutine(Util.DeleteDownloadedFiles)
                                .Subscribe(_ => { }, () =>
                                {
                                    globalMenu.ChangePage(GlobalMenuScene.PageType.Story);
                                });
                        }
                        else
                        {
                            WebViewInstance.Show();
                        }
                    },
                    () => { }
                );
        }
        else if (message.Path == "X21_ShowDeviceList")
        {
            SetPage(Page.DeviceList);
        }
        else if (
            message.Path == "X_ApplicationOpen" &&
            message.Args.ContainsKey("Url")
        )
        {
            var url = message.Args["Url"];
            Application.OpenURL(url);
        }
    }

    void OnRectTransformDimensionsChange()
    {
        // Keeps the web view frame matching this RectTransform after layout changes.
        WebViewInstance.UpdateFrame();
    }
}
