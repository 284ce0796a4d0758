/*
 * Runs a content screen that offers four viewing modes, each with a panel of buttons found by name
 * under this object. SetContent loads a content record, stops any running downloads and refreshes
 * every panel; panel clicks call back into the streaming, download, cancel and play handlers here.
 * Downloads run as coroutines kept in three fields, and whether a field is null is how the rest of
 * the code tells if that download is running. The download coroutine asks for file URLs, writes
 * each file to a temporary name under the contents folder, renames it on success and reports
 * progress to the panels.
 */
using Lip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UniRx;


/// <summary>
/// 鑑賞画面管理
/// </summary>
public class K000 : MonoBehaviour
{

    //画質タイプ
    public enum MovieType
    {
        Mode2d,        //非VR
        SoundOnly,
        /// <summary>
        /// Stereo3d and Mono3d share one download task and the same files (the VR and asset
        /// contents); they differ only in the player mode PlayEvent picks.
        /// </summary>
        Stereo3d,      //VR
        Mono3d         //VR
    }

    /// <summary>
    /// Created once in init; updateContentState needs them, so it calls init first.
    /// </summary>
    MovieModePanel panelIllust;
    MovieModePanel panelSound;
    MovieModePanel panel3d;
    MovieModePanel panel3dMono;
    ContentInfo contentInfo;

    /// <summary>
    /// Each field holds the running download coroutine or null when idle. The 3D field serves both
    /// 3D modes, so only one 3D download can run at a time.
    /// </summary>
    Coroutine downloadTaskIllust = null;
    Coroutine downloadTaskSound = null;
    Coroutine downloadTask3d = null;

    /// <summary>
    /// Guards init so listeners are added once, whether init is first reached from Start or from
    /// SetContent through updateContentState.
    /// </summary>
    bool isInitialized = false;

    /// <summary>
    /// 常設のボタンイベントなどの初期化
    /// </summary>
    private void init()
    {
        if (!isInitialized)
        {
            isInitialized = true;

            //閉じるボタン
            Util.FindDescendants(gameObject, "btn_close").GetComponent<Button>().onClick.AddListener(() =>
            {
                //DL中なら確認する
                if ( this.downloadTaskIllust != null || this.downloadTaskSound != null || this.downloadTask3d != null )
                {
                    // Asks first while any download runs; only Yes stops the downloads and hides
                    // the screen, and any other answer leaves both the screen and the downloads
                    // running.
                    AlertUtil
                        .ShowAlert(this.gameObject, "C001")
                        .Subscribe(r =>
                        {
                            if (r == AlertUtil.AlertResult.Yes)
                            {
                                // DL中断
                                cancelDownloads();
                                gameObject.SetActive(false);
                            }
                        }, () => { });
                }
                else{
                    gameObject.SetActive(false);
                }
            });

            //区分パネル
            panelIllust = new MovieModePanel(MovieType.Mode2d, this);
            // Each panel constructor adds click listeners to its buttons, so these constructions
            // must happen once only; building them again would stack duplicate listeners.
            panelSound = new MovieModePanel(MovieType.SoundOnly, this);
            panel3d = new MovieModePanel(MovieType.Stereo3d, this);
            panel3dMono = new MovieModePanel(MovieType.Mono3d, this);
        }
    }

    /// <summary>
    /// コンテンツ画面が表示されるときに、上層滋賀からコンテンツ情報を受け取り、適用する。
    /// </summary>
    public void SetContent(int contentNumber)
    {
        AlertUtil.ClearTemporarySkipSetting();
        // The new content replaces the old before refreshing, so every panel's size and downloaded
        // flags come from this record.
        this.contentInfo = ContentInfoRepository.GetContent(contentNumber);
        // Stopping downloads before the refresh means no panel shows a download carried over from
        // the previous content.
        cancelDownloads();
        updateContentState();
    }

