/*
 * Plays one episode from the content table in one of the PlayerMode views, optionally alongside
 * voice and ambient clips that a timeline drives. LoadPlayer stores the episode and mode in
 * statics and loads the scene. Start wires the UI and calls loadMovie, which picks a
 * MediaPlayerCtrl and starts a DecryptionProxy over a local or streamed source. It then sets state
 * to Init. Each frame Update runs handleUI and then, unless frames are being skipped,
 * updateMovieState, which moves Init → Prepare → Ready, handles Seek and detects the end of the
 * video. When the timeline audio is loaded, the video is muted and measureAndSyncAudio
 * periodically realigns the director and AudioSources through syncTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using UnityEngine.Playables;
using UniRx;
using Lip;

public class PlayerScene : MonoBehaviour {
  /// <summary>
  /// 再生モード
  /// </summary>
  public enum PlayerMode {
    /// <summary>
    /// イラスト
    /// </summary>
    Illust,
    /// <summary>
    /// 音声のみ
    /// </summary>
    SoundOnly,
    /// <summary>
    /// VRシングル
    /// </summary>
    VrSingle,
    /// <summary>
    /// VRダブル(画面遷移中)
    /// </summary>
    VrDoubleTransition,
    /// <summary>
    /// VRダブル
    /// </summary>
    VrDouble
  }

  /// <summary>
  /// Static so the episode survives the scene reload in LoadPlayer; this default has no
  /// ContentInfo, so ScenarioContentID and loadMovie only work after LoadPlayer has filled it.
  /// </summary>
  static MovieContentInfo contentInfo = new MovieContentInfo() {
    ContentNumber = 10,
    NextContent = 0,
    Title = "ホテルのエレベーター編",
    TimelineName = string.Empty,
    TimelineOffset = 0f
  };
  /// <summary>
  /// Also static: the switch button and Escape change it, and the next LoadPlayer overwrites it.
  /// </summary>
  static PlayerMode playerMode = PlayerMode.VrSingle;
  /// <summary>
  /// Seconds to seek to once the duration is known; loadMovie sets it to the previous position
  /// minus 3 s, and seekMedia clamps negative values to 0.
  /// </summary>
  static float initialPosition = 0f;

  /// <summary>
  /// NextContent chains episodes, for example 11 → 12 → 13 → 14, and 0 ends the chain.
  /// TimelineOffset is in seconds and is added to the video position to get the director time, so
  /// video 10 s in content 12 maps to timeline 14.40 s. Entries 10 and 20 have no timeline name. An
  /// unknown key makes LoadPlayer throw.
  /// </summary>
  static Dictionary<int, MovieContentInfo> MovieContentDict = new Dictionary<int, MovieContentInfo> {
    { 10, new MovieContentInfo() { ContentNumber = 10, NextContent = 0,  Title = "ホテルのエレベーター編",           TimelineName = string.Empty,     TimelineOffset = 0f} },
    { 11, new MovieContentInfo() { ContentNumber = 11, NextContent = 12, Title = "ホテルのエレベーター編 01出会い",   TimelineName = "Elevetor_01",    TimelineOffset = 9.63f} },
    { 12, new MovieContentInfo() { ContentNumber = 12, NextContent = 13, Title = "ホテルのエレベーター編 02ふたりの物語", TimelineName = "Elevetor_02",    TimelineOffset = 4.40f} },
    { 13, new MovieContentInfo() { ContentNumber = 13, NextContent = 14, Title = "ホテルのエレベーター編 03別れ",       TimelineName = "Elevetor_03",    TimelineOffset = 6.52f} },
    { 14, new MovieContentInfo() { ContentNumber = 14, NextContent = 0,  Title = "ホテルのエレベーター編 アナザーストーリー", TimelineName = "Elevetor_04", TimelineOffset = 7.26f} },
    { 20, new MovieContentInfo() { ContentNumber = 20, NextContent = 0,  Title = "観覧車編",                           TimelineName = string.Empty,     TimelineOffset = 0f} },
    { 21, new MovieContentInfo() { ContentNumber = 21, NextContent = 22, Title = "観覧車編 01出会い",                  TimelineName = "FerrisWheel_01", TimelineOffset = 6.67f} },
    { 22, new MovieContentInfo() { ContentNumber = 22, NextContent = 23, Title = "観覧車編 02刑事の秘密",               TimelineName = "FerrisWheel_02", TimelineOffset = 8.26f} },
    { 23, new MovieContentInfo() { ContentNumber = 23, NextContent = 24, Title = "観覧車編 03別れ",                   TimelineName = "FerrisWheel_03", TimelineOffset = 5.70f} },
    { 24, new MovieContentInfo() { ContentNumber = 24, NextContent = 0,  Title = "観覧車編 アナザーストーリー",          TimelineName = "FerrisWheel_04", TimelineOffset = 2.80f} }
  };

  private class MovieContentInfo {
    public Lip.ContentInfo ContentInfo { get; set; }
    /// <summary>
    /// Throws if ContentInfo has not been set, which LoadPlayer does before the scene loads.
    /// </summary>
    public string ScenarioContentID { get { return ContentInfo.Data.ContentID; } }
    public int ContentNumber { get; set; }
    public int NextContent { get; set; }
    public string Title { get; set; }
    public string TimelineName { get; set; }
    public float TimelineOffset { get; set; }

    /// <summary>
    /// For content 12 this yields "assets/Audio/12/Elevetor_02.playable".
    /// </summary>
    public string TimelinePath {
      get { return String.Format("assets/Audio/{0}/{1}.playable", this.ContentNumber, this.TimelineName); }
    }

    /// <summary>
    /// Bundle asset names; loadTimelineAsync lowercases them before lookup, so content 21 asks for
    /// "assets/audio/21/mic1.mp3".
    /// </summary>
    public string Audio1Path {
      get { return String.Format("assets/Audio/{0}/mic1.mp3", this.ContentNumber); }
    }
    public string Audio2Path {
      get { return String.Format("assets/Audio/{0}/mic2.mp3", this.ContentNumber); }
    }
    public string Audio3Path {
      get { return String.Format("assets/Audio/{0}/other.mp3", this.ContentNumber); }
    }

    public string ResourcePath {
      get { return String.Format("assets/Audio/{0}", this.ContentNumber); }
    }
  }

  /// <summary>
  /// Init waits for a duration, Prepare waits for the player to be ready, Ready is normal playback,
  /// Seek waits for a new frame after SeekTo, and Ended stops further handling.
  /// </summary>
  private enum PlayerState {
    Init,
    Prepare,
    Playing,
    Ready,
    Seek,
    Ended
  }

  /// <summary>
  /// Multiplies MediaPlayerCtrl millisecond values into seconds.
  /// </summary>
  const float MsecToSec = 0.001f;

  // Pause / Resume
  bool isPaused = false;

  // Playable director sync
  bool shouldSyncDirector = false;

  // Count for handle touch
  int touchedCount = 0;

  // Count for skip UI update
  int skipUiCount = 0;

  // Count for skip update
  int skipUpdateCount = 0;

  // Count for measure audio ahead time
  int measureAudioAheadtimeCount = 0;

  // Last seek position of video player
  int seekedPosition = 0;

  // Sync threshould seconds
  const float syncThreshold = 0.1f;

  /// <summary>
  /// Smoothed drift estimates in seconds, shared across scene loads because they are static;
  /// syncTime adds or subtracts them when setting positions.
  /// </summary>
  static float videoAheadtime = 0f;
  static float audioAheadtime = 0f;

  /// <summary>
  /// Recent raw drift samples: up to 4 video samples and 12 audio samples (3 sources × 4 rounds).
  /// </summary>
  private Queue<float> videoAheadTimes = new Queue<float>();
  private Queue<float> audioAheadTimes = new Queue<float>();

  /// <summary>
  /// Seconds added to audio targets in syncTime and subtracted from each audio sample in
  /// measureAndSyncAudio.
  /// </summary>
  const float audioLatency = 0.15f;

  // Views for video player mode
  GameObject viewPlayerIllust;
  GameObject viewPlayerSound;
  GameObject viewPlayerVr;

  // View for sound only mode
  GameObject viewSoundOnly;

  // View for VR play
  GameObject viewVrDialog;
  GameObject viewVrButton;

  GameObject viewPlayButton;
  GameObject viewPauseButton;

  // Player for each mode.
  MediaPlayerCtrl playerIllust;
  MediaPlayerCtrl playerSound;
  MediaPlayerCtrl playerVr;

  // Cameras for each mode.
  Camera camera2D;
  Camera cameraVrSingle;
  Camera cameraVr;

  // Each speaker's voices and other sounds.
  AudioSource actor1;
  AudioSource actor2;
  AudioSource other;

  // Video streaming player
  MediaPlayerCtrl player;

  // Timeline director for audios
  PlayableDirector director;

  // Slider for video timeline
  Slider slider;

  // Text fields
  Text textTitle;
  Text textDuration;

  // Audio bundle
  AssetBundle audioBundle;

  // Last touched time for hiding UI
  float lastTouchedTime;

  // UI panels
  GameObject topPanel;
  GameObject bottomPanel;

  /// <summary>
  /// Cached on the first hideUI; Vector3.zero means the positions have not been captured yet.
  /// </summary>
  Vector3 topPanelBasePos;
  Vector3 bottomPanelBasePos;

  bool isUiVisible = true;

  // Player state
  PlayerState state = PlayerState.Prepare;

  // Decryption proxy
  DecryptionProxy proxy;

  /// <summary>
  /// Must run before the scene loads, because Start and loadMovie read contentInfo and playerMode.
  /// The one-frame yield separates the repository lookup from the mode change and scene load.
  /// </summary>
  public static IEnumerator LoadPlayer(int contentNumber, PlayerMode mode) {
    contentInfo = MovieContentDict[contentNumber];
    contentInfo.ContentInfo = ContentInfoRepository.GetContent(contentNumber);

    yield return null;

    playerMode = mode;
    yield return SceneUtil.Load(new SceneInfo() { Name = "PlayerScene", ScreenMode = ScreenMode.Movie });
  }

  /// <summary>
  /// Objects are found by name, so renaming a scene object makes the matching lookup return null
  /// and later calls throw.
  /// </summary>
  void Start() {
    Util.Log("PlayerScene.Start(): enter");

    // Setup refs to public objects
    camera2D     = GameObject.Find("Camera2D").GetComponent<Camera>();
    cameraVr     = GameObject.Find("CameraVr").GetComponent<Camera>();
    cameraVrSingle = GameObject.Find("CameraVrSingle").GetComponent<Camera>();

    viewPlayerIllust  = GameObject.Find("movieViewIllust");
    playerIllust = GameObject.Find("movieViewIllust").GetComponent<MediaPlayerCtrl>();

    viewPlayerSound   = GameObject.Find("movieViewSound");
    playerSound  = GameObject.Find("movieViewSound").GetComponent<MediaPlayerCtrl>();

    viewPlayerVr      = GameObject.Find("movieSphere");
    playerVr     = GameObject.Find("movieSphere").GetComponent<MediaPlayerCtrl>();
    actor1       = GameObject.Find("Actor1").GetComponent<AudioSource>();
    actor2       = GameObject.Find("Actor2").GetComponent<AudioSource>();
    other        = GameObject.Find("other").GetComponent<AudioSource>();

    // Sound only mode
    viewVrDialog      = Util.FindDescendants(gameObject, "img_vr");
    viewSoundOnly     = Util.FindDescendants(gameObject, "img_SoundOnly");

    viewPlayButton    = Util.FindDescendants(gameObject, "btn_play");
    viewPauseButton   = Util.FindDescendants(gameObject, "btn_pause");
    viewVrButton      = Util.FindDescendants(gameObject, "btn_vr");

    topPanel = Util.FindDescendants(gameObject, "TopPanel");
    bottomPanel = Util.FindDescendants(gameObject, "BottomPanel");

    slider       = Util.FindDescendants(gameObject, "slider").GetComponent<Slider>();

    // Setup UI action
    Util.FindDescendants(gameObject, "btn_back").GetComponent<Button>().onClick.AddListener(onBack);

    // Cycles Illust → SoundOnly → VrSingle → Illust; either VrDouble mode falls to Illust.
    // Reloading resumes about 3 s before the current position.
    Util.FindDescendants(gameObject, "btn_switch").GetComponent<Button>().onClick.AddListener(() => {
      switch (playerMode) {
        case PlayerMode.Illust:
          playerMode = PlayerMode.SoundOnly;
          break;
        case PlayerMode.SoundOnly:
          playerMode = PlayerMode.VrSingle;
          break;
        default:
          playerMode = PlayerMode.Illust;
          break;
      }
      StartCoroutine(loadMovie());
    });

    viewPlayButton.GetComponent<Button>().onClick.AddListener(() => { onPlay(); });
    viewPauseButton.GetComponent<Button>().onClick.AddListener(() => { onPause(); });

    viewVrButton.GetComponent<Button>().onClick.AddListener(() => {
      // touchedCount 2 makes handleUI's "touchedCount == 1" check miss while this tap is still
      // down, so only a later fresh tap leaves VrDoubleTransition. skipUiCount 5 ignores input for
      // the next four frames.
      touchedCount = 2;
      skipUiCount = 5;

      if (playerMode != PlayerMode.VrSingle) {
        return;
      }

      // In transition VRDouble dialog
      onPause();
      playerMode = PlayerMode.VrDoubleTransition;
      hideUI();
      setCamera();
    });

    // Setup text
    textDuration = Util.FindDescendants(gameObject, "txt_duration").GetComponent<Text>();

    textTitle    = Util.FindDescendants(gameObject, "txt_movieTitle").GetComponent<Text>();
    textTitle.text = contentInfo.Title;

    Util.Log("PlayerScene.Start(): setup objects");


    setCamera();
    Util.Log("PlayerScene.Start(): setCamera");

    // Replaces the sphere materials with the left and right eye materials from Resources.
    var leftMaterial = Resources.Load("Player/VideoLeftAndroid") as Material;
    var rightMaterial = Resources.Load("Player/VideoRightAndroid") as Material;
    Util.Log(String.Format("set material {0} {1}", GameObject.Find("movieSphere").GetComponent<MeshRenderer>().materials[0], leftMaterial));
    Util.Log(String.Format("set material {0} {1}", GameObject.Find("movieSphereRight").GetComponent<MeshRenderer>().materials[0], rightMaterial));
    GameObject.Find("movieSphere").GetComponent<MeshRenderer>().materials = new Material[] { leftMaterial };
    GameObject.Find("movieSphereRight").GetComponent<MeshRenderer>().materials = new Material[] { rightMaterial };

    StartCoroutine(loadMovie());

    Util.Log("PlayerScene.Start(): leave");
  }

  /// <summary>
  /// Pauses everything before leaving so nothing keeps playing during the scene load.
  /// </summary>
  void onBack() {
    pauseAllMedia();
    StartCoroutine(SceneUtil.Load(ContentScene.Scene));
  }

  /// <summary>
  /// Needs player to be set by loadMovie; director is optional. The button visibility follows
  /// isPaused.
  /// </summary>
  void onPause() {
    isPaused = true;

    if (this.director != null) {
      this.director.Pause();
    }
    actor1.Pause();
    actor2.Pause();
    other.Pause();
    player.Pause();

    viewPlayButton.SetActive(isPaused);
    viewPauseButton.SetActive(!isPaused);
  }

  /// <summary>
  /// playMedia does nothing unless state is Ready, so pressing play during Init, Prepare or Seek
  /// only clears isPaused, and playback starts later from the state machine.
  /// </summary>
  void onPlay() {
    isPaused = false;
    playMedia();

    viewPlayButton.SetActive(isPaused);
    viewPauseButton.SetActive(!isPaused);
  }

  /// <summary>
  /// Used both for the first load and for every mode switch, so it first tears down the previous
  /// proxy and media. Not-downloaded content is streamed after network checks; downloaded content
  /// is read from its BasePath. Either way the player loads stream.m3u8 from the proxy and state
  /// becomes Init.
  /// </summary>
  IEnumerator loadMovie() {
    setCamera();
    yield return null;

    Util.Log(String.Format("loadMovie start: {0}", playerMode));

    // Computed before player is replaced. First load: null → 0 × 0.001 − 3 = −3. At 65000 ms the
    // result is 62 s.
    initialPosition = (player?.GetSeekPosition() ?? 0) * MsecToSec - 3;

    pauseAllMedia();
    viewSoundOnly.SetActive(false);

    // Cleared here and set again only by loadTimelineAsync, so Illust and SoundOnly always play
    // the video's own audio at volume 1.
    shouldSyncDirector = false;

    // The old proxy is disposed before a new one is created for the new mode's source.
    if (proxy != null) {
      proxy.Dispose();
    }

    proxy = null;

    yield return null;

    string contentID = null;
    string baseUrl = null;

    switch (playerMode) {
      case PlayerMode.SoundOnly:
        player = playerSound;
        contentID = contentInfo.ContentInfo.Sound.ContentID;
        baseUrl = contentInfo.ContentInfo.IsSoundDownloaded ? contentInfo.ContentInfo.Sound.BasePath : null;
        viewPlayerSound.SetActive(true);
        viewPlayerIllust.SetActive(false);
        viewPlayerVr.SetActive(false);
        break;
      case PlayerMode.Illust:
        player = playerIllust;
        contentID = contentInfo.ContentInfo.Illust.ContentID;
        baseUrl = contentInfo.ContentInfo.IsIllustDownloaded ? contentInfo.ContentInfo.Illust.BasePath : null;
        viewPlayerSound.SetActive(false);
        viewPlayerIllust.SetActive(true);
        viewPlayerVr.SetActive(false);
        break;
      // VrSingle, VrDouble and VrDoubleTransition all use the sphere player and are the only modes
      // that load the timeline audio.
      default:
        player = playerVr;
        contentID = contentInfo.ContentInfo.Vr.ContentID;
        baseUrl = contentInfo.ContentInfo.IsVrDownloaded ? contentInfo.ContentInfo.Vr.BasePath : null;
        viewPlayerSound.SetActive(false);
        viewPlayerIllust.SetActive(false);
        viewPlayerVr.SetActive(true);

        yield return loadTimelineAsync();
        break;
    }

    // A null baseUrl means the chosen variant is not downloaded and must be streamed.
    if (baseUrl == null) {
      // With no network, XR is turned off so the alert is visible, and the player returns to the
      // content scene.
      if (Application.internetReachability == NetworkReachability.NotReachable) {
        XRSettings.enabled = false;
        yield return AlertUtil.ShowAlert(gameObject, "X002").StartAsCoroutine();

        pauseAllMedia();
        yield return SceneUtil.Load(ContentScene.Scene);
        yield break;
      }
      if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
        XRSettings.enabled = false;

        bool alertResult = false;
        // Any answer other than No continues streaming over the carrier network.
        yield return AlertUtil.ShowAlert(gameObject, "C003").StartAsCoroutine(new Action <AlertUtil.AlertResult>(r => {
          alertResult = (r != AlertUtil.AlertResult.No);
        }));
        if (!alertResult) {
          pauseAllMedia();
          yield return SceneUtil.Load(ContentScene.Scene);
          yield break;
        }
      }

      // The error callback leaves downloadInfo null, which the next check handles by showing an
      // alert and stopping here while the scene stays open.
      Lip.GetContentUrl.Response downloadInfo = null;

      yield return Lip.GetContentUrl.RequestAsync(contentID, GetContentUrl.DownloadType.Streaming).StartAsCoroutine(res => {
        downloadInfo = res.Content;
      }, err => {
      });

      if (downloadInfo == null) {
        yield return AlertUtil.ShowAlert(gameObject, "X002").StartAsCoroutine();
        yield break;
      }

      Util.Log(String.Format("DecryptionProxy from: {0}", downloadInfo.Uri));

      // initialize decryption proxy
      byte[] key = Lip.ContentKeysDataRepository.GetRawKey(contentInfo.ScenarioContentID, Lip.CredentialDataRepository.GetDecryptor());
      // The key comes from the scenario content ID, not the variant's contentID, and the streaming
      // source also passes its cookie.
      proxy = new DecryptionProxy(key, downloadInfo.Uri, downloadInfo.Cookie);
      proxy.Start();

      // load decrypted stream
      state = PlayerState.Init;
      // Init makes updateMovieState wait for a positive duration before seeking and playing.
      player.Load(proxy.Url + "stream.m3u8");
      yield return null;

      setCamera();
      yield return null;

      // Re-centres head tracking once the camera for the new mode is active.
      InputTracking.Recenter();

      Util.Log(String.Format("loadMovie end: {0}, Streaming", playerMode));
    }
    else {
      Util.Log(String.Format("DecryptionProxy from: {0}", baseUrl));

      // initialize decryption proxy
      byte[] key = Lip.ContentKeysDataRepository.GetRawKey(contentInfo.ScenarioContentID, Lip.CredentialDataRepository.GetDecryptor());
      // Local source: same key, with the downloaded BasePath and no cookie.
      proxy = new DecryptionProxy(key, baseUrl, null);
      proxy.Start();

      // load decrypted stream
      state = PlayerState.Init;
      player.Load(proxy.Url + "stream.m3u8");
      yield return null;

      setCamera();
      yield return null;

      InputTracking.Recenter();

      Util.Log(String.Format("loadMovie end: {0}, Local", playerMode));
    }
  }

  /// <summary>
  /// Turns off all three cameras and then turns one back on, so exactly one stays active after a
  /// successful run. Exceptions are logged rather than thrown, so callers such as Start and
  /// loadMovie keep going.
  /// </summary>
  void setCamera() {
    try {
      camera2D.gameObject.SetActive(false);
      cameraVrSingle.gameObject.SetActive(false);
      cameraVr.gameObject.SetActive(false);

      switch (playerMode) {
        case PlayerMode.VrDouble:
          cameraVr.gameObject.SetActive(true);
          LazyLoadUIUtil.SetVisible(viewVrDialog, false);
          LazyLoadUIUtil.SetVisible(viewVrButton, false);
          XRSettings.enabled = true;
          QualitySettings.vSyncCount = 1;
          break;
        // Waits for the stereo view: the dialog is shown, playback paused and XR kept off until
        // handleUI sees a fresh tap. onPause throws while player is still null, and the catch
        // below absorbs it.
        case PlayerMode.VrDoubleTransition:
          cameraVr.gameObject.SetActive(true);
          LazyLoadUIUtil.SetVisible(viewVrDialog, true);
          LazyLoadUIUtil.SetVisible(viewVrButton, false);
          hideUI();
          onPause();

          XRSettings.enabled = false;
          QualitySettings.vSyncCount = 4;
          break;
        case PlayerMode.VrSingle:
          cameraVrSingle.gameObject.SetActive(true);
          LazyLoadUIUtil.SetVisible(viewVrDialog, false);
          LazyLoadUIUtil.SetVisible(viewVrButton, true);
          XRSettings.enabled = false;
          QualitySettings.vSyncCount = 2;
          break;
        default:
          camera2D.gameObject.SetActive(true);
          LazyLoadUIUtil.SetVisible(viewVrDialog, false);
          LazyLoadUIUtil.SetVisible(viewVrButton, false);
          XRSettings.enabled = false;
          // vSync divisors by mode: VrDouble 1, VrSingle and Illust 2, VrDoubleTransition and
          // SoundOnly 4.
          QualitySettings.vSyncCount = playerMode == PlayerMode.SoundOnly ? 4 : 2;
          break;
      }

      viewSoundOnly.SetActive(playerMode == PlayerMode.SoundOnly);
    }
    catch (Exception e) {
      Util.Warn(e);
    }
  }

  /// <summary>
  /// Requests the three clips one after another; with no bundle each yield returns null and only
  /// waits a frame.
  /// </summary>
  IEnumerator loadAudioBackground() {
    yield return audioBundle?.LoadAssetAsync(contentInfo.Audio1Path.ToLower());
    yield return audioBundle?.LoadAssetAsync(contentInfo.Audio2Path.ToLower());
    yield return audioBundle?.LoadAssetAsync(contentInfo.Audio3Path.ToLower());
  }

  /// <summary>
  /// Loads at most once per component lifetime, and not at all when the asset ContentID is blank.
  /// In that case audioBundle stays null, the clips below are null, and timeline sync is off.
  /// </summary>
  void loadBundle() {
    if (audioBundle == null) {
      // The bundle name repeats the ID as "id/id".
      if (!string.IsNullOrWhiteSpace(contentInfo.ContentInfo.Asset.ContentID)) {
        audioBundle = BundleUtil.Load(new BundleInfo() {
          Name = String.Format("{0}/{1}", contentInfo.ContentInfo.Asset.ContentID, contentInfo.ContentInfo.Asset.ContentID),
          Ccid = contentInfo.ScenarioContentID
        });

        Util.Log(String.Format("Bundle {0} loaded", contentInfo.ContentInfo.Asset.ContentID));
      }
    }
  }

  IEnumerator loadTimelineAsync() {
    Util.Log("loadTimelineAsync start");

    loadBundle();

    // The director is found by name, for example "director12" for content 12; null if that object
    // is absent.
    director = GameObject.Find(String.Format("director{0}", contentInfo.ContentNumber))?.GetComponent<PlayableDirector>();
    yield return null;

    // Load audios by asset bundle
    var audioReq1 = audioBundle?.LoadAssetAsync(contentInfo.Audio1Path.ToLower());
    yield return audioReq1;
    var audioReq2 = audioBundle?.LoadAssetAsync(contentInfo.Audio2Path.ToLower());
    yield return audioReq2;
    var audioReq3 = audioBundle?.LoadAssetAsync(contentInfo.Audio3Path.ToLower());
    yield return audioReq3;

    // A missing bundle or asset leaves the clip null.
    actor1.clip = audioReq1?.asset as AudioClip;
    actor2.clip = audioReq2?.asset as AudioClip;
    other.clip  = audioReq3?.asset as AudioClip;

    // Sync needs the director and all three assets; if any one is missing, the video plays with
    // its own audio.
    shouldSyncDirector = director != null && audioReq1?.asset != null && audioReq2?.asset != null && audioReq3?.asset != null;

    Util.Log(String.Format("loadTimelineAsync end: {0}", shouldSyncDirector));
  }

  /// <summary>
  /// The panels stay hidden in both stereo modes.
  /// </summary>
  void showUI() {
    if (isUiVisible) { return; }
    if (playerMode == PlayerMode.VrDoubleTransition || playerMode == PlayerMode.VrDouble) { return; }

    iTween.MoveTo(topPanel,    topPanelBasePos, 1.0f);
    iTween.MoveTo(bottomPanel, bottomPanelBasePos, 1.0f);
    isUiVisible = true;
  }

  void hideUI() {
    if (!isUiVisible) { return; }

    // Captures the resting positions on the first hide so showUI can restore them.
    if (topPanelBasePos == Vector3.zero) {
      topPanelBasePos = topPanel.transform.position;
      bottomPanelBasePos = bottomPanel.transform.position;
    }

    // Both offsets use topPanel's scale: 240 units up for the top panel and 240 down for the
    // bottom.
    iTween.MoveTo(topPanel,    topPanelBasePos + new Vector3(0f, topPanel.transform.lossyScale.y * 240), 1.5f);
    iTween.MoveTo(bottomPanel, bottomPanelBasePos + new Vector3(0f, topPanel.transform.lossyScale.y * -240), 1.5f);
    isUiVisible = false;
  }

  /// <summary>
  /// Used by the Ready state so that while a finger is on the slider area the slider is not
  /// overwritten by the video position.
  /// </summary>
  bool isBottomTouched() {
    if (XRSettings.enabled || (Input.touchCount == 0)) {
      return false;
    }

    // Touch y is measured from the bottom of the screen, so on a 1920-pixel-high screen a touch
    // below 384 counts.
    return (Input.GetTouch(0).position.y / Screen.height) < 0.2;
  }

  /// <summary>
  /// Also requires player to be assigned.
  /// </summary>
  bool isPlayerReady {
    get { return player != null && (player.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.READY || player.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING || player.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED); }
  }

  /// <summary>
  /// Runs every frame before the player is checked. A hold longer than 15 frames in VrDouble
  /// re-centres tracking, and a shorter tap, judged on release, toggles pause. Escape leaves stereo
  /// VR, or leaves the scene otherwise.
  /// </summary>
  void handleUI() {
    // The counter is decremented on every call, so setting it to 5 skips the next four calls and
    // processes the fifth.
    if ((--skipUiCount) > 0) {
      return;
    }

    if (Input.touchCount > 0 || Input.GetMouseButton(0)) {
      lastTouchedTime = Time.time;
      showUI();
      touchedCount++;

      // Re-centres on every frame of a hold once the hold passes 15 frames.
      if (playerMode == PlayerMode.VrDouble && touchedCount > 15) {
        InputTracking.Recenter();
      }

      // Only a fresh tap reaches 1 here; the VR button's 2 prevents the button tap itself from
      // switching.
      if (playerMode == PlayerMode.VrDoubleTransition && touchedCount == 1) {
        playerMode = PlayerMode.VrDouble;
        setCamera();
        InputTracking.Recenter();
        onPlay();
        skipUiCount = 5;
        touchedCount = 0;
        return;
      }
    }
    else {
      // On release: a hold of 1–15 frames in VrDouble toggles play and pause.
      if (touchedCount > 0 && playerMode == PlayerMode.VrDouble && touchedCount <= 15) {
        if (isPaused) {
          onPlay();
        }
        else {
          onPause();
        }
        skipUiCount = 5;
      }

      // Hides the UI only during playback, 3 s after the last touch.
      if (state == PlayerState.Ready && Time.time - lastTouchedTime > 3f) {
        hideUI();
      }
      touchedCount = 0;
    }

    // With XR on (VrDouble), Escape returns to VrSingle instead of leaving the scene.
    if (Input.GetKeyDown(KeyCode.Escape)) {
      if (XRSettings.enabled) {
        // VRモードを抜けて2Dへ。
        playerMode = PlayerMode.VrSingle;
        setCamera();
        skipUiCount = 5;
        touchedCount = 0;
        return;
      }
      onBack();
      return;
    }
  }

  /// <summary>
  /// Called only when player is set and skipUpdateCount allows. The end check runs before the state
  /// switch so an ended video is not processed further.
  /// </summary>
  void updateMovieState() {
    // Current video position in seconds.
    var newPos = player.GetSeekPosition() * MsecToSec;

    // Handle video end
    if (state != PlayerState.Ended && (player.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.END || (player.GetDuration() > 0 && player.GetSeekPosition() > player.GetDuration() - 200))) { // Hack 再生位置が判定品。アンドロイド側の実装の関係かも。。
      // End is either the player's END state or a position within 200 ms of the duration; with a
      // duration of 300000 ms, position 299850 counts as ended.
      state = PlayerState.Ended;
      pauseAllMedia();

      // Chained episodes continue in the same mode except VrDouble, which returns to the content
      // scene.
      if (contentInfo.NextContent > 0 && playerMode != PlayerMode.VrDouble) {
        // Playing list in VRDouble mode, needs porting.
        StartCoroutine(LoadPlayer(contentInfo.NextContent, playerMode));
      }
      else {
        StartCoroutine(SceneUtil.Load(ContentScene.Scene));
      }
      // Holds off state updates for 30 frames while the next scene loads.
      skipUpdateCount += 30;
      return;
    }

    // State machine
    switch (state) {
      // Init waits until the player reports a positive duration.
      case PlayerState.Init:
        if (player.GetDuration() > 0) {
          // Duration 125000 ms gives 125 s, shown as "2:05", and the slider's maximum becomes 125.
          int seconds = player.GetDuration() / 1000;
          textDuration.text = String.Format("{0:0}:{1:00}", seconds / 60, seconds % 60);
          slider.maxValue = player.GetDuration() * MsecToSec;
          seekMedia(initialPosition);
          // Overrides the Seek state that seekMedia just set, so the first start goes through
          // Prepare instead of Seek.
          state = PlayerState.Prepare;
        }
        break;
      case PlayerState.Prepare:
        if (isPlayerReady) {
          state = PlayerState.Ready;
          playMedia();
          Util.Log("Media play");
        }
        break;
      // When the player drops to NOT_READY, the timeline audio is resynced to the video.
      case PlayerState.Ready:
        if (player.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.NOT_READY) {
          syncMedia();
        }
        else if (!isBottomTouched()) {
          // A gap of more than 1 s means the slider was moved, so the video seeks to the slider;
          // otherwise the slider follows the video.
          if (Math.Abs(slider.value - newPos) > 1.0f) {
            seekMedia(slider.value);
          }
          else {
            slider.value = newPos;
          }
        }
        measureAndSyncAudio(newPos);
        break;
      // Leaves Seek only when the player is ready, not paused, and reports a position other than
      // the requested one, which indicates a new frame.
      case PlayerState.Seek:
        if (isPlayerReady && !isPaused && seekedPosition != player.GetSeekPosition()) {
          // Wait newer frame rendered
          state = PlayerState.Ready;
          skipUpdateCount += 10;
          playMedia();
          Util.Log("Seeked");
        }
        break;
    }
  }

  /// <summary>
  /// handleUI runs even before a player exists so that Escape and touches still work.
  /// </summary>
  void Update() {
    try {
      handleUI();
    }
    catch (Exception e) {
      Util.Warn(e);
    }

    if (player == null) {
      return;
    }

    // With sync on, updates wait until the director has a playable asset.
    if (shouldSyncDirector) {
      if (director?.playableAsset == null) {
        return;
      }
    }

    // With a count of 3, the next two frames are skipped and the third runs; a count of 0 runs
    // every frame.
    if (skipUpdateCount > 0 && (--skipUpdateCount) > 0) {
      return;
    }

    try {
      updateMovieState();
    }
    catch (Exception e) {
      Util.Warn(e);
    }
  }

  /// <summary>
  /// Moves the director to the target plus the video lead, and each AudioSource to that position
  /// minus the audio lead plus latency. Does nothing when sync is off.
  /// </summary>
  void syncTime(float? target = null) {
    if (!shouldSyncDirector) { return; }
    // Without a target, the target is the video position mapped onto the timeline by
    // TimelineOffset.
    var v = target ?? (player.GetSeekPosition() * MsecToSec + contentInfo.TimelineOffset);

    var dv = v + videoAheadtime;
    // Example: video 10 s, offset 4.40, videoAheadtime 0.05, audioAheadtime 0.02: v = 14.40, dv =
    // 14.45, da = 14.45 − 0.02 + 0.15 = 14.58.
    var da = dv - audioAheadtime + audioLatency;

    director.time = dv;
    actor1.time = da;
    actor2.time = da;
    other.time  = da;

    // Old samples describe positions from before the jump, so they are cleared. The next
    // measurement comes 30 calls later.
    audioAheadTimes.Clear();
    videoAheadTimes.Clear();
    measureAudioAheadtimeCount = 30;
  }

  /// <summary>
  /// Called every Ready frame, but samples only when the countdown reaches zero, then waits another
  /// 120 calls. Drift is measured against the director time, averaged over recent samples, folded
  /// into the static leads, and triggers syncTime when an average exceeds 0.1 s.
  /// </summary>
  void measureAndSyncAudio(float videoPosSec) {
    // The countdown runs even with sync off, so it is not stale when sync turns on.
    measureAudioAheadtimeCount--;

    if (!shouldSyncDirector) {return ;}

    if (measureAudioAheadtimeCount > 0) { return; }
    measureAudioAheadtimeCount = 120;

    var videoPos = videoPosSec + contentInfo.TimelineOffset;
    var pos = (float)director.time;

    // Positive means the video is ahead of the director.
    videoAheadTimes.Enqueue(videoPos - pos);

    // Latency is subtracted because syncTime placed each AudioSource that far ahead on purpose.
    audioAheadTimes.Enqueue(actor1.time - pos - audioLatency);
    audioAheadTimes.Enqueue(actor2.time - pos - audioLatency);
    audioAheadTimes.Enqueue(other.time  - pos - audioLatency);

    // Keeps the last four rounds: 4 video samples and 12 audio samples.
    while (videoAheadTimes.Count > 4) {
      videoAheadTimes.Dequeue();
    }
    while (audioAheadTimes.Count > 12) {
      audioAheadTimes.Dequeue();
    }

    float videoAheadAverage = videoAheadTimes.Average();
    float audioAheadAverage = audioAheadTimes.Average();

    // Exponential smoothing: an old lead of 0.10 with a new average of 0.20 becomes 0.10 × 0.8 +
    // 0.20 × 0.2 = 0.12.
    videoAheadtime = videoAheadtime * 0.8f + videoAheadAverage * 0.2f;
    audioAheadtime = audioAheadtime * 0.8f + audioAheadAverage * 0.2f;

    // The decision uses the raw average, not the smoothed lead; either drift triggers a
    // realignment.
    if (Math.Abs(videoAheadAverage) > syncThreshold) {
      Util.Log(String.Format("director sync out: {0:0.000} <-> {1:0.000}", director.time, videoPos));
      syncTime();
    }

    if (Math.Abs(audioAheadAverage) > syncThreshold) {
      Util.Log(String.Format("Audio sync out: {0}", audioAheadAverage));
      syncTime();
    }
  }

  /// <summary>
  /// Each pause has its own try, so a failure in one source still lets the rest pause; null sources
  /// are skipped.
  /// </summary>
  void pauseAllMedia() {
    try {
      playerSound?.Pause();
    }
    catch { }

    try {
      playerIllust?.Pause();
    }
    catch { }

    try {
      playerVr?.Pause();
    }
    catch { }

    try {
      director?.Pause();
    }
    catch { }
    try {
      actor1?.Pause();
    }
    catch { }
    try {
      actor2?.Pause();
    }
    catch { }
    try {
      other?.Pause();
    }
    catch { }
  }

  /// <summary>
  /// Skips one frame, then realigns the timeline to the video.
  /// </summary>
  void syncMedia() {
    skipUpdateCount += 2;
    syncTime();
  }

  /// <summary>
  /// Starts playback only when not paused and in the Ready state. With timeline audio, the video is
  /// muted and the director and clips are aligned first.
  /// </summary>
  void playMedia() {
    if (isPaused || state != PlayerState.Ready) {
      return;
    }
    skipUpdateCount += 10;

    if (shouldSyncDirector) {
      player.SetVolume(0f);

      syncTime();
      director.Play();
      actor1.Play();
      actor2.Play();
      other.Play();

      // The first drift sample is taken 10 calls after play starts.
      measureAudioAheadtimeCount = 10;
    }
    else {
      player.SetVolume(1f);
    }
    player.Play();
  }

  /// <summary>
  /// Clamps the request to the slider range, seeks the video in milliseconds, and moves the
  /// timeline to the matching offset time while the audio stays paused. The Seek state then resumes
  /// playback once a new frame arrives.
  /// </summary>
  void seekMedia(float videoPosSec) {
    skipUpdateCount += 3;

    // Audio is paused so it does not run ahead while the video seeks.
    director?.Pause();

    actor1?.Pause();
    actor2?.Pause();
    other?.Pause();

    // Clamped to [0, max − 0.5]: with a maximum of 125, a request for 130 becomes 124.5 and −3
    // becomes 0.
    videoPosSec = Math.Max(0, Math.Min(slider.maxValue - 0.5f, videoPosSec));
    seekedPosition = (int)(videoPosSec * 1000);
    player.SeekTo(seekedPosition);
    slider.value = videoPosSec;

    // syncTime does nothing when sync is off, so the director is then left paused.
    syncTime(seekedPosition * MsecToSec + contentInfo.TimelineOffset);
    slider.value = videoPosSec;
    // Init overrides this with Prepare right after this call.
    state = PlayerState.Seek;
  }
}
