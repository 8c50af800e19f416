/*
 * Runs the in-race HUD, menus and dialogs, and turns touch, tilt and keyboard input into calls on
 * the car GameManager is driving. Start wires every button's GuiEventForwarder to a handler and
 * subscribes to GameManager's state, drift, bonus and network-data events. Update polls input,
 * refreshes gauges, countdown sounds and timers, and redraws the session and duel labels on some
 * frames only; GameManagerOnStateChange swaps panels as the round moves through Ready, Playing,
 * Paused and Goal. Duels run as a handshake: RequestDuelThread sends an invitation,
 * DuelDataReceived turns the replies into DuelState, and DuelThread runs the timed duel and shows
 * the result. Once a scene load starts, loadNewScene is set and Update only draws the loading bar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Bradalin;

/// <summary>
/// Publishes itself through the static Instance in Awake; if a second GuiInGame wakes, it replaces
/// the first as Instance.
/// </summary>
public class GuiInGame : MonoBehaviour {
	/// <summary>
	/// Records what the shared confirmation box's OK button does; the displayConfirmationBoxFor
	/// methods set it and QuitMessageEvent reads it. None makes OK do nothing.
	/// </summary>
	enum QuitMessageAction {
		None,
		Restart,
		QuitToGarage,
		ReturnToActivity,
		Quit,
		DuelAccept
	};

	/// <summary>
	/// EMPTY shows the duel button panel; any other value hides it and shows the status container
	/// with a text chosen in CheckDuelInvitationState.
	/// </summary>
	enum DuelInvitationState {
		EMPTY,
		SENT,
		ACCEPTED,
		REJECTED,
		CANCELED,
		IN_DUEL,
		LEFT_GAME
	};

	public const float DUEL_DURATION = 45.0f;
	/// <summary>
	/// 55 seconds: DuelButtonEvent only sends a request while the session has more than this left,
	/// so the 45-second duel plus 10 seconds of margin fits.
	/// </summary>
	public const float DUEL_MIN_SESSION_TIME = DUEL_DURATION + 10.0f;

	public GameObject loadingScreenObject;
	public GameObject controlsObjContainer;
	public GameObject menuContainer;
	public GameObject freeModeContainer;
	public GameObject gameModeContainer;
	public UISprite loadingIndicatorSprite;
	public UISprite loadingBarSprite;
	public UILabel speedLabel;
	public UILabel directionLabel;
	public UILabel countdownLabel;
	public UILabel hintLabel;
	public UILabel pingLabel;
	public GameObject timerObject;
	public UILabel timerLabel;
	public UILabel leaderSwitchMessage;
	public UILabel sessionTimeLabel;
	public UILabel driftLabel;
	public UILabel driftScorePopUp;
	public UILabel pointsLabel;
	public UILabel leaderboardLabel;
	public UILabel bonusLabel;
	public UISprite bonusSprite;
	public UIWidget pauseButtonWidget;
	public UIWidget closeButtonWidget;
	public UIWidget cameraButtonWidget;
	public UIWidget nitroWidget;
	public UIWidget flipWidget;
	public SteerButtons steerButtons;
	public Pedals pedals;
	public Indicator indicator;
	public UITweener menuSlideTween;
	public UITweener menuFadeTween;
	public UIWidget resumeButtonWidget;
	public UILabel resumeButtonLabel;
	public UIWidget restartButtonWidget;
	public UIWidget menuButtonWidget;
	public UIWidget optionsButtonWidget;
	public UILabel pausedLabel;
	public UISprite soundButtonSprite;
	public UISprite soundOffSprite;
	public UISprite leaderboardButtonSprite;
	public UISprite achievementsButtonSprite;
	public GameObject confirmationContainer;
	public UILabel confirmationTitle;
	public UILabel confirmationDescription;
	public GameObject confirmationOkButton;
	public GameObject confirmationCancelButton;
	public GameObject messageBoxContainer;
	public UILabel messageBoxTitleLabel;
	public UILabel messageBoxDescriptionLabel;
	public GameObject messageBoxCloseButton;
	public GameObject raceCompleteOptionsContainer;
	public UILabel raceCompletePointsLabel;
	public UILabel raceCompleteTimeUpLabel;
	public UILabel raceCompleteContainerRaceTimeLabel;
	public UILabel raceCompleteContainerDistanceLabel;
	public UILabel raceCompleteContainerRankingLabel;
	public UISprite raceCompleteMenuSprite;
	public UISprite raceCompleteRestartSprite;
	public GameObject sessionCompleteContainer;
	public UILabel newSessionLabel;
	public UILabel sessionCompleteDistanceLabel;
	public UILabel sessionCompleteRankingLabel;
	public UILabel sessionCompletePointsLabel;
	public UILabel sessionCompleteLeaderboardLabel;
	public UISprite sessionCompleteMenuSprite;
	public GameObject buttonOptionsPanel;
	public UISprite controlTypeToggle;
	public UILabel controlTypeLabel;
	public UISprite musicToggle;
	public UILabel musicLabel;
	public UISprite duelsToggle;
	public UILabel duelsLabel;
	public UISprite optionsCloseSprite;
	public GameObject duelPanel;
	public GameObject playerStatusContainer;
	public GameObject playerStatusBackground;
	public UILabel playerStatusName;
	public UISprite duelButtonSprite;
	public UISprite profileButtonSprite;
	public GameObject duelStatusContainer;
	public UILabel duelStatusLabel;
	public UILabel myDuelScoreLabel;
	public UILabel opponentDuelScoreLabel;
	public UILabel duelResultLabel;
	public GameObject connectionLostDialog;
	public UISprite connectionLostOkSprite;
	public AudioSource beep;
	public AudioSource bing;
	public AudioSource takeTheLead;
	public AudioSource driftSmall;
	public AudioSource driftMedium;
	public AudioSource driftLarge;
	public AudioSource winSound;
	public AudioSource bell;
	public GameObject remoteCarUIReference;
	public GameObject playerStatusCloseButton;
	
	private QuitMessageAction quitMessageAction;
	/// <summary>
	/// Stays null until DisplayLoadingThreadAndLoadScreen starts a load; from then on Update only
	/// moves the loading bar and returns early.
	/// </summary>
	private AsyncOperation loadNewScene = null;
	private UITweener driftScoreTween;
	private UITweener driftScoreAlphaTween;
	/// <summary>
	/// UpdateRanking sets this to the first player after sorting; UpdateOnlineStatus compares it
	/// with mPreviousLeader to announce a new leader.
	/// </summary>
	private PhotonPlayer mCurrentLeader;
	private PhotonPlayer mPreviousLeader;
	/// <summary>
	/// Time.time when the leader message appeared; UpdateOnlineStatus hides it once 4.5 seconds
	/// have passed.
	/// </summary>
	private float mLeaderSwitchMessageShowTime;
	private DuelInvitationState duelInvitationState;
	private NetEntity opponent;
	/// <summary>
	/// -1 means no duel is timing. DuelThread sets it after its countdown. A DuelFinished message
	/// resets it to -1, which ends DuelThread's loops.
	/// </summary>
	private float duelStartTime;
	/// <summary>
	/// Total score when the duel timer started; MyDuelScore subtracts it so only points earned
	/// during the duel count.
	/// </summary>
	private int duelStartScore;
	private int opponentDuelScore;
	private RemoteCarUI selectedRemoteCarUI;
	private static GuiInGame instance = null;
	/// <summary>
	/// Makes initScreen run once, on the first Update rather than in Start.
	/// </summary>
	private bool initScreenPending = true;
	private Color32 popupTextColor = new Color32(255, 195, 00, 255);
	/// <summary>
	/// Starts at -1 so the first non-negative Countdown differs from it and plays a sound.
	/// </summary>
	private int lastCountdown = -1;
	/// <summary>
	/// Tilt input passes through this smoother before the dead zone and scaling in
	/// updateTiltSteering, and through accSmootherFinal after them.
	/// </summary>
	private Smoother accSmoother = new Smoother(9);
	private Smoother accSmootherFinal = new Smoother(6);

	public static GuiInGame Instance {
		get { return instance; }
		private set { instance = value; }
	}
	
	/// <summary>
	/// Sets the static instance here rather than in Start, so it is assigned before any Start
	/// method runs.
	/// </summary>
	void Awake() {
		Instance = this;
	}

	void Start() {
		// Remaps Story to KartRace before any of the mode checks below are made.
		if (GameManager.GameMode == GameManager.eGameSubMode.Story) {
			GameManager.GameMode = GameManager.eGameSubMode.KartRace;
		}
		// Every button sends its events to a handler through _OnPressing with a bool. Most
		// handlers act only when it is true. NitroButtonEvent uses true for press and false for
		// release.
		cameraButtonWidget.GetComponent<GuiEventForwarder>()
			._OnPressing += CameraButtonEvent;
		pauseButtonWidget.GetComponent<GuiEventForwarder>()
			._OnPressing += PauseButtonEvent;
		closeButtonWidget.GetComponent<GuiEventForwarder>()
			._OnPressing += CloseButtonEvent;
		nitroWidget.GetComponent<GuiEventForwarder>()
			._OnPressing += NitroButtonEvent;
		flipWidget.GetComponent<GuiEventForwarder>()
			._OnPressing += FlipButtonEvent;
		resumeButtonWidget.GetComponent<GuiEventForwarder>()
			._OnPressing += ResumeButtonEvent;
		restartButtonWidget.GetComponent<GuiEventForwarder>()
			._OnPressing += RestartButtonEvent;
		menuButtonWidget.GetComponent<GuiEventForwarder>()
			._OnPressing += MenuButtonEvent;
		optionsButtonWidget.GetComponent<GuiEventForwarder>()
			._OnPressing += buttonOptionsToggleEvent;
		controlTypeToggle.GetComponent<GuiEventForwarder>()
			._OnPressing += ControlTypeToggleEvent;
		musicToggle.GetComponent<GuiEventForwarder>()
			._OnPressing += MusicToggleEvent;
		duelsToggle.GetComponent<GuiEventForwarder>()
			._OnPressing += DuelsToggleEvent;
		optionsCloseSprite.GetComponent<GuiEventForwarder>()
			._OnPressing += OptionsCloseEvent;
		// Flip and nitro start hidden; GameManagerOnStateChange shows them depending on the
		// playing car.
		flipWidget.gameObject.SetActive(false);
		nitroWidget.gameObject.SetActive(false);
		soundButtonSprite.GetComponent<GuiEventForwarder>()
			._OnPressing += SoundButtonEvent;
		// The leaderboard and achievements buttons are optional in the scene, so they are only
		// wired when assigned.
		if (null != leaderboardButtonSprite) {
			leaderboardButtonSprite.GetComponent<GuiEventForwarder>()
				._OnPressing += showLeaderboardEvent;
		}
		if (null != achievementsButtonSprite) {
			achievementsButtonSprite.GetComponent<GuiEventForwarder>()
				._OnPressing += showAchievementsEvent;
		}
		confirmationOkButton.GetComponent<GuiEventForwarder>()
			._OnPressing += QuitMessageEvent;
		confirmationCancelButton.GetComponent<GuiEventForwarder>()
			._OnPressing += QuitMessageCancelEvent;
		messageBoxCloseButton.GetComponent<GuiEventForwarder>()
			._OnPressing += MessageBoxCloseEvent;
		raceCompleteMenuSprite.GetComponent<GuiEventForwarder>()
			._OnPressing += RaceCompleteMenuEvent;
		raceCompleteRestartSprite.GetComponent<GuiEventForwarder>()
			._OnPressing += RaceCompleteRestartEvent;
		sessionCompleteMenuSprite.GetComponent<GuiEventForwarder>()
			._OnPressing += SessionCompleteMenuEvent;
		connectionLostOkSprite.GetComponent<GuiEventForwarder>()
			._OnPressing += ConnectionLostOkEvent;
		// When the drift popup's transform tween finishes, OnAnimationFinished runs. It hides the
		// popup and updates the points total.
		driftScoreTween = driftScorePopUp.gameObject.GetComponent<TweenTransform>();
		driftScoreAlphaTween = driftScorePopUp.gameObject.GetComponent<TweenAlpha>();
		driftScoreTween.SetOnFinished(new EventDelegate.Callback(OnAnimationFinished));
		playerStatusCloseButton.GetComponent<GuiEventForwarder>()
			._OnPressing += PlayerStatusCloseEvent;

		GameManager.Instance._OnStateChanged += GameManagerOnStateChange;
		GameManager.Instance._OnDriftFinished += GameManagerOnDriftFinished;
		GameManager.Instance._OnBonus += GameManagerOnBonus;
		GameManager.Instance._OnNetEntityData += DuelDataReceived;
		// The ping label belongs to online KartRace and the hint label to TimeAttack. Pause is
		// available only in TimeAttack, while KartRace gets a close button and the duel panel.
		pingLabel.gameObject.SetActive(GameManager.GameMode == GameManager.eGameSubMode.KartRace);
		hintLabel.gameObject.SetActive(GameManager.GameMode == GameManager.eGameSubMode.TimeAttack);
		leaderSwitchMessage.gameObject.SetActive(false);
		sessionTimeLabel.gameObject.SetActive(false);
		timerObject.SetActive(false);
		raceCompleteOptionsContainer.SetActive(false);
		sessionCompleteContainer.SetActive(false);
		pauseButtonWidget.gameObject.SetActive(GameManager.GameMode == GameManager.eGameSubMode.TimeAttack);
		closeButtonWidget.gameObject.SetActive(GameManager.GameMode == GameManager.eGameSubMode.KartRace);
		duelPanel.SetActive(GameManager.GameMode == GameManager.eGameSubMode.KartRace);

		duelButtonSprite.GetComponent<GuiEventForwarder>()
			._OnPressing += DuelButtonEvent;
		profileButtonSprite.GetComponent<GuiEventForwarder>()
			._OnPressing += ProfileButtonEvent;

		if (GameManager.GameMode == GameManager.eGameSubMode.KartRace) {
			// Starts with no remote player selected, so the player status panel is hidden.
			displayPlayerInfo(null);
			// Lets the UI close the player panel when the selected player leaves the room.
			MultiplayerArena.get().setPlayerLeftHandler(new MultiplayerArena.PlayerLeftHandler(OnPlayerLeft));
		}

		duelStatusContainer.SetActive(false);

		AdmobHandler.HideBanner();
		
		// Controls.
		bool isFreeMode = GameManager.GameMode == GameManager.eGameSubMode.Story;
		leaderboardLabel.text = string.Empty;
		freeModeContainer.SetActive(isFreeMode);
		gameModeContainer.SetActive(!isFreeMode);
		pausedLabel.gameObject.SetActive(false);
		
		// Sound.
		if (Settings.getVolume() > 0.5f) {
			AudioListener.volume = 1.0f;
		}
		else {
			AudioListener.volume = 0.0f;
		}

		updateMusicToggle();
		updateControlTypeLabel();
		updateDuelsLabel();

		// Both coroutines run for the life of the scene in online mode: one polls status and
		// ranking, the other waits for the session's final seconds.
		if (GameManager.GameMode == GameManager.eGameSubMode.KartRace) {
			StartCoroutine(UpdateOnlineStatus());
			StartCoroutine(ShowSessionEnding());
		}

		// Clears duel state so DuelTimeLeft reads -1 and the duel panel shows.
		DuelStartTime = -1.0f;
		DuelState = DuelInvitationState.EMPTY;
	}

	/// <summary>
	/// Closes the player info panel if the player who left owns the selected remote car; other
	/// departures leave it open.
	/// </summary>
	private void OnPlayerLeft(PhotonPlayer otherPlayer) {
		if (null != SelectedRemoteCarUI && SelectedRemoteCarUI.getNetEntityReference() &&
		    SelectedRemoteCarUI.getNetEntityReference().getOwner() == otherPlayer) {
			displayPlayerInfo(null);
		}
	}
	
	/// <summary>
	/// Runs every 0.5 s. It sets the connection text, rebuilds the leaderboard, and announces
	/// leader changes.
	/// </summary>
	private IEnumerator UpdateOnlineStatus () {
		while (true) {
			yield return new WaitForSeconds (0.5F);

			if (PhotonNetwork.connectionStateDetailed == PeerState.Joined) { 
				pingLabel.color = Color.green;
				pingLabel.text = "Online";
			} else if (MultiplayerArena.loginError == DisconnectCause.MaxCcuReached) {
				pingLabel.color = Color.red;
				pingLabel.text = "Server is full";
			} else {
				pingLabel.color = Color.red;
				pingLabel.text = "Offline";
			}

			UpdateRanking ();
			
			// Announces only after 10 s in the level and with at least two players connected.
			// Without this, the first ranking after joining would always count as a change.
			if (Time.timeSinceLevelLoad > 10f && MultiplayerArena.getConnectedPlayerCount () > 1 && mCurrentLeader != mPreviousLeader) {
				if (mCurrentLeader != null) {
					leaderSwitchMessage.text = string.Format ("{0} takes the lead!", mCurrentLeader.name);
					leaderSwitchMessage.gameObject.SetActive (true);
					mLeaderSwitchMessageShowTime = Time.time;
					if (mCurrentLeader == PhotonNetwork.player && takeTheLead != null) {
						takeTheLead.Play();
					}
				}
				// Updated even when the new leader is null, so a later leader is announced again
				// against null.
				mPreviousLeader = mCurrentLeader;
			}
			// Because it is checked on the 0.5 s ticks, the message stays up between 4.5 and 5
			// seconds.
			if (leaderSwitchMessage.gameObject.activeSelf && Time.time - mLeaderSwitchMessageShowTime > 4.5f) {
				leaderSwitchMessage.gameObject.SetActive (false);
			}
		}
	}
	
	// Race+ only.
	private IEnumerator ShowSessionEnding () {
		do {
			yield return new WaitForSeconds (1);
		} while (GameManager.Instance.RoundState != GameManager.eRoundState.Playing || MultiplayerArena.getTimeLasts () >= 11);

		bell.volume = 0.0f;
		bell.Play();
		// The volume rises by one per second of frame time, so reaching 0.8 takes about 0.8 s. The
		// last step may pass 0.8 slightly.
		while (bell.volume < 0.8f) {
			bell.volume += Time.deltaTime;
			yield return null;
		}
		
		UITweener tween = sessionTimeLabel.gameObject.GetComponent<UITweener> ();
		if(tween != null)
			tween.enabled = true;
	}

	/// <summary>
	/// Hides the loading bar left from the previous scene. In Story mode it also replaces the
	/// driving controls with the sliding menu.
	/// </summary>
	void initScreen ()
	{
		loadingIndicatorSprite.gameObject.SetActive(false);
		loadingBarSprite.gameObject.SetActive(false);
		if (GameManager.GameMode == GameManager.eGameSubMode.Story) {
			controlsObjContainer.SetActive(false);
			menuContainer.SetActive(true);
			menuSlideTween.PlayForward();
			menuFadeTween.PlayForward();
		}
	}

	void Update() {
		if(initScreenPending) {
			initScreenPending = false;
			initScreen();
		}
		
		// Maps progress onto a fixed 1280-unit bar with a 0.05 head start. For example, progress
		// 0.45 gives newVal 0.5, a bar 640 wide and an indicator at x = -640 + 640 = 0, the bar's
		// centre.
		if (null != loadNewScene)
		{
			float barLength = 1280.0f;
			float newVal = loadNewScene.progress+.05f;
			loadingIndicatorSprite.transform.localPosition = new Vector3(-barLength/2.0f+(barLength*newVal), loadingBarSprite.transform.localPosition.y, loadingBarSprite.transform.localPosition.z);
			loadingBarSprite.width = (int)(barLength*newVal);
			// Skips input and all HUD updates while the next scene loads.
			return;
		} 

		// Keyboard input is read every frame alongside touch or tilt, so both can steer the car in
		// the same frame.
		checkKeyboard();
	
		// The control setting is read every frame, so switching it in the options panel changes
		// the steering input at once.
		if (Settings.getAccelControl() == Settings.AccelControl.Tilt) {
			updateTiltSteering();
		} else if(Settings.getAccelControl() == Settings.AccelControl.OnScreen) {
			if(steerButtons.IsLeftPressed && GameManager.Instance.PlayingCar != null) {
				GameManager.Instance.PlayingCar.SteerLeft();
			}
			
			if(steerButtons.IsRightPressed && GameManager.Instance.PlayingCar != null) {
				GameManager.Instance.PlayingCar.SteerRight();
			}
		}

		if(pedals.gas() && GameManager.Instance.PlayingCar != null) {
			GameManager.Instance.PlayingCar.SpeedUp();
		}

		if(pedals.brake() && GameManager.Instance.PlayingCar != null) {
			GameManager.Instance.PlayingCar.Brake();
		}

		if(pedals.drifting() && GameManager.Instance.PlayingCar != null) {
			GameManager.Instance.PlayingCar.Drift();
		}

		updateGauges();		
		
		// During Ready the countdown label shows GameManager's count. In TimeAttack the timer is
		// visible in every state except Goal.
		if(GameManager.Instance.RoundState == GameManager.eRoundState.Ready)
		{
			countdownLabel.text = GameManager.Instance.Countdown.ToString();
		}
		else if(GameManager.GameMode == GameManager.eGameSubMode.TimeAttack)
		{
			timerObject.SetActive(GameManager.Instance.RoundState != GameManager.eRoundState.Goal);
		}

		// A sound plays once each time Countdown changes to a non-negative value: a beep for
		// values above 0 and a bing at 0. For example, 3, 3, 2, 1, 0 gives three beeps and a bing.
		// Negative values are silent.
		if(null != beep && GameManager.GameMode != GameManager.eGameSubMode.Story &&
		   GameManager.Instance.Countdown >= 0 && 
		   GameManager.Instance.Countdown != lastCountdown) {
			if(GameManager.Instance.Countdown == 0) {
				bing.Play();
			}
			else {
				beep.Play();
			}
		}
		lastCountdown = GameManager.Instance.Countdown;
		
		if (GameManager.GameMode == GameManager.eGameSubMode.TimeAttack) {
			// The TimeAttack timer turns red below 5 s and otherwise uses the popup colour.
			timerLabel.text = CarGame.Utility.FormatTime(GameManager.Instance.RemainingTime);
			if(GameManager.Instance.RemainingTime < 5.0f)
			{
				timerLabel.color = Color.red;
			}
			else
			{
				timerLabel.color = popupTextColor;
			}
		} else if (GameManager.GameMode == GameManager.eGameSubMode.KartRace) {

			// The shared timer object shows the duel clock while a duel is timing. DuelThread
			// turns the object on and off.
			if (DuelTimeLeft > 0.0f) {
				timerLabel.text = CarGame.Utility.FormatTime(DuelTimeLeft);
				timerLabel.color = popupTextColor;
			}	

			// The dialog opens only when the player was kicked and the connection is lost, and
			// only once while it is visible.
			if(MultiplayerArena.kicked && MultiplayerArena.isConnectionLost() && 
			   !connectionLostDialog.gameObject.activeSelf)
			{
				connectionLostDialog.gameObject.SetActive(true);
			}
		}
		
		// These label updates run every third frame.
		if(UnityEngine.Time.frameCount % 3 == 0) //when framerate is low don't update everyframe
		{
			if (null != GameManager.Instance.PlayingCar)
			{
				if(GameManager.GameMode == GameManager.eGameSubMode.KartRace)
				{
					if(GameManager.Instance.RoundState != GameManager.eRoundState.Ready)
					{
						sessionTimeLabel.gameObject.SetActive(true);
						// Negative values are clamped to 0. Under 6 seconds the number is wrapped
						// in NGUI colour tags ([ff5555]…[-]) to show it in red.
						int timeLasts = MultiplayerArena.getTimeLasts();
						if(timeLasts < 0)
							timeLasts = 0;
						if (timeLasts < 6)
							sessionTimeLabel.text = string.Format("Session ends in [ff5555]{0}[-] secs", timeLasts);
						else
							sessionTimeLabel.text = string.Format("Session ends in {0} secs", timeLasts);

						//update wait screen only when state==waiting
						if(sessionCompleteContainer.activeSelf)
						{
							// The session-complete panel counts down to the next session. The
							// value is capped at 30, so 42 shows as 30.
							int timeLeft = MultiplayerArena.getTimeLeft ();
							
							if (timeLeft > 30)
								timeLeft = 30;
							// some delay in data of waiting time is given to users. so dont show more than 30 sec
							newSessionLabel.text = string.Format ("New session starts in\n{0} seconds", timeLeft);
							
							if(MultiplayerArena.getTimeLasts() > 0)
							{
								UpdateRanking();
							}
						}
					}
				}
				else
				{
					// Outside KartRace the hint shows whenever the car is not in its Run state.
					hintLabel.gameObject.SetActive(GameManager.Instance.PlayingCar.GetState() != RoarCar.State.Run);
				}
			}

			updateGameStatusLabel();
		}
		
		// The duel UI is redrawn every fourth frame.
		if (GameManager.GameMode == GameManager.eGameSubMode.KartRace && UnityEngine.Time.frameCount % 4 == 0)
		{
			CheckDuelInvitationState();
		}
	}

	/// <summary>
	/// Shows the drift label when a drift begins and writes the running drift score while the car
	/// drifts. ShowDriftResult colours and hides the label after the drift.
	/// </summary>
	void updateGameStatusLabel()
	{
		if(null != GameManager.Instance.PlayingCar)
		{
			if(!driftLabel.gameObject.activeSelf && GameManager.Instance.PlayingCar.GetState() == RoarCar.State.Drifting)
			{
				driftLabel.gameObject.SetActive(true);
			}

			if(GameManager.Instance.PlayingCar.GetState() == RoarCar.State.Drifting)
			{
				driftLabel.text = string.Format("+{0}\nDrift", (int)GameManager.Instance.PlayingCar.GetScore());
				driftLabel.color = Color.yellow;
			}
		}
	}

	/// <summary>
	/// The duel button panel and the status container are never shown together. The labels read
	/// Opponent's owner name, so Opponent must be set whenever DuelState is not EMPTY.
	/// </summary>
	private void CheckDuelInvitationState ()
	{
		duelStatusContainer.SetActive(DuelState != DuelInvitationState.EMPTY);
		duelPanel.SetActive(DuelState == DuelInvitationState.EMPTY);

		if (DuelState != DuelInvitationState.EMPTY) {
			switch (DuelState) {
			case DuelInvitationState.ACCEPTED:
				duelStatusLabel.text = "Opponent accepted duel!";
				break;
			case DuelInvitationState.CANCELED:
				duelStatusLabel.text = "Duel canceled";
				break;
			case DuelInvitationState.IN_DUEL:
				duelStatusLabel.text = "In duel";
				break;
			case DuelInvitationState.REJECTED:
				duelStatusLabel.text = "Opponent rejected duel!";
				break;
			case DuelInvitationState.SENT:
				duelStatusLabel.text = "Duel request sent";
				break;
			case DuelInvitationState.LEFT_GAME:
				duelStatusLabel.text = "Opponent left";
				break;
			}
			
			// Score labels are visible only while IN_DUEL, though their text is refreshed in every
			// non-EMPTY state.
			myDuelScoreLabel.gameObject.SetActive(DuelState == DuelInvitationState.IN_DUEL);
			opponentDuelScoreLabel.gameObject.SetActive(DuelState == DuelInvitationState.IN_DUEL);
			myDuelScoreLabel.text = string.Format("{0}\n{1}", PhotonNetwork.player.name, MyDuelScore);
			opponentDuelScoreLabel.text = string.Format("{0}\n{1}", Opponent.getOwner().name, OpponentDuelScore);
		} 
	}

	/// <summary>
	/// Builds up to five lines, "1. name" to "5. name", from players' "score" custom properties,
	/// and records the top player as mCurrentLeader. With three players the text holds three names
	/// followed by two empty lines.
	/// </summary>
	void UpdateRanking ()
	{
		StringBuilder sb = new StringBuilder();
		
		if (PhotonNetwork.playerList != null) {
			List<Damage> lPlayer = new List<Damage>();
			foreach (PhotonPlayer current in PhotonNetwork.playerList) 	{
				// Players without custom properties are left out of the ranking. Those without a
				// score key count as 0.
				if(null != current.customProperties)
				{
					int score = 0;
					if(current.customProperties.ContainsKey("score"))
					{
						// The property must hold a boxed int; a different numeric type throws an
						// InvalidCastException here.
						score = (int)current.customProperties["score"];
					}
					lPlayer.Add (new Damage(current, score));
				}
			}
			// The list is ordered by Damage's comparison, and element 0 is treated as the leader.
			lPlayer.Sort();

			if(lPlayer.Count > 0) 
			{
				// With an empty list the previous leader is kept.
				mCurrentLeader = lPlayer[0].get_player();
			}

			for (int i = 0; i < 5; ++i) {
				if (i>0){
					sb.Append("\n");
				}
				
				if (i<lPlayer.Count) {
					// avoids error for players leaving the room before this is called
					string name = lPlayer[i].get_player().name;
					if (!string.IsNullOrEmpty(name)) 
					{
						// Square brackets are removed so a name cannot inject NGUI colour markup.
						// The local player is then wrapped in orange tags.
						name = name.Replace("[", string.Empty).Replace("]", string.Empty);
						if(PhotonNetwork.player == lPlayer[i].get_player())
						{
							name = string.Format("[FF6A00]{0}[-]", name);
						}
						sb.Append(string.Format("{0}. {1}", i+1, name));
					}
				}
			}
		}
		
		leaderboardLabel.text = sb.ToString();
	}

	/// <summary>
	/// The bool is ignored; ShowDriftResult reads the outcome from the car's state instead.
	/// </summary>
	private void GameManagerOnDriftFinished (bool state)
	{
		StartCoroutine (ShowDriftResult());
	}

	private void GameManagerOnBonus ()
	{
		StartCoroutine (ShowBonusLabel());
	}

	/// <summary>
	/// Over 120 frames the label rises 2 units per frame and fades linearly. At i = 60 it sits at y
	/// = 120 with alpha 0.5. A bonus that arrives before this ends starts a second coroutine on the
	/// same label, and the first one's end hides it early.
	/// </summary>
	private IEnumerator ShowBonusLabel () {
		bonusLabel.gameObject.transform.localPosition = Vector3.zero;
		bonusLabel.alpha = 1.0f;
		bonusLabel.gameObject.SetActive(true);
		for (int i = 0; i < 120; ++i) {
			yield return null;
			bonusLabel.gameObject.transform.localPosition = new Vector3(0.0f, 2 * i, 0.0f);
			bonusLabel.alpha = (120 - i) / 120.0f;
		}
		bonusLabel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Lose colors the label red. Win colors it green and starts the score popup,
	/// whose tween ends in OnAnimationFinished.
	/// </summary>
	private IEnumerator ShowDriftResult () {
		if (GameManager.Instance.PlayingCar.GetState() == RoarCar.State.Lose) {
			driftLabel.color = Color.red;
		} else if (GameManager.Instance.PlayingCar.GetState() == RoarCar.State.Win) {
			driftLabel.color = Color.green;
			driftScoreTween.ResetToBeginning();
			driftScoreTween.PlayForward();
			driftScoreAlphaTween.ResetToBeginning();
			driftScoreAlphaTween.PlayForward();
			driftScorePopUp.text = string.Format("+{0}", (int)GameManager.Instance.PlayingCar.GetScore());
			driftScorePopUp.gameObject.SetActive(true);

			// Sound tiers: above 10000 large, above 5000 medium, above 1000 small, and 1000 or
			// less silent. A score of 6000 plays the medium sound.
			if (GameManager.Instance.PlayingCar.GetScore() > 10000.0f) {
				if (null != driftLarge)
					driftLarge.Play();
			} else if (GameManager.Instance.PlayingCar.GetScore() > 5000.0f) {
				if (null != driftMedium)
					driftMedium.Play();
			} else if (GameManager.Instance.PlayingCar.GetScore() > 1000.0f && null != driftSmall) {
				driftSmall.Play();
			}
		}

		// After 2 s the label hides, unless a new drift has started, in which case
		// updateGameStatusLabel keeps using it.
		yield return new WaitForSeconds(2.0f);

		if (GameManager.Instance.PlayingCar.GetState() != RoarCar.State.Drifting) {
			driftLabel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Runs when the popup tween ends. It shows the new total and, during a duel, sends the current
	/// duel score to the opponent, whose DuelDataReceived stores it. The opponent's display
	/// therefore updates once per successful drift.
	/// </summary>
	private void OnAnimationFinished()
	{
		driftScorePopUp.gameObject.SetActive(false);
		pointsLabel.text = string.Format("+{0}", (int)GameManager.Instance.PlayingCar.GetTotalScore());
		if(DuelState == DuelInvitationState.IN_DUEL && null != Opponent)
		{
			Opponent.SendRaceData(GameManager.Instance.PlayingCar.GetNetEntity().getOwner().ID, NetEntity.DataField.DuelScore, MyDuelScore);
		}
	}

	/// <summary>
	/// Only a TimeAttack round that is Playing is paused when the app goes to the background;
	/// online sessions keep running.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus && GameManager.GameMode == GameManager.eGameSubMode.TimeAttack &&
		    GameManager.Instance.RoundState == GameManager.eRoundState.Playing) {
			pauseGame();
		}
	}

	/// <summary>
	/// Handles duel messages from other players. Each message is accepted only in the matching
	/// local NetEntity state; otherwise it is dropped without a reply.
	/// </summary>
	private void DuelDataReceived (NetEntity sender, NetEntity.DataField field, int value) {
		NetEntity me = GameManager.Instance.PlayingCar.GetNetEntity();
		
		switch (field) {
			case NetEntity.DataField.InvitationSent:
				// An invitation is considered only while this player is Ready with duels enabled.
				// It replaces Opponent and any confirmation already open.
				if(me.getState() == NetEntity.State.Ready && Settings.getDuelsEnabled())
				{
					Opponent = sender;
					displayConfirmationBoxForDuel();
				}
			break;
			case NetEntity.DataField.InvitationAccepted:
				// Replies count only while this player is Waiting on a sent request and only from
				// the invited opponent.
				if(me.getState() == NetEntity.State.Waiting && Opponent == sender)
				{
					DuelState = DuelInvitationState.ACCEPTED;
				}
			break;
			case NetEntity.DataField.InvitationRejected:
				if(me.getState() == NetEntity.State.Waiting && Opponent == sender)
				{
					DuelState = DuelInvitationState.REJECTED;
				}
			break;
			case NetEntity.DataField.DuelScore:
				// Mid-duel scores are taken only while the local duel clock runs and only from the
				// current opponent.
				if(DuelTimeLeft > 0.0f && sender == Opponent)
				{
					OpponentDuelScore = value;
				}
			break;
			case NetEntity.DataField.DuelFinished:
				if(sender == Opponent) 
				{
					OpponentDuelScore = value;
					// Setting -1 makes DuelTimeLeft return -1, so DuelThread leaves both its
					// timing loop and its final wait. An early DuelFinished therefore also ends
					// the local duel.
					DuelStartTime = -1.0f;
				}
			break;
		}
	}

	/// <summary>
	/// Only one request can be in progress, because it starts only from EMPTY.
	/// </summary>
	private void RequestDuel() {
		if(DuelState == DuelInvitationState.EMPTY)
		{
			StartCoroutine(RequestDuelThread());
		}
	}

	private DuelInvitationState DuelState {
		get { return duelInvitationState; }
		set { duelInvitationState = value; }
	}

	/// <summary>
	/// Sends the invitation and marks this player Waiting, then polls for up to 8 s for
	/// DuelDataReceived to set ACCEPTED or REJECTED. On accept the duel starts. A rejection shows
	/// for 2 s and no reply shows CANCELED for 2 s; after either, the player returns to Ready.
	/// </summary>
	private IEnumerator RequestDuelThread() {
		Opponent = SelectedRemoteCarUI.getNetEntityReference();
		SelectedRemoteCarUI.getNetEntityReference().SendRaceData(GameManager.Instance.PlayingCar.GetNetEntity().getOwner().ID, NetEntity.DataField.InvitationSent, 0);
		GameManager.Instance.PlayingCar.GetNetEntity().setState(NetEntity.State.Waiting);
		DuelState = DuelInvitationState.SENT;
		float requestTime = Time.time;

		while(Time.time - requestTime < 8.0f) {
			if(DuelState == DuelInvitationState.ACCEPTED || DuelState == DuelInvitationState.REJECTED) {
				break;
			}
			yield return null;
		}

		if(DuelState == DuelInvitationState.ACCEPTED)
		{
			StartDuel();
		}
		else if(DuelState == DuelInvitationState.REJECTED)
		{
			yield return new WaitForSeconds(2);
			DuelState = DuelInvitationState.EMPTY;
			GameManager.Instance.PlayingCar.GetNetEntity().setState(NetEntity.State.Ready);
		} 
		else 
		{
			DuelState = DuelInvitationState.CANCELED;
			yield return new WaitForSeconds(2);
			DuelState = DuelInvitationState.EMPTY;
			GameManager.Instance.PlayingCar.GetNetEntity().setState(NetEntity.State.Ready);
		}
	}

	/// <summary>
	/// Does nothing while a duel is timing or when there is no opponent. Both the inviter and the
	/// accepting side (QuitMessageEvent) start the duel through here.
	/// </summary>
	public void StartDuel()
	{
		if(DuelStartTime >= 0.0f)
			return;
		if(null == Opponent)
			return;
		StartCoroutine(DuelThread());
	}

	/// <summary>
	/// Counts down 3 s, then takes the score baseline, marks this player Dueling and colours the
	/// opponent's name red. It runs until the 45 s clock ends, then exchanges final scores, shows
	/// the result for 3 s and resets all duel state.
	/// </summary>
	private IEnumerator DuelThread() {
		countdownLabel.gameObject.SetActive(true);
		for (int i = 3; i > 0; --i) {
			countdownLabel.text = i.ToString();
			yield return new WaitForSeconds(1);
		}
		countdownLabel.gameObject.SetActive(false);

		DuelStartTime = Time.time;
		DuelStartScore = (int)GameManager.Instance.PlayingCar.GetTotalScore();
		timerObject.SetActive(true);
		GameManager.Instance.PlayingCar.GetNetEntity().setState(NetEntity.State.Dueling);
		if(null != Opponent.getRemoteCarUI())
		{
			Opponent.getRemoteCarUI().nameLabel.color = Color.red;
		}
		duelResultLabel.gameObject.SetActive(false);
		DuelState = DuelInvitationState.IN_DUEL;

		int frames = 0;
		bool opponentLeft = false;
		while(DuelTimeLeft > 0.0f)
		{
			++frames;
			// Checks room membership every fifth frame rather than every frame. A departure ends
			// the duel early as LEFT_GAME.
			if(frames % 5 == 0 && !MultiplayerArena.get().isPlayerInRoom(Opponent.getOwner()))
			{
				opponentLeft = true;
				DuelState = DuelInvitationState.LEFT_GAME;
				break;
			}
			yield return null;
		}

		// The final score is sent to the opponent. When the opponent has left, DuelState is
		// LEFT_GAME, so MyDuelScore gives 0 here.
		Opponent.SendRaceData(GameManager.Instance.PlayingCar.GetNetEntity().getOwner().ID, NetEntity.DataField.DuelFinished, MyDuelScore);

		if(!opponentLeft)
		{
			// wait for the opponent's final score
			float waitStart = Time.time;
			// Waits up to 2 s for the opponent's DuelFinished, which sets DuelStartTime to -1
			// through DuelDataReceived.
			while(Time.time - waitStart < 2.0f)
			{
				if(DuelStartTime < 0.0f)
					break;
				yield return null;
			}
		}

		timerObject.SetActive(false);
		duelResultLabel.gameObject.SetActive(true);
		// A departed opponent always counts as a loss for them. Otherwise the higher score wins
		// and equal scores are a draw.
		if(MyDuelScore > OpponentDuelScore || opponentLeft)
		{
			duelResultLabel.text = "You won!";
			duelResultLabel.color = Color.green;
		}
		else if(MyDuelScore < OpponentDuelScore)
		{
			duelResultLabel.text = "You lost!";
			duelResultLabel.color = Color.red;
		}
		else
		{
			duelResultLabel.text = "Draw!";
			duelResultLabel.color = Color.yellow;
		}

		yield return new WaitForSeconds(3);

		duelResultLabel.gameObject.SetActive(false);
		// Clears every piece of duel state so the duel panel returns and a new request is allowed.
		DuelState = DuelInvitationState.EMPTY;
		DuelStartTime = -1.0f;
		OpponentDuelScore = 0;
		if(null != Opponent.getRemoteCarUI())
		{
			Opponent.getRemoteCarUI().nameLabel.color = Color.black;
		}
		Opponent = null;
		GameManager.Instance.PlayingCar.GetNetEntity().setState(NetEntity.State.Ready);
	}

	public NetEntity Opponent {
		get { return opponent; }
		private set { opponent = value; }
	}

	public float DuelStartTime {
		get { return duelStartTime; }
		private set { duelStartTime = value; }
	}

	public int DuelStartScore {
		get { return duelStartScore; }
		private set { duelStartScore = value; }
	}

	/// <summary>
	/// Seconds left in the running duel, or -1 when none is timing. If DuelStartTime is 100.0 and
	/// Time.time is 130.0, it returns 45 - 30 = 15. A start time of exactly 0 also reads as no
	/// duel.
	/// </summary>
	public float DuelTimeLeft {
		get {
			if(DuelStartTime > 0.0f)
			{
				float timePast = Time.time - DuelStartTime;
				return DUEL_DURATION - timePast;
			} 
			return -1.0f;
		}
	}

	/// <summary>
	/// Points earned since the duel clock started, and 0 in any other state. If the total is 12500
	/// and the baseline 9000, it returns 3500.
	/// </summary>
	public int MyDuelScore {
		get {
			if(DuelState == DuelInvitationState.IN_DUEL)
			{
				return (int)GameManager.Instance.PlayingCar.GetTotalScore() - DuelStartScore;
			}
			return 0;
		}
	}

	public int OpponentDuelScore {
		get { return opponentDuelScore; }
		private set { opponentDuelScore = value; }
	}

	public RemoteCarUI SelectedRemoteCarUI {
		get { return selectedRemoteCarUI; }
		private set { selectedRemoteCarUI = value; }
	}

	/// <summary>
	/// Clones the hidden template under the template's own parent and copies its local scale,
	/// because assigning transform.parent keeps the world transform. It then binds the clone to the
	/// given entity.
	/// </summary>
	public void createRemoteCarUI (NetEntity entity)
	{
		GameObject newRCUIObj = Instantiate<GameObject> (remoteCarUIReference);
		newRCUIObj.transform.parent = remoteCarUIReference.transform.parent;
		newRCUIObj.transform.localScale = remoteCarUIReference.transform.localScale;
		newRCUIObj.SetActive (true);
		RemoteCarUI remoteUI = newRCUIObj.GetComponent<RemoteCarUI> ();
		// All clones share one handler; RemoteCarUIEvent finds the clicked one through
		// GuiEventForwarder.s_pressedGo.
		remoteUI.remoteCarEvent._OnPressing += RemoteCarUIEvent;
		remoteUI.setNetEntityReference (entity);
	}

	/// <summary>
	/// The clicked object's parent carries the RemoteCarUI, which becomes the selected player.
	/// </summary>
	private void RemoteCarUIEvent (bool forward) {
		if(forward && null != GuiEventForwarder.s_pressedGo && null != GuiEventForwarder.s_pressedGo.transform.parent)
		{
			RemoteCarUI rcui = GuiEventForwarder.s_pressedGo.transform.parent.GetComponent<RemoteCarUI>();
			displayPlayerInfo(rcui);
		}
	}

	/// <summary>
	/// Checks the local player's state first and then the target's. A request is sent only when
	/// both are Ready and more than DUEL_MIN_SESSION_TIME remains; every other case shows a message
	/// box. For example, 50 s left gives "Not enough time for dueling!".
	/// </summary>
	private void DuelButtonEvent (bool forward) {
		if(forward)
		{
			if(null == SelectedRemoteCarUI)
			{
				return;
			}

			NetEntity me = GameManager.Instance.PlayingCar.GetNetEntity();
			if(me.getState() == NetEntity.State.Dueling)
			{
				showMessageBox("Duel", "You are already dueling!");
			}
			else if(me.getState() == NetEntity.State.NotAvailable)
			{
				showMessageBox("Duel", "You are not available for duel!");
			}
			else if(me.getState() != NetEntity.State.Ready)
			{
				showMessageBox("Duel", "You are not ready for duel!");
			}
			else if(SelectedRemoteCarUI.getNetEntityReference().getState() == NetEntity.State.Ready && me.getState() == NetEntity.State.Ready)
			{
				if(MultiplayerArena.getTimeLasts() > DUEL_MIN_SESSION_TIME)
				{
					RequestDuel();
				}
				else
				{
					showMessageBox("Duel", "Not enough time for dueling!");
				}
			}
			else if(SelectedRemoteCarUI.getNetEntityReference().getState() == NetEntity.State.Dueling)
			{
				showMessageBox("Duel", string.Format("{0} is already dueling!", SelectedRemoteCarUI.getNetEntityReference().getOwner().name));
			}
			else
			{
				showMessageBox("Duel", string.Format("{0} is not available for duel!", SelectedRemoteCarUI.getNetEntityReference().getOwner().name));
			}
		}
	}

	private void ProfileButtonEvent (bool forward) {
		if (forward && null == SelectedRemoteCarUI) {
			return;
		}
	}

	/// <summary>
	/// Null clears the selection and hides the panel. The selection is what DuelButtonEvent and
	/// RequestDuelThread read. A destroyed RemoteCarUI counts as null here through Unity's bool
	/// conversion.
	/// </summary>
	void displayPlayerInfo (RemoteCarUI rcui)
	{
		SelectedRemoteCarUI = rcui;
		
		if (rcui) {
			playerStatusContainer.SetActive (true);
			playerStatusName.text = SelectedRemoteCarUI.getNetEntityReference ().getOwner ().name;
		} 
		else 
		{
			playerStatusContainer.SetActive (false);
		}
	}

	/// <summary>
	/// Feeds the accelerometer's x value through both smoothers and sets the result as the steering
	/// angle. Averages below 0.01 in size are zeroed; others are doubled and clamped to ±1. For
	/// example, 0.3 gives 0.6, 0.7 gives 1.4 clamped to 1, and 0.005 gives 0.
	/// </summary>
	private void updateTiltSteering () {
		if (null == GameManager.Instance.PlayingCar) {
			return;
		}

		accSmoother.Add(Input.acceleration.x);
		// read smoothed values back, feed into the rotation controller
		float smooth = accSmoother.Average();
		float final = smooth;
		if(Mathf.Abs(smooth) < 0.01f)
		{
			final = 0.0f;
		}
		else
		{
			final *= 2.0f;
			final = Mathf.Clamp(final, -1.0f, 1.0f);
		}
		
		accSmootherFinal.Add(final);
		GameManager.Instance.PlayingCar.SetSteeringAngle(accSmootherFinal.Average());
	}

	/// <summary>
	/// Escape closes the topmost layer first: message box, options, then confirmation. Otherwise it
	/// asks to quit in Story, resumes when paused, and pauses TimeAttack or asks to leave KartRace
	/// while playing. It is ignored while the connection-lost dialog or the race-complete panel is
	/// open.
	/// </summary>
	void checkKeyboard () {
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if(connectionLostDialog.gameObject.activeSelf)
				return;

			if(raceCompleteOptionsContainer.gameObject.activeSelf)
				return;
			
			if(messageBoxContainer.activeSelf)
			{
				messageBoxContainer.SetActive(false);
			}
			else if(buttonOptionsPanel.activeSelf) 
			{
				buttonOptionsPanel.SetActive(false);
			}
			else if(confirmationContainer.activeSelf)
			{
				HideConfirmationBox();
			}
			else if(GameManager.GameMode == GameManager.eGameSubMode.Story)
			{
				displayConfirmationBoxForQuitGame();
			}
			else if(!confirmationContainer.activeSelf)
			{
				if(GameManager.Instance.RoundState == GameManager.eRoundState.Paused)                                                      
				{
					resumeGame();
				}
				else if(GameManager.Instance.RoundState == GameManager.eRoundState.Playing)
				{
					if(GameManager.GameMode == GameManager.eGameSubMode.TimeAttack) 
					{
						pauseGame();
					} 
					else if (GameManager.GameMode == GameManager.eGameSubMode.KartRace) 
					{
						displayConfirmationBoxForQuitToGarage();
					}
				}
			}
		}
		else if (Input.GetKeyDown(KeyCode.P)) {
			// P pauses in any mode, not only TimeAttack.
			pauseGame();
		}

		// The driving keys below need a car; the Escape and P handling above does not.
		if(null == GameManager.Instance.PlayingCar)
		{
			return;
		}

		if(Input.GetKey(KeyCode.LeftArrow)) {
			GameManager.Instance.PlayingCar.SteerLeft();
		}

		if(Input.GetKey(KeyCode.RightArrow)) {
			GameManager.Instance.PlayingCar.SteerRight();
		}

		if(Input.GetKey(KeyCode.UpArrow)) {
			GameManager.Instance.PlayingCar.SpeedUp();
		}

		if(Input.GetKey(KeyCode.DownArrow)) {
			GameManager.Instance.PlayingCar.Brake();
		}

		if(Input.GetKey(KeyCode.Space)) {
			GameManager.Instance.PlayingCar.Drift();
		}

		if(Input.GetKeyUp(KeyCode.C)) {
			GameManager.Instance.RequestRotateCameraMode();
		}

		if(Input.GetKeyUp(KeyCode.H) && GameManager.Instance.PlayingCar != null) {
			GameManager.Instance.PlayingCar.RestartThisCar();
		}

		// Nitro is held: key down starts it and key up releases it.
		if(Input.GetKeyDown(KeyCode.L)) {
			if(GameManager.Instance.PlayingCar != null) {
				GameManager.Instance.PlayingCar.UseNitro();
			}
		} else if(Input.GetKeyUp(KeyCode.L) && GameManager.Instance.PlayingCar != null) {
			GameManager.Instance.PlayingCar.ReleaseNitro();
		}

		if (Input.GetKeyUp (KeyCode.F1)) {
			// Saves a screenshot named with the current local time.
			Application.CaptureScreenshot(System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".png");
		}
	}

	/// <summary>
	/// Shows the absolute speed in whole km/h and the gear. A gear of 0 shows "N" and a negative
	/// gear "R", so -1 displays "R" and 3 displays "3".
	/// </summary>
	private void updateGauges()
	{
		RoarCar rc = GameManager.Instance.PlayingCar;
		if (null != rc)
		{
			speedLabel.text = string.Format("{0}", (int)Mathf.Abs(rc.GetVelocityKmh()));
			directionLabel.text = string.Format("{0}", rc.GetGear()); 
			
			if (rc.GetGear() == 0)
			{
				directionLabel.text = "N";
			}
			else if (rc.GetGear() < 0)
			{
				directionLabel.text = "R";
			}

			indicator.value = rc.GetEngineRpm();			
		}
	}

	private void CameraButtonEvent(bool forward) {
		if (forward) {
			GameManager.Instance.RequestRotateCameraMode();
		}
	}

	private void PauseButtonEvent(bool forward) {
		if (forward) {
			pauseGame();
		}
	}

	private void CloseButtonEvent(bool forward) {
		if (forward) {
			displayConfirmationBoxForQuitToGarage();
		}
	}

	private void NitroButtonEvent(bool forward) {
		if(GameManager.Instance.PlayingCar != null) {
			if (forward) GameManager.Instance.PlayingCar.UseNitro(); else GameManager.Instance.PlayingCar.ReleaseNitro();
		}
	}

	private void FlipButtonEvent(bool forward) {
		if (forward && GameManager.Instance.PlayingCar != null) {
			GameManager.Instance.PlayingCar.RestartThisCar();
		}
	}

	private void ResumeButtonEvent(bool forward) {
		if (forward && GameManager.GameMode != GameManager.eGameSubMode.Story) {
			resumeGame();
		}
	}

	/// <summary>
	/// After the finish the restart is immediate; during a race it needs confirmation.
	/// </summary>
	private void RestartButtonEvent(bool forward) {
		if (forward) {
			if(GameManager.Instance.RoundState == GameManager.eRoundState.Goal) {
				RestartGame();
			} else {
				displayConfirmationBoxForRestart();
			}
		}
	}

	/// <summary>
	/// As with restart, leaving after the finish needs no confirmation.
	/// </summary>
	private void MenuButtonEvent(bool forward) {
		if (forward) {
			if (GameManager.Instance.RoundState == GameManager.eRoundState.Goal) {
				returnToMenu();
			} else {
				displayConfirmationBoxForQuitToGarage();
			}
		}
	}
	
	private void buttonOptionsToggleEvent(bool forward) {
		if(forward)
			buttonOptionsPanel.gameObject.SetActive(true);
	}

	/// <summary>
	/// Flips the binary volume. The options panel's music toggle does the same.
	/// </summary>
	private void SoundButtonEvent(bool forward) {
		if (forward) {
			if(Settings.getVolume() > 0.5f) {
				setSound(false);
			}
			else {
				setSound(true);
			}
		}
	}

	/// <summary>
	/// Stores the volume and applies it to the listener at once, then refreshes the options label
	/// and the mute icon.
	/// </summary>
	private void setSound(bool on) {
		if (on) {
			Settings.setVolume(1.0f);
			AudioListener.volume = 1.0f;
		}
		else {
			Settings.setVolume(0.0f);
			AudioListener.volume = 0.0f;
		}
		updateMusicToggle();
	}

	private void PlayerStatusCloseEvent(bool forward) {
		if (forward) {
			displayPlayerInfo(null);
		}
	}

	private void showLeaderboardEvent (bool forward) {
		if (forward) {
			CarGame.PlayGamesService.ShowLeaderboard();
		}
	}

	private void showAchievementsEvent (bool forward) {
		if (forward) {
			CarGame.PlayGamesService.ShowAchievements();
		}
	}

	private void updateControlTypeLabel() {
		if(Settings.getAccelControl() == Settings.AccelControl.OnScreen) {
			controlTypeLabel.text = "Touch";
		}
		else if(Settings.getAccelControl() == Settings.AccelControl.Tilt) {
			controlTypeLabel.text = "Tilt";
		}
	}

	private void updateMusicToggle() {
		if(Settings.getVolume() > 0.5f) {
			soundOffSprite.gameObject.SetActive(false);
			musicLabel.text = "On";
		}
		else {
			soundOffSprite.gameObject.SetActive(true);
			musicLabel.text = "Off";
		}
	}

	private void updateDuelsLabel() {
		if(Settings.getDuelsEnabled()) {
			duelsLabel.text = "On";
		}
		else {
			duelsLabel.text = "Off";
		}
	}

	/// <summary>
	/// Alternates between OnScreen and Tilt. In this class the steer buttons' visibility follows
	/// the setting only when GameManagerOnStateChange runs.
	/// </summary>
	private void switchControlType() {
		if(Settings.getAccelControl() == Settings.AccelControl.OnScreen) {
			Settings.setAccelControl(Settings.AccelControl.Tilt);
		}
		else if(Settings.getAccelControl() == Settings.AccelControl.Tilt) {
			Settings.setAccelControl(Settings.AccelControl.OnScreen);
		}
		updateControlTypeLabel();
	}

	private void toggleDuels() {
		Settings.setDuelsEnabled(!Settings.getDuelsEnabled());
		updateDuelsLabel();
	}

	private void ControlTypeToggleEvent(bool forward) {
		if (forward) {
			switchControlType();
		}
	}

	private void MusicToggleEvent(bool forward) {
		if (forward) {
			if(Settings.getVolume() > 0.5f) {
				setSound(false);
			}
			else {
				setSound(true);
			}
		}
	}

	private void DuelsToggleEvent(bool forward) {
		if (forward) {
			toggleDuels();
		}
	}

	/// <summary>
	/// Writes the option toggles' changes to settings storage and closes the panel.
	/// </summary>
	private void OptionsCloseEvent(bool forward) {
		if (forward) {
			Settings.save();
			buttonOptionsPanel.gameObject.SetActive(false);
		}
	}

	private void RaceCompleteMenuEvent(bool forward) {
		if (forward) {
			raceCompleteOptionsContainer.SetActive(false);
			returnToMenu();
		}
	}

	private void RaceCompleteRestartEvent(bool forward) {
		if (forward) {
			raceCompleteOptionsContainer.SetActive(false);
			RestartGame();
		}
	}

	/// <summary>
	/// Leaving from the session-complete panel still goes through confirmation.
	/// </summary>
	private void SessionCompleteMenuEvent(bool forward) {
		if (forward) {
			displayConfirmationBoxForQuitToGarage();
		}
	}

	private void ConnectionLostOkEvent(bool forward) {
		if (forward) {
			connectionLostDialog.gameObject.SetActive(false);
			returnToMenu();
		}
	}

	/// <summary>
	/// Performs the action of the box last shown. Quit exits without hiding the box. For a duel,
	/// acceptance is sent to the inviter before the local duel starts, so both sides run
	/// DuelThread.
	/// </summary>
	private void QuitMessageEvent(bool forward) {
		if (forward) {
			switch (quitMessageAction) {
				case QuitMessageAction.Restart :
					HideConfirmationBox();
					RestartGame();
				break;
				case QuitMessageAction.QuitToGarage :
					HideConfirmationBox();
					returnToMenu();
				break;
				case QuitMessageAction.ReturnToActivity :
					HideConfirmationBox();
					Application.Quit();
				break;
				case QuitMessageAction.Quit :
					Application.Quit();
				break;
				case QuitMessageAction.DuelAccept:
					HideConfirmationBox();
					if(null != Opponent)
					{
						Opponent.SendRaceData(GameManager.Instance.PlayingCar.GetNetEntity().getOwner().ID, NetEntity.DataField.InvitationAccepted, 0);
						StartDuel();
					}
				break;
			}
		}
	}
	
	/// <summary>
	/// Declining a duel invitation tells the inviter, so its RequestDuelThread shows a rejection
	/// instead of waiting 8 s.
	/// </summary>
	private void QuitMessageCancelEvent(bool forward) {
		if (forward) {
			if(quitMessageAction == QuitMessageAction.DuelAccept && null != Opponent) {
				Opponent.SendRaceData(GameManager.Instance.PlayingCar.GetNetEntity().getOwner().ID, NetEntity.DataField.InvitationRejected, 0);
			}
			HideConfirmationBox();
		}
	}

	/// <summary>
	/// There is one message box with no queue; a second call overwrites the first message.
	/// </summary>
	private void showMessageBox (string title, string description) {
		messageBoxContainer.SetActive(true);
		messageBoxTitleLabel.text = title;
		messageBoxDescriptionLabel.text = description;
	}

	private void MessageBoxCloseEvent(bool forward) {
		if(forward) {
			messageBoxContainer.SetActive(false);
		}
	}

	/// <summary>
	/// Each displayConfirmationBoxFor method reuses the one box and replaces any pending action. An
	/// invitation arriving while a quit prompt is open replaces the prompt.
	/// </summary>
	void displayConfirmationBoxForRestart() {
		confirmationContainer.SetActive(true);
		confirmationTitle.text = "Restart";
		confirmationDescription.text = "Are you sure you want to restart the race?";
		quitMessageAction = QuitMessageAction.Restart;
	}

	void displayConfirmationBoxForQuitToGarage() {
		confirmationContainer.SetActive(true);
		confirmationTitle.text = "Quit";
		confirmationDescription.text = "Are you sure you want to quit to the garage?";
		quitMessageAction = QuitMessageAction.QuitToGarage;
	}

	void displayConfirmationBoxForQuitGame() {
		confirmationContainer.SetActive(true);
		confirmationTitle.text = "Quit";
		confirmationDescription.text = "Are you sure you want to quit the game?";
		quitMessageAction = QuitMessageAction.Quit;
	}

	/// <summary>
	/// Falls back to a generic name when no opponent is set.
	/// </summary>
	void displayConfirmationBoxForDuel() {
		string p1Name = "A player";
		if(null != Opponent)
			p1Name = Opponent.getOwner().name;
		
		confirmationContainer.SetActive(true);
		confirmationTitle.text = "Duel";
		confirmationDescription.text = string.Format("{0} wants to duel with you. Accept?", p1Name);
		quitMessageAction = QuitMessageAction.DuelAccept;
	}

	/// <summary>
	/// Resetting to None makes a later OK press do nothing until a new box is shown.
	/// </summary>
	void HideConfirmationBox() {
		confirmationContainer.SetActive(false);
		quitMessageAction = QuitMessageAction.None;
	}

	/// <summary>
	/// Runs on every round state change. It updates control visibility and then sets up the layout
	/// for the new state: the countdown in Ready, the pause menu with a banner in Paused, and the
	/// controls in Playing. On Goal it shows the results, stops the car and schedules an
	/// interstitial.
	/// </summary>
	private void GameManagerOnStateChange () {
		pausedLabel.gameObject.SetActive(false);
		// Use multiplayer or regular car controls.
		steerButtons.gameObject.SetActive(Settings.getAccelControl() == Settings.AccelControl.OnScreen);

		if(GameManager.Instance.PlayingCar != null)
		{
			// Flip is offered only for cars without auto-steer, and nitro only for cars that have
			// it.
			flipWidget.gameObject.SetActive (!GameManager.Instance.PlayingCar.autoSteer);
			nitroWidget.gameObject.SetActive (GameManager.Instance.PlayingCar.WithNitro ());
		}
		
		countdownLabel.gameObject.SetActive(false);
		if (GameManager.Instance.RoundState == GameManager.eRoundState.Ready) {
			countdownLabel.gameObject.SetActive(true);
		}
		else if (GameManager.Instance.RoundState == GameManager.eRoundState.Paused) {
			controlsObjContainer.SetActive(false);
			menuContainer.SetActive(true);
			menuSlideTween.PlayForward();
			menuFadeTween.PlayForward();
			resumeButtonLabel.text = "RESUME";
			pausedLabel.gameObject.SetActive(true);
			pausedLabel.text = "GAME PAUSED";
			AdmobHandler.ShowBanner();
		}
		else if (GameManager.Instance.RoundState == GameManager.eRoundState.Playing) {
			controlsObjContainer.SetActive(true);
			menuSlideTween.PlayReverse();
			menuFadeTween.PlayReverse();
			AdmobHandler.HideBanner();
		}
		else if (GameManager.Instance.RoundState == GameManager.eRoundState.Goal) {
			controlsObjContainer.SetActive(false);
			raceCompleteTimeUpLabel.gameObject.SetActive(false);
			raceCompletePointsLabel.color = Color.green;

			bell.Stop();
			switch (GameManager.GameMode) {
			case GameManager.eGameSubMode.KartRace:
			case GameManager.eGameSubMode.TimeAttack:
				AdmobHandler.ShowBanner ();
				break;
			}

			if (null != GameManager.Instance.PlayingCar) {
				GameManager.Instance.PlayingCar.StopCar();
			}

			StartCoroutine(ShowInterstitialDelayed());

			if(GameManager.GameMode == GameManager.eGameSubMode.TimeAttack)
			{
				raceCompleteOptionsContainer.SetActive(true);
				// A TimeAttack run that ran out of time shows the time-up label and red points; a
				// finished run keeps them green.
				if(GameManager.Instance.RemainingTime <= 0.0f)
				{
					raceCompleteTimeUpLabel.gameObject.SetActive(true);
					raceCompletePointsLabel.color = Color.red;
				}

				raceCompleteContainerRaceTimeLabel.text = CarGame.Utility.FormatTime(GameManager.Instance.PlayTime);
				raceCompleteContainerRankingLabel.text = GameManager.Instance.PlayingCar.GetRanking().ToString();
				raceCompleteContainerDistanceLabel.text = string.Format("{0} m", (int)GameManager.Instance.PlayingCar.GetMileage());
				raceCompletePointsLabel.gameObject.SetActive(true);
				raceCompletePointsLabel.text = string.Format("+{0}", (int)GameManager.Instance.PlayingCar.GetTotalScore());
			}
			else if (GameManager.GameMode == GameManager.eGameSubMode.KartRace)
			{
				// Clears any open dialogs so the session summary is not hidden behind them.
				messageBoxContainer.SetActive(false);
				HideConfirmationBox();

				sessionCompleteContainer.SetActive(true);
				sessionCompleteRankingLabel.text = GameManager.Instance.PlayingCar.GetRanking().ToString();
				sessionCompleteDistanceLabel.text = string.Format("{0} m", (int)GameManager.Instance.PlayingCar.GetMileage());
				sessionCompletePointsLabel.text = string.Format("+{0}", (int)GameManager.Instance.PlayingCar.GetTotalScore());
				// Copies the in-race leaderboard as UpdateOnlineStatus last built it, which can be up to
				// half a second old.
				sessionCompleteLeaderboardLabel.text = leaderboardLabel.text;

				if (mCurrentLeader != null && mCurrentLeader == PhotonNetwork.player && null != winSound) {
					winSound.Play();
				}

				// With fewer than four connected players the client leaves the room. With three it
				// leaves; with four or more it stays, and Update keeps counting down to the next
				// session.
				if (MultiplayerArena.getConnectedPlayerCount() < 4 && !MultiplayerArena.kicked) 
				{
					MultiplayerArena.leaveRoom();
				}
			}
		}
	}

	/// <summary>
	/// The interstitial appears 1.5 s after the finish, on top of the result panel.
	/// </summary>
	IEnumerator ShowInterstitialDelayed () {
		yield return new WaitForSeconds (1.5F);
		AdmobHandler.ShowInterstitial ();
	}

	void pauseGame () {
		GameManager.Instance.PauseGame();
	}

	void resumeGame () {
		GameManager.Instance.ResumePauseGame();
	}
	
	void RestartGame() {
		// Reloads the current scene by name.
		DisplayLoadingThreadAndLoadScreen(Application.loadedLevelName);
	}
	
	void returnToMenu () {
		DisplayLoadingThreadAndLoadScreen("menu");
	}
	
	/// <summary>
	/// Starts loading the level and shows the loading screen, with the indicator placed at the left
	/// edge of the screen. From the next frame Update moves it along the bar and skips everything
	/// else.
	/// </summary>
	void DisplayLoadingThreadAndLoadScreen (string levelName) {
		loadNewScene = Application.LoadLevelAsync(levelName);
		loadingIndicatorSprite.gameObject.SetActive(true);
		loadingBarSprite.gameObject.SetActive(true);
		loadingIndicatorSprite.transform.localPosition = new Vector3(-NGUITools.screenSize.x/2.0f, loadingIndicatorSprite.transform.localPosition.y, loadingIndicatorSprite.transform.localPosition.z);
		loadingScreenObject.SetActive(true);
	}
}