    /// <summary>
    /// DL中付与があれば中止
    /// </summary>
    private void cancelDownloads()
    {
        // StopCoroutine ends a download without its onFinished callback running, so each field is
        // cleared here by hand. A partly written .tmp file stays on disk and is deleted on the
        // next attempt for that file.
        if (this.downloadTaskIllust != null)
        {
            StopCoroutine(this.downloadTaskIllust);
            this.downloadTaskIllust = null;
        }
        if (this.downloadTaskSound != null)
        {
            StopCoroutine(this.downloadTaskSound);
            this.downloadTaskSound = null;
        }
        if (this.downloadTask3d != null)
        {
            StopCoroutine(this.downloadTask3d);
            this.downloadTask3d = null;
        }
    }



    /// <summary>
    /// DL状態からボタンの状態を更新する
    /// </summary>
    private void updateContentState()
    {
        init();
        // Passed to every panel so streaming is turned off everywhere while any download runs;
        // both 3D panels get the same task, flag and size, so they always show the same state.
        bool isDownloadingAny = this.downloadTaskIllust != null || this.downloadTaskSound != null || this.downloadTask3d != null;
        this.panelIllust.UpdateStatus(isDownloadingAny, this.downloadTaskIllust != null, this.contentInfo.IsIllustDownloaded, this.contentInfo.IllustDownloadSizeMB);
        this.panelSound.UpdateStatus(isDownloadingAny, this.downloadTaskSound != null, this.contentInfo.IsSoundDownloaded, this.contentInfo.SoundDownloadSizeMB);
        this.panel3d.UpdateStatus(isDownloadingAny, this.downloadTask3d != null, this.contentInfo.IsVrDownloaded, this.contentInfo.VrDownloadSizeMB);
        this.panel3dMono.UpdateStatus(isDownloadingAny, this.downloadTask3d != null, this.contentInfo.IsVrDownloaded, this.contentInfo.VrDownloadSizeMB);
    }

    private void Start()
    {
        init();
    }

