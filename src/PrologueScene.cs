/*
 * Plays a prologue movie through MediaPlayerCtrl, with play, pause, back and seek-slider controls,
 * and loads the global menu when the movie ends. Start wires the buttons and loads the file.
 * Update then drives a state machine from Init through Prepare to Ready, detouring through Seek or
 * Sync and returning to Ready once the player reports READY, PLAYING or PAUSED. skipUpdateCount
 * holds off state handling for some frames after Pause, Play and Seek calls. While in Ready, the
 * top and bottom panels slide away after three seconds without input and slide back on touch.
 */
using UnityEngine;
using UnityEngine.UI;
using Gvr.Internal;

public class PrologueScene : MonoBehaviour
{
	/// <summary>
	/// Landscape mode makes SceneUtil.Load switch to LandscapeLeft before this scene loads.
	/// </summary>
	public static SceneInfo Scene = new SceneInfo()
	{
		Name = "PrologueScene",
		ScreenMode = ScreenMode.Landscape
	};
	/// <summary>
	/// Set by the pause button. While it is true, playMedia does nothing, so Prepare, Sync and Seek
	/// still reach Ready but playback does not resume.
	/// </summary>
	private bool isPaused = false;
	private enum PlayerState
	{
		Init,
		Prepare,
		Playing,
		Ready,
		Sync,
		Seek,
		Ended,
	}
	private PlayerState state;
	/// <summary>
	/// Frames during which state handling is skipped. Pause, Play and Seek each add to it, and
	/// every Update subtracts one, down to zero, before the check.
	/// </summary>
	private int skipUpdateCount;
	private GameObject viewIllust;
	private GameObject viewPlayButton;
	private GameObject viewPauseButton;
	private GameObject topPanel;
	private GameObject bottomPanel;
	private MediaPlayerCtrl player;
	private Slider slider;
	private Text textDuration;
	/// <summary>
	/// Time of the last input, or of the last frame spent outside Ready. The UI hides once this is
	/// more than 3 seconds old.
	/// </summary>
	private float lastTouchedTime;
	private bool isUiVisible = true;
	/// <summary>
	/// Captured on the first hideUI and used by showUI as the slide-back target. A zero vector
	/// means they have not been captured yet.
	/// </summary>
	private Vector3 topPanelBasePos;
	private Vector3 bottomPanelBasePos;

	#region Schene Methods

	void Start()
	{
		lastTouchedTime = Time.time;

		// ムービーを読み込む
		viewIllust = GameObject.Find("movieViewIllust");
		this.player = GameObject.Find("movieViewIllust").GetComponent<MediaPlayerCtrl> ();
		viewPlayButton = Util.FindDescendants(gameObject, "btn_play");
		viewPauseButton = Util.FindDescendants(gameObject, "btn_pause");

		topPanel = Util.FindDescendants(gameObject, "TopPanel");
		bottomPanel = Util.FindDescendants(gameObject, "BottomPanel");

		this.slider = Util.FindDescendants(gameObject, "slider").GetComponent<Slider>();
		// Pauses first so the movie stops while SceneUtil.Load fades out and loads the menu.
		Util.FindDescendants(gameObject, "btn_back").GetComponent<Button>().onClick.AddListener(() => {
			if (player != null)
				player.Pause();
			StartCoroutine(SceneUtil.Load(GlobalMenuScene.Scene));
		});

		viewPlayButton.GetComponent<Button>().onClick.AddListener(() => {
			this.isPaused = false;
			this.playMedia();
			// Shows only the button that undoes the current state: play while paused, pause while
			// playing.
			viewPlayButton.SetActive(isPaused);
			viewPauseButton.SetActive(!isPaused);
		});

		viewPauseButton.GetComponent<Button>().onClick.AddListener(() => {
			this.isPaused = true;
			player.Pause();
			viewPlayButton.SetActive(isPaused);
			viewPauseButton.SetActive(!isPaused);
		});

        this.textDuration = Util.FindDescendants(gameObject, "txt_duration").GetComponent<Text>();

		this.loadMovie();
    }

	private void loadMovie()
	{
		try
		{
			// If Load throws, the warning is logged and state keeps its default value, Init.
			player.Load("prologue.mp4");
			this.state = PlayerState.Init;
		}
		catch (System.Exception e)
		{
			Util.Warn(e);
		}
	}

	private void showUI()
	{
		// The early return keeps calls made every frame from restarting the tween.
		if (this.isUiVisible)
			return;

		iTween.MoveTo(topPanel, this.topPanelBasePos, 1f);
		iTween.MoveTo(bottomPanel, this.bottomPanelBasePos, 1f);

		this.isUiVisible = true;
	}

	private void hideUI()
	{
		if (!this.isUiVisible)
			return;

		// Base positions are read only once, while the panels are still in place, so a later hide
		// doesn't start from a moved position.
		if (this.topPanelBasePos == Vector3.zero)
		{
			this.topPanelBasePos = this.topPanel.transform.position;
			this.bottomPanelBasePos = this.bottomPanel.transform.position;
		}

		// Each panel moves 80 units times the top panel's lossy y scale, the top panel up and the
		// bottom panel down. For example, a scale of 0.01 moves each panel by 0.8.
		iTween.MoveTo(topPanel, this.topPanelBasePos + new Vector3(0, this.topPanel.transform.lossyScale.y * 80), 1.5f);
		iTween.MoveTo(bottomPanel, this.bottomPanelBasePos + new Vector3(0, this.topPanel.transform.lossyScale.y * -80), 1.5f);

		this.isUiVisible = false;
	}

