/*
 * Runs the startup checks and then opens the global menu. When offline, it goes straight to the
 * menu if cached contents exist; otherwise it shows an alert and stays on this scene. When online,
 * it sends the app version, and if the reply carries a URL it opens that URL and does not
 * continue. Otherwise it syncs contents, tries auto-login, and loads the menu once that chain
 * completes.
 */
using System;
using Lip;
using UniRx;
using UnityEngine;

public class InitialScene : MonoBehaviour
{
    public static SceneInfo Scene = new SceneInfo
    {
        Name = "InitialScene",
        ScreenMode = ScreenMode.Portrait,
    };

    private void Start()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        // A vSyncCount of 4 makes each frame wait for four vertical blanks.
        QualitySettings.vSyncCount = 4;
        Scheduler.MainThread.Schedule(() => { });


        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // A null Contents list counts as zero, so with no cached data the alert is shown
            // instead of the menu.
            if ((ContentInfoRepository.Instance.Value.Contents?.Count ?? 0) == 0)
            {
                AlertUtil.ShowAlert(gameObject, "X002")
                    .Subscribe(
                        _ => { },  // 何もしない
                        () => { }
                    );
            }
            else
            {
                StartCoroutine(SceneUtil.Load(GlobalMenuScene.Scene));
            }
        }
        else
        {
            var request = new CheckVersion.Request();
            request.Version = DeviceInfoService.AppVersion;
            // Any failure of the version request becomes a null response. The ?. chain below then
            // finds no URL and treats the check as passed.
            CheckVersion.RequestAsync(request)
                .Catch((Exception _) => Observable.Return<RestResponse<CheckVersion.Response>>(null))
                .Subscribe(
                    res =>
                    {
                        if (!string.IsNullOrEmpty(res?.Content?.Url))
                        {
                            Util.Log($"App version {DeviceInfoService.AppVersion} NG -> {res.Content.Url}");
                            Application.OpenURL(res.Content.Url);
                        }
                        else
                        {
                            Util.Log($"App version {DeviceInfoService.AppVersion} OK");
                            // A sync failure falls back to the cached contents, so auto-login and
                            // the scene load still run. The scene loads on completion, not on each
                            // emitted value.
                            ContentInfoRepository.SyncFromServer()
                                .Catch((Exception _) => Observable.Return(ContentInfoRepository.Instance.Value))
                                .ContinueWith(_ => CredentialDataRepository.TryAutoLogin())
                                .Subscribe(
                                    _ => { },
                                    () => StartCoroutine(SceneUtil.Load(GlobalMenuScene.Scene))
                                );
                        }
                    },
                    () => { }
                );
        }
    }
}