    //DLボタンクリック
    private void DownloadEvent(MovieType type)
    {
        AlertUtil.ClearTemporarySkipSetting();

        // No network shows X002 and nothing else; a mobile data connection asks C002 and downloads
        // only on Yes or Always; any other reachability downloads at once.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            AlertUtil
                .ShowAlert(this.gameObject, "X002")
                .Subscribe(r => { }, () => { });

        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            AlertUtil
                .ShowAlert(this.gameObject, "C002")
                .Subscribe(r =>
                {
                    if (r == AlertUtil.AlertResult.Yes || r == AlertUtil.AlertResult.Always) {
                        download(type);
                    }
                }, () => { });
        }
        else{
            download(type);
        }
    }

    //DL開始
    private void download(MovieType type){
        // Both 3D panels share one download, so its progress goes to both bars.
        var progress_func = new System.Action<int, int>((c, m) =>
                        {
                            panel3d.UpdateProgress(c, m);
                            panel3dMono.UpdateProgress(c, m);
                        });

        switch (type)
        {
            case MovieType.SoundOnly:
                // A second click while this mode's task runs is ignored.
                if (this.downloadTaskSound == null)
                {
                    // The callback ignores the result: on success or failure it clears the field
                    // and refreshes, so the panel then shows the downloaded or not-downloaded
                    // state from contentInfo.
                    this.downloadTaskSound = StartCoroutine(this.startDownload(
                        result => { this.downloadTaskSound = null; updateContentState(); },
                        panelSound.UpdateProgress,
                        new[] { contentInfo.Sound.ContentID }));
                }
                break;

            case MovieType.Mode2d:
                if (this.downloadTaskIllust == null)
                {
                    this.downloadTaskIllust = StartCoroutine(this.startDownload(
                        result => { this.downloadTaskIllust = null; updateContentState(); },
                        panelIllust.UpdateProgress,
                        new[] { contentInfo.Illust.ContentID }));
                }
                break;

            case MovieType.Stereo3d:
                if (this.downloadTask3d == null)
                {
                    // A 3D download fetches both the VR and the asset content; blank IDs are
                    // dropped in startDownload.
                    this.downloadTask3d = StartCoroutine(this.startDownload(
                        result => { this.downloadTask3d = null; updateContentState(); },
                        progress_func,
                        new[] { contentInfo.Vr.ContentID, contentInfo.Asset.ContentID }));
                }
                break;

            case MovieType.Mono3d:
                if (this.downloadTask3d == null)
                {
                    this.downloadTask3d = StartCoroutine(this.startDownload(
                        result => { this.downloadTask3d = null; updateContentState(); },
                        progress_func,
                        new[] { contentInfo.Vr.ContentID, contentInfo.Asset.ContentID }));
                }
                break;
        }
        // Refreshes right away so the started panel switches to its cancel button and progress
        // bar.
        updateContentState();
    }

    //DLコルーチン
    private IEnumerator startDownload(Action<bool> onFinished, Action<int, int> onProgress, IEnumerable<string> contentIDs)
    {
        // Reachability is checked again inside the coroutine. Every failure path calls onFinished
        // with false, which is what clears the caller's task field.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return AlertUtil.ShowAlert(gameObject, "X002").StartAsCoroutine();
            onFinished?.Invoke(false);
            yield break;
        }

        if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            var alertResult = false;
            yield return AlertUtil
                .ShowAlert(gameObject, "C002")
                .StartAsCoroutine(r => alertResult = r != AlertUtil.AlertResult.No);
            if (!alertResult)
            {
                onFinished?.Invoke(false);
                yield break;
            }
        }

        // (0, 1) gives the slider a non-zero maximum and an empty bar while the URLs are
        // requested.
        onProgress?.Invoke(0, 1);

        IEnumerable<GetContentUrl.Response> downloadInfos = null;
        // Zip emits once every request has answered; an error in any one is logged and turned into
        // null, so one failing ID aborts the whole download.
        yield return Observable
            .Zip(contentIDs.Where(c => !String.IsNullOrWhiteSpace(c)).Select(cid => GetContentUrl.RequestAsync(cid, GetContentUrl.DownloadType.Download)))
            .Catch((Exception ex) => { Util.Warn(ex); return Observable.Return<IEnumerable<RestResponse<GetContentUrl.Response>>>(null); })
            .StartAsCoroutine(di => downloadInfos = di?.Select(r => r.Content));

        // Also catches the case where every content ID was blank.
        if (downloadInfos == null || !downloadInfos.Any())
        {
            yield return AlertUtil
                .ShowAlert(gameObject, "X001")
                .StartAsCoroutine();
            onFinished?.Invoke(false);
            yield break;
        }

        // Counts files across all responses, including ones already on disk. For example a VR
        // content with 3 files plus an asset content with 2 gives max 5, and progress runs 0 to 5.
        var max = downloadInfos.SelectMany(di => di.FileList).Count();
        var progress = 0;

        onProgress?.Invoke(progress, max);

        foreach (var downloadInfo in downloadInfos)
        {
            // ContentsID comes from the server response; an ID such as "../x" resolves outside the
            // contents folder and is refused with X001, as is an empty ID, which makes contentDir
            // equal to the base folder itself.
            var contentDir = Path.Combine(DeviceInfoService.ContentsPath, downloadInfo.ContentsID);
            if (!isInsideFolder(DeviceInfoService.ContentsPath, contentDir))
            {
                yield return AlertUtil
                    .ShowAlert(gameObject, "X001")
                    .StartAsCoroutine();
                onFinished?.Invoke(false);
                yield break;
            }

            Directory.CreateDirectory(contentDir);
            yield return null;

            foreach (var filename in downloadInfo.FileList)
            {
                // Each file name is checked against its own content folder, so a name cannot place
                // a file elsewhere.
                var dest = Path.Combine(DeviceInfoService.ContentsPath, downloadInfo.ContentsID, filename);
                if (!isInsideFolder(contentDir, dest))
                {
                    yield return AlertUtil
                        .ShowAlert(gameObject, "X001")
                        .StartAsCoroutine();
                    onFinished?.Invoke(false);
                    yield break;
                }

                // A file under its final name is complete, because files are only renamed after a
                // successful download; existing ones are skipped, so a restarted download resumes
                // file by file.
                if (!File.Exists(dest))
                {
                    var tmpDest = dest + ".tmp";
                    // Removes a leftover partial file from an earlier stopped or failed attempt
                    // before writing it again.
                    if (File.Exists(tmpDest))
                    {
                        File.Delete(tmpDest);
                    }

                    // The added "/" makes the file name resolve as a child: a base ".../v/1" with
                    // "a.bin" gives ".../v/1/a.bin". When the name equals ContentsID no slash is
                    // added, so the name replaces the last segment: ".../v/1" with "1" gives
                    // ".../v/1".
                    var src = new Uri(new Uri(downloadInfo.Uri + "/"), filename);
                    if (filename == downloadInfo.ContentsID)
                    {
                        src = new Uri(new Uri(downloadInfo.Uri), filename);
                    }

                    var request = new UnityWebRequest(src.AbsoluteUri, UnityWebRequest.kHttpVerbGET)
                    {
                        downloadHandler = new DownloadHandlerFile(tmpDest)
                    };
                    // Sends the cookie value returned with the URL response.
                    request.SetRequestHeader("Cookie", downloadInfo.Cookie);
                    yield return request.SendWebRequest();

                    // Keeps waiting a frame at a time until the request is done or reports an
                    // error.
                    while (!request.isDone && String.IsNullOrWhiteSpace(request.error))
                    {
                        yield return null;
                    }

                    // Any request error stops the whole download; files already renamed stay and
                    // are skipped next time.
                    if (!String.IsNullOrWhiteSpace(request.error))
                    {
                        yield return AlertUtil
                            .ShowAlert(gameObject, "X001")
                            .StartAsCoroutine();
                        onFinished?.Invoke(false);
                        yield break;
                    }

                    // The rename is what marks the file as complete for the File.Exists check
                    // above.
                    File.Move(tmpDest, dest);
                }

                // Skipped files count too, so the bar reaches max when every file is present.
                progress++;

                onProgress?.Invoke(progress, max);
                yield return null;
            }
        }

        // Reached only when every listed file of every content exists under its final name.
        onFinished?.Invoke(true);
    }

    //パスが指定フォルダの配下にあるか
    private static bool isInsideFolder(string baseFolder, string path)
    {
        // Trailing separators are trimmed and exactly one added, so base "/a/b" becomes "/a/b/":
        // "/a/b/x" passes, while "/a/bc/x" and "/a/b" itself fail. An empty or null argument
        // resolves against the current directory, and the ordinal comparison is case-sensitive.
        var basePath = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(String.IsNullOrEmpty(path) ? "." : path);
        return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }

    #region キャンセルボタンクリック処理
    private void CancelEvent(MovieType type)
    {
        AlertUtil
            .ShowAlert(this.gameObject, "C001")
            .Subscribe(r =>
            {
                // Only Yes stops a task; both 3D modes stop the shared 3D task. The refresh below
                // runs whatever the answer.
                if (r == AlertUtil.AlertResult.Yes)
                {
                    switch (type)
                    {
                        case MovieType.SoundOnly:
                            if (this.downloadTaskSound != null)
                            {
                                StopCoroutine(this.downloadTaskSound);
                                this.downloadTaskSound = null;
                            }
                            break;

                        case MovieType.Mode2d:
                            if (this.downloadTaskIllust != null)
                            {
                                StopCoroutine(this.downloadTaskIllust);
                                this.downloadTaskIllust = null;
                            }
                            break;

                        case MovieType.Stereo3d:
                        case MovieType.Mono3d:
                            if (this.downloadTask3d != null)
                            {
                                StopCoroutine(this.downloadTask3d);
                                this.downloadTask3d = null;
                            }
                            break;
                    }
                }
                updateContentState();
            }, () => { });
    }
    #endregion

    #region ストリームボタンクリック処理
    private void StreamingEvent(MovieType type)
    {
        AlertUtil.ClearTemporarySkipSetting();

        // Same reachability handling as DownloadEvent but with C003, and it plays instead of
        // downloading; PlayEvent also serves downloaded content through the Play button.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            AlertUtil
                .ShowAlert(this.gameObject, "X002")
                .Subscribe(r => { }, () => { });

        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            AlertUtil
                .ShowAlert(this.gameObject, "C003")
                .Subscribe(r =>
                {
                    if (r == AlertUtil.AlertResult.Yes || r == AlertUtil.AlertResult.Always) {
                        PlayEvent(type);
                    }
                }, () => { });
        }
        else{
            PlayEvent(type);
        }
    }
    #endregion

    #region 再生ボタンクリック処理
    private void PlayEvent(MovieType type)
    {
        // Built from ContentScene's static numbers rather than contentInfo; for example content 3,
        // chapter 2 gives 32.
        var chapterNumber = ContentScene.ContentNumber * 10 + ContentScene.ChapterNumber;
        switch (type)
        {
            case MovieType.Mode2d:
                StartCoroutine(PlayerScene.LoadPlayer(chapterNumber, PlayerScene.PlayerMode.Illust));
                break;
            case MovieType.SoundOnly:
                StartCoroutine(PlayerScene.LoadPlayer(chapterNumber, PlayerScene.PlayerMode.SoundOnly));
                break;
            case MovieType.Stereo3d:
                StartCoroutine(PlayerScene.LoadPlayer(chapterNumber, PlayerScene.PlayerMode.VrDoubleTransition));
                break;
            case MovieType.Mono3d:
                StartCoroutine(PlayerScene.LoadPlayer(chapterNumber, PlayerScene.PlayerMode.VrSingle));
                break;
        }
    }
    #endregion

    /// <summary>
    /// 画質パネル
    /// </summary>
    public class MovieModePanel
    {
        /// <summary>
        /// Prefix of the child object names this panel looks up, set from the mode in the
        /// constructor.
        /// </summary>
        private string name;
        private MovieType movieType;
        /// <summary>
        /// Every button property returns null while this is null and otherwise searches the
        /// hierarchy again on each access.
        /// </summary>
        private GameObject Parent;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MovieModePanel(MovieType type, K000 k000)
        {
            movieType = type;
            // For example Stereo3d gives "3d_stereo", so its download button is looked up as
            // "btn_3d_stereo_dl".
            switch (type)
            {
                case MovieType.Mode2d:
                    name = "2d";
                    break;
                case MovieType.SoundOnly:
                    name = "soundonly";
                    break;
                case MovieType.Stereo3d:
                    name = "3d_stereo";
                    break;
                case MovieType.Mono3d:
                    name = "3d_mono";
                    break;
            }

            // Must be set before the listeners below, because each property lookup depends on it.
            this.Parent = k000.gameObject;
            // Streaming, Download and Cancel are reached without a null check, so those children
            // must exist; only Play is guarded with ?.
            this.Streaming.onClick.AddListener(() => k000.StreamingEvent(type));
            this.Download.onClick.AddListener(() => k000.DownloadEvent(type));
            this.Cancel.onClick.AddListener(() => k000.CancelEvent(type));

            this.Play?.onClick.AddListener(() => k000.PlayEvent(type));
        }

        /// <summary>
        /// ストリーミング不可時に表示するボタン
        /// </summary>
        private Button StreamingDisable => this.Parent != null ?
            Util.FindDescendants(this.Parent, $"btn_{this.name}_stream_disable").GetComponent<Button>() : null;

        /// <summary>
        /// ストリーミングボタン
        /// </summary>
        private Button Streaming => this.Parent != null ?
            Util.FindDescendants(this.Parent, $"btn_{this.name}_stream").GetComponent<Button>() : null;

        /// <summary>
        /// 再生ボタン
        /// </summary>
        private Button Play => this.Parent != null ?
            Util.FindDescendants(this.Parent, $"btn_{this.name}_play").GetComponent<Button>() : null;

        /// <summary>
        /// DL後再生不可際に表示するボタン
        /// </summary>
        private Button DownloadDisable => this.Parent != null ?
            Util.FindDescendants(this.Parent, $"btn_{this.name}_dl_disable").GetComponent<Button>() : null;

        /// <summary>
        /// DLボタン
        /// </summary>
        private Button Download => this.Parent != null ?
            Util.FindDescendants(this.Parent, $"btn_{this.name}_dl").GetComponent<Button>() : null;

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        private Button Cancel => this.Parent != null ?
            Util.FindDescendants(this.Parent, $"btn_{this.name}_cancel").GetComponent<Button>() : null;

        /// <summary>
        /// サイズ表示のテキスト
        /// </summary>
        private Text TextSize => this.Parent != null ?
            Util.FindDescendants(this.Parent, $"{this.name}_size").GetComponent<Text>() : null;

        /// <summary>
        /// ダウンロード進捗バー
        /// </summary>
        private Slider Progress => this.Parent != null ?
            Util.FindDescendants(this.Parent, $"{this.name}_progress").GetComponent<Slider>() : null;

        /// <summary>
        /// DL状態からボタンの状態を更新する
        /// </summary>
        public void UpdateStatus(bool isDownloadingAny, bool isDownloading, bool isDownloaded, float downloadSize)
        {
            // Streaming is offered only when no download of any mode runs and this mode is not
            // downloaded; otherwise the disabled streaming button shows instead.
            var streaming = !isDownloadingAny && !isDownloaded;

            this.Streaming?.gameObject?.SetActive(streaming);
            this.StreamingDisable?.gameObject?.SetActive(!streaming);

            // One decimal place: 12.34 shows as "12.3 MB" and 0 as "0.0 MB".
            this.TextSize.text = $"{downloadSize:0.0} MB";

            // ダウンロード中
            if (isDownloading)
            {
                // Downloading: only the cancel button, progress bar and size show.
                this.DownloadDisable?.gameObject?.SetActive(false);
                this.Play?.gameObject?.SetActive(false);
                this.Cancel?.gameObject?.SetActive(true);
                this.Download?.gameObject?.SetActive(false);
                this.Progress?.gameObject?.SetActive(true);
                this.TextSize.gameObject.SetActive(true);
            }
            // DL済み
            else if (isDownloaded)
            {
                // Downloaded: Play shows unless another download runs, in which case the disabled
                // button replaces it; progress and size are hidden.
                this.DownloadDisable?.gameObject?.SetActive(isDownloadingAny);
                this.Play?.gameObject?.SetActive(!isDownloadingAny);
                this.Cancel?.gameObject?.SetActive(false);
                this.Download?.gameObject?.SetActive(false);
                this.Progress?.gameObject?.SetActive(false);
                this.TextSize?.gameObject?.SetActive(false);
            }
            // ダウンロード前
            else
            {
                // Not downloaded: the download button and size show.
                this.DownloadDisable?.gameObject?.SetActive(false);
                this.Play?.gameObject?.SetActive(false);
                this.Cancel?.gameObject?.SetActive(false);
                this.Download?.gameObject?.SetActive(true);
                this.Progress?.gameObject?.SetActive(false);
                this.TextSize.gameObject.SetActive(true);
            }
        }

        public void UpdateProgress(int current, int max)
        {
            // The maximum is set before the value, since the Slider clamps its value to the
            // current range and would otherwise cut it down to the old maximum.
            this.Progress.maxValue = max;
            this.Progress.value = current;
        }
    }
}