	private bool isPlayerReady
	{
		get
		{
            // Any other player state, such as NOT_READY or END, counts as not ready.
            return (player.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.READY)
                   || (player.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
                   || (player.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED);
		}
	}
    
    void Update()
	{
		// Update UI visibility
		if (state != PlayerState.Ready || Input.touchCount > 0 || Input.GetMouseButton(0))
		{
			lastTouchedTime = Time.time;
			showUI();
		}
		else if (isUiVisible && Time.time - lastTouchedTime > 3f)
		{
			hideUI();
		}
		// Escape is checked before the null and skip checks, so it works even while frames are
		// being skipped.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (player != null)
				player.Pause();
			StartCoroutine(SceneUtil.Load(GlobalMenuScene.Scene));
			return;
		}

		if (this.player == null)
			return;

		// Seek position is in milliseconds: 83500 becomes 83.5 seconds, matching the slider's
		// units.
		float current = this.player.GetSeekPosition() / 1000f;

		// The count is decremented before the check, so a count of n skips n-1 Updates. With 3,
		// handling resumes on the third Update, when the count reaches zero.
		if (skipUpdateCount > 0)
			--skipUpdateCount;
		if (skipUpdateCount > 0)
			return;

		switch (this.state)
		{
			case PlayerState.Init:
				// Init waits until the player reports a positive duration.
				if (player.GetDuration() > 0)
				{
					int duration = player.GetDuration() / 1000;
					// Duration is shown in whole seconds: 125 seconds shows as 2:05.
					this.textDuration.text = string.Format("{0:0}:{1:00}", duration / 60, duration % 60);
				
					this.slider.maxValue = player.GetDuration() / 1000f;
					this.state = PlayerState.Ready;
					this.seekMedia(0);
					// seekMedia set Seek, and this line replaces it with Prepare, so the next
					// handled frame waits for readiness and then starts playback.
					this.state = PlayerState.Prepare;
				}
				break;
			case PlayerState.Prepare:
				if (isPlayerReady)
				{
					int duration = player.GetDuration() / 1000;
					textDuration.text = string.Format("{0:0}:{1:00}", duration / 60, duration % 60);

					this.slider.maxValue = player.GetDuration() / 1000f;
					this.state = PlayerState.Ready;
					// playMedia only runs Play when state is Ready, which is why state is set just
					// above.
					this.playMedia();
					Util.Log("Media play");
				}
				break;
			case PlayerState.Ready:
				switch (this.player.GetCurrentState())
				{
					case MediaPlayerCtrl.MEDIAPLAYER_STATE.NOT_READY:
						// Looping の最後で、中断・タイミング補正する
						this.syncMedia();
						break;
					case MediaPlayerCtrl.MEDIAPLAYER_STATE.END:
						// シーン移動
						this.state = PlayerState.Ended;

						StartCoroutine(SceneUtil.Load(GlobalMenuScene.Scene));
						break;
					default:
						// タッチされていたらシークする
						if (Input.touchCount == 0)
						{
							// With no touch, a gap of more than one second between the slider and
							// playback means the slider was dragged, so playback seeks there.
							// Otherwise the slider follows playback. For example, slider 40 with
							// current 12.3 seeks to 40.
							if (System.Math.Abs(this.slider.value - current) > 1)
							{
								this.seekMedia(this.slider.value);
							}
							else
							{
								this.slider.value = current;
							}
						}
						break;
				}
				break;
			case PlayerState.Sync:
				if (isPlayerReady)
				{
					// 中断補正終わり
					Util.Log("Media synchronized");
					this.state = PlayerState.Ready;
					this.playMedia();
				}
				break;
			case PlayerState.Seek:
				if (isPlayerReady)
				{
					// シーク終わり
					this.state = PlayerState.Ready;
					this.playMedia();
					Util.Log("Media seeked");
				}
				break;
		}
    }
    
    #endregion

    #region Medias
    private void syncMedia()
    {
		// Once the player reports ready, Update moves from Sync back to Ready and resumes play.
		this.skipUpdateCount += 2;	 // pause と play を実行するときは2
		this.player.Pause();
		this.state = PlayerState.Sync;
    }
    
	private void playMedia()
	{
		// Nothing happens while paused or outside Ready, and the ten-frame hold is added only when
		// Play actually runs.
		if (this.isPaused || this.state != PlayerState.Ready)
			return;
		// pause と play の間隔を置かないと再生がうまくできない事がある
		this.skipUpdateCount += 10;
		this.player.Play();
    }

    private void seekMedia(float videoPosSec)
    {
		this.skipUpdateCount += 3;	 // pause と seek と play の実行後は3
		this.player.Pause();
        // Clamps to the range 0 to slider.maxValue. With maxValue 90, a request of 95 seeks to
        // 90000 ms.
        videoPosSec = System.Math.Max(0, System.Math.Min(slider.maxValue, videoPosSec));
		this.player.SeekTo((int)(videoPosSec * 1000));
        // Moving the slider to the target keeps Ready's one-second gap check from seeking again.
        this.slider.value = videoPosSec;
		this.state = PlayerState.Seek;
    }
    #endregion Movies
}
