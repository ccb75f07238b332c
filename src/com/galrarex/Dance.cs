/*
 * Base controller for a dance scene. On Awake it finds and sets up the scene's characters and UI
 * pieces. It then waits for GlobalSystem.OnLoadScenesComplete to run Initialize, which either
 * starts a tutorial or loads character data and shows a start screen whose button calls
 * StartDance. Music cues arrive as Koreographer "Meta" track events and are turned into the static
 * events declared at the top, which other components subscribe to. Subclasses override the virtual
 * steps and raise round events through the Dispatch methods. allowPause is false from Awake until
 * Initialize finishes, so pause buttons are ignored while the scene sets up.
 */
using System;
using DG.Tweening;
using UnityEngine;
using SonicBloom.Koreo;
using DarkTonic.MasterAudio;
using TMPro;

namespace com.galrarex {
    public class Dance : MonoBehaviour {
        /// <summary>
        /// Every event starts with an empty handler, so raising it needs no null check even with no
        /// subscribers, and no other code holds that lambda to remove it.
        /// </summary>
        public static event System.Action OnInitialize = () => {};
        public static event System.Action OnDanceStart = () => {};
        public static event System.Action OnDanceEnd = () => {};
        public static event System.Action OnResults = () => {};
        public static event System.Action OnSync = () => {};
        public static event System.Action OnSongStarted = () => {};
        public static event System.Action OnSongEnded = () => {};
        public static event System.Action OnChorusBegan = () => {};
        /// <summary>
        /// KoreographerEventCallback passes true for a "CHORUS_END" cue and false for
        /// "CHORUS2_END".
        /// </summary>
        public static event System.Action<bool> OnChorusEnded = (resumeDancing) => {};
        /// <summary>
        /// Receives the cue text after its "C:" prefix.
        /// </summary>
        public static event System.Action<string> OnChorusData = (s) => {};
        /// <summary>
        /// A C# event can only be raised inside its declaring class, so subclasses raise this and
        /// OnRoundEnd through Dispatch_OnRoundStart and Dispatch_OnRoundEnd.
        /// </summary>
        public static event System.Action<PlayerId> OnRoundStart = (pid) => {};
        public static event System.Action<PlayerId> OnRoundEnd = (pid) => {};
        /// <summary>
        /// Raised by the "ROUND_END" cue.
        /// </summary>
        public static event System.Action OnRoundEndTrigger = () => {};
        public static event System.Action<string> OnMusicMessage = (s) => {};
        /// <summary>
        /// Carries the message text and how many seconds to show it: 3 for "t:" cues, or the number
        /// parsed from a "t[...]" cue.
        /// </summary>
        public static event System.Action<string, float> OnInstructionMessage = (s, f) => {};
        /// <summary>
        /// Arguments are the crowd request payload's category, duration and multiplier, in that
        /// order.
        /// </summary>
        public static event System.Action<string, float, float> OnCrowdRequest = (c, d, m) => {};

        /// <summary>
        /// Value record of one round: whether it is a chorus, whose round it is, and its start and
        /// end times.
        /// </summary>
        public struct RoundData {
            public bool isChorus;
            public PlayerId pid;
            public float startTime;
            public float endTime;
        }

        //Dance Mode Game Data
        protected const int COUNTDOWN_TO_START = 4;
        /// <summary>
        /// Filled with FindObjectOfType in Awake; any of these stays null if the scene lacks that
        /// object, which is why most uses check first.
        /// </summary>
        public global::Countdown introCountdown { get; set; }
        public StartScreen startScreen { get; set; }
        public BattleBar battleBar { get; set; }
        public BuskingBar buskingBar { get; set; }
        public InstructionMessage instruction { get; set; }
        public WarningMessage warning { get; set; }
        public BattleCamera battleCamera { get; set; }
        public DanceHelper danceHelper { get; set; }
        public ScoreDisplay scoreDisplay { get; set; }

        /// <summary>
        /// May be set in the Inspector; if left empty, Awake looks up the object tagged "Player"
        /// instead, and opponentCharacter works the same way with the "Opponent" tag.
        /// </summary>
        public Character playerCharacter;
        public Character opponentCharacter;
        /// <summary>
        /// Parent for the instantiated tutorial; if it is unset, Initialize takes the normal path
        /// even when a tutorial prefab is queued.
        /// </summary>
        public Canvas targetCanvas;
        public Canvas uiCanvas;
        public ResultsDialog resultsDialog;

        /// <summary>
        /// Clone of GameState's tutorial prefab, made in Initialize; while it exists StartDance
        /// takes the tutorial path.
        /// </summary>
        protected Tutorial tutorial;
        protected BeatMeter beatMeter;
        protected MeterDisplayControl meterDisplayControl;
        protected MoveDisplay moveDisplay;
        protected FlowDisplay flowDisplay;
        protected CrowdRequests crowdRequests;
        protected LocationConfig locationConfig;
        /// <summary>
        /// Awake sets this false and Initialize sets it back to true, so pausing only works after
        /// setup.
        /// </summary>
        protected bool allowPause = true;

        //=================================================

        public virtual void Awake() {
            Debug.Log("Base Dance Awake");
            allowPause = false;

            // An Inspector-assigned player gets the "Player" tag so tag lookups find it, and
            // starts as PlayerId.SINGLE; a player found by tag is only flipped and keeps its
            // existing pid.
            if(playerCharacter) {
                playerCharacter.gameObject.tag = "Player";
                playerCharacter.FlipCharacter();
                playerCharacter.opponent = false;
                playerCharacter.pid = PlayerId.SINGLE;
            } else {
                GameObject player = GameObject.FindGameObjectWithTag("Player");
                if(player) {
                    playerCharacter = player.GetComponent<Character>();
                    playerCharacter.FlipCharacter();
                }
            }

            if(opponentCharacter) {
                opponentCharacter.gameObject.tag = "Opponent";
                opponentCharacter.opponent = true;
                opponentCharacter.pid = PlayerId.SINGLE;
            } else {
                GameObject opponent = GameObject.FindGameObjectWithTag("Opponent");
                if(opponent) {
                    opponentCharacter = opponent.GetComponent<Character>();
                }
            }

            // When the level config names a character for P2, the match has two players, so the
            // pids change from SINGLE to P1 and P2. LoadCharacterData later treats an opponent
            // still at SINGLE as computer-controlled.
            if(opponentCharacter) {
                CharacterId oppChar = GameState.Get.currentLevelPlayConfig.GetCharacterForPlayer(PlayerId.P2);
                if(oppChar != CharacterId.NONE) {
                    playerCharacter.pid = PlayerId.P1;
                    opponentCharacter.pid = PlayerId.P2;
                }
            }

            introCountdown = FindObjectOfType<global::Countdown>();
            startScreen    = FindObjectOfType<StartScreen>();
            battleBar      = FindObjectOfType<BattleBar>();
            buskingBar     = FindObjectOfType<BuskingBar>();
            instruction    = FindObjectOfType<InstructionMessage>();
            battleCamera   = FindObjectOfType<BattleCamera>();
            danceHelper    = FindObjectOfType<DanceHelper>();

            // for tutorial messages
            warning        = FindObjectOfType<global::WarningMessage>();
            // These panels start hidden and are shown later by StartDance or other code;
            // flowDisplay is the one exception and is switched on here.
            if(warning) {
                warning.gameObject.SetActive(false);
            }

            // for showing controls
            beatMeter      = FindObjectOfType<BeatMeter>();
            if(beatMeter) {
                beatMeter.gameObject.SetActive(false);
            }

            meterDisplayControl = FindObjectOfType<MeterDisplayControl>();
            if(meterDisplayControl) {
                meterDisplayControl.gameObject.SetActive(false);
            }

            scoreDisplay   = FindObjectOfType<ScoreDisplay>();
            if(scoreDisplay) {
                scoreDisplay.gameObject.SetActive(false);
            }

            moveDisplay    = FindObjectOfType<MoveDisplay>();
            if(moveDisplay) {
                moveDisplay.gameObject.SetActive(false);
            }

            flowDisplay    = FindObjectOfType<FlowDisplay>();
            if(flowDisplay) {
                flowDisplay.gameObject.SetActive(true);
            }

            // for turning crowd glow on and off
            crowdRequests  = FindObjectOfType<CrowdRequests>();
            if(crowdRequests) {
                crowdRequests.gameObject.SetActive(false);
            }

            if(resultsDialog) {
                resultsDialog.gameObject.SetActive(false);
            }

            // Achievement trackers are reset each time a dance scene wakes, so counts don't carry
            // over from an earlier scene.
            GameData.Get.AchievementConfig.ResetAchievementTrackers();
        }

        protected virtual void OnEnable() {
            // Initialize is not called from Start; it runs only when GlobalSystem reports that
            // scene loading has finished.
            GlobalSystem.OnLoadScenesComplete += Initialize;
            Tutorial.TutorialEnd += OnTutorialEnd;

            GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
            DanceController.OnInputWarning += DisplayWarningMessage;

            // The saved latency is applied before registering, so every "Meta" event is delivered
            // shifted by that delay.
            if(Koreographer.Instance) {
                Debug.LogFormat("audio latency saved: {0}, current: {1}", GameState.Get.audioLatency, Koreographer.Instance.EventDelayInSeconds);
                Koreographer.Instance.EventDelayInSeconds = GameState.Get.audioLatency;
                Debug.LogFormat("audio latency set: {0}", GameState.Get.audioLatency);

                Koreographer.Instance.RegisterForEventsWithTime("Meta", KoreographerEventCallback);
            }
        }

        protected virtual void OnDisable() {
            GlobalSystem.OnLoadScenesComplete -= Initialize;
            Tutorial.TutorialEnd -= OnTutorialEnd;

            GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
            DanceController.OnInputWarning -= DisplayWarningMessage;

            // UnregisterForAllEvents(this) removes the "Meta" callback registered in OnEnable.
            if(Koreographer.Instance != null) {
                Koreographer.Instance.UnregisterForAllEvents(this);
            }            
        }

        /// <summary>
        /// Plus, Minus and Esc all open the pause screen, but only while allowPause is true; cid is
        /// not used.
        /// </summary>
        private void OnGamepadButtonPressed(PressedButton button, int cid) {
            switch(button) {
                case PressedButton.Plus:
                case PressedButton.Minus:
                case PressedButton.Esc:
                    if(allowPause) GlobalSystem.ShowPauseScreen();
                break;
            }
        }

        public virtual void Start() {
            Debug.Log("Base Dance Start");

            // The start screen and instruction panel stay hidden until Initialize decides whether
            // to show them.
            if(startScreen) {
                startScreen.gameObject.SetActive(false);
            }
            if(instruction) {
                instruction.gameObject.SetActive(false);
            }

            // Queues the solo tutorial prefab only in SOLO mode, only when no tutorial is already
            // set, and only when the SOLO_INTRO bit is clear in tutorialFlags. Initialize then
            // instantiates it.
            if(GameState.Get.current.danceMode == DanceMode.SOLO && GameState.Get.current.tutorial == null && (GameState.Get.tutorialFlags & TutorialFlag.SOLO_INTRO) == 0) {
                GameState.Get.current.tutorial = (Tutorial)ResourcesUtil.LoadPrefab("Tutorials/SoloTutorial", typeof(Tutorial));
            }
        }

        protected virtual void Initialize() {
            Debug.Log("Base Initialize");

            // The location config is kept for the tint methods at the bottom, which do nothing
            // while it is null.
            LocationId locId = GameState.Get.currentLevelPlayConfig.locationId;
            locationConfig = GameData.Get.GetLocationConfig(locId);

            if(startScreen) {
                startScreen.gameObject.SetActive(true);
                if(startScreen.startButton) {
                    // StartDance removes this listener again when the dance begins.
                    startScreen.startButton.onClick.AddListener(StartDance);
                }

                RoutineConfig routine = GameState.Get.current.routine;
                if(routine != null) {
                    if(startScreen.title) {
                        // Shows the routine name inside double quotes, for example "Groove".
                        startScreen.title.text = "\"" + routine.routineName + "\"";
                    }
                    if(startScreen.icon) {
                        startScreen.icon.sprite = routine.icon;
                    }
                }
            }

            if(playerCharacter) {
                // Player input is muted here, and nothing in this class unmutes it.
                playerCharacter.muteInput = true;
                if(playerCharacter.currentSequence != null) {
                    playerCharacter.animationController.PlayPauseRenderer(true);
                }
            }

            if(opponentCharacter && opponentCharacter.currentSequence != null) {
                opponentCharacter.animationController.PlayPauseRenderer(true);
            }

            if(battleBar) {
                battleBar.Initialize(playerCharacter, opponentCharacter);
                battleBar.gameObject.SetActive(false);
            }

            if(buskingBar) {
                buskingBar.gameObject.SetActive(false);
            }

            // With a tutorial, the start screen is hidden and character loading is deferred to
            // StartDance. Without one, location audio starts and characters load now.
            if(targetCanvas && GameState.Get.current.tutorial != null) {
                Debug.Log("Initialize tutorial");

                if(startScreen) {
                    startScreen.gameObject.SetActive(false);
                }
                tutorial = GameObject.Instantiate(GameState.Get.current.tutorial) as Tutorial;
                tutorial.transform.SetParent(targetCanvas.transform, false);
                tutorial.gameObject.SetActive(true);
                tutorial.Initialize(playerCharacter);
            } else {
                AudioManager.Get.SetLocationAudio(true);
                LoadCharacterData();
            }

            allowPause = true;
            OnInitialize();
        }

        /// <summary>
        /// Runs from Tutorial.TutorialEnd. It restores the mode's camera follow mode, resets the
        /// score and shows the vfx that StartDance hid for the tutorial, then starts a 4/4
        /// metronome and the battle music the same way the non-tutorial StartDance does.
        /// </summary>
        protected virtual void OnTutorialEnd() {
            tutorial.gameObject.SetActive(false);
            MonoBehaviour.Destroy(tutorial);

            battleCamera.followMode = GameState.Get.current.danceModeConfig.followMode;

            playerCharacter.ResetScore();
            playerCharacter.vfx.gameObject.SetActive(true);

            GlobalSystem.Instance.metronome.StartMetronome(4, 4, GlobalSystem.DEFAULT_BPM);
            AudioManager.Get.SetLocationAudio(true);
            AudioManager.Get.StartBattleMusic();
        }

        protected virtual void OnDestroy() {
        }

        protected virtual void StartDance() {
            Debug.Log("Start Dance base");

            // Every dance starts with the mode's follow mode; the tutorial branch below may
            // override it.
            battleCamera.followMode = GameState.Get.current.danceModeConfig.followMode;

            if(startScreen) {
                // Removing the listener keeps the button from calling StartDance again.
                startScreen.startButton.onClick.RemoveListener(StartDance);
                startScreen.gameObject.SetActive(false);
            }

            if(tutorial) {
                // This is where tutorial runs load characters, because Initialize skipped
                // LoadCharacterData for them.
                LoadCharacterData();

                // Tutorials other than the solo intro lock the camera onto the player, with
                // PositionSlider set to 1.
                if(tutorial.flag != TutorialFlag.SOLO_INTRO) {
                    battleCamera.followMode = FollowMode.FOLLOW_PLAYER;
                    battleCamera.PositionSlider = 1f;
                }

                if(beatMeter) {
                    beatMeter.gameObject.SetActive(true);
                    beatMeter.SetBeatMeterMode(BeatMeter.BeatMeterMode.DANCE);
                }

                if(moveDisplay) {
                    moveDisplay.Initialize(playerCharacter);
                }

                if(flowDisplay) {
                    flowDisplay.Initialize(playerCharacter);
                }

                // The vfx stay off and scoring is disabled during the tutorial; OnTutorialEnd
                // turns the vfx back on and resets the score.
                playerCharacter.vfx.gameObject.SetActive(false);
                playerCharacter.scoring.keepingScore = false;
                tutorial.StartTutorial();
                
            } else {
                // Without a tutorial, the metronome and music start at once, and Koreographer cues
                // begin from the music.
                GlobalSystem.Instance.metronome.StartMetronome(4, 4, GlobalSystem.DEFAULT_BPM);
                AudioManager.Get.StartBattleMusic();
            }

            OnDanceStart();
        }

        protected void LoadCharacterData() {
            Debug.Log("<color=orange>Load character data</color>");
            if(playerCharacter == null) {
                Debug.LogWarning("PlayerCharacter object is null.");
                return;
            }

            // Character lookup falls back from SINGLE to P1 to the scene character's own id. That
            // last id is written back as the SINGLE choice, so later lookups find it directly.
            CharacterId playerId = GameState.Get.currentLevelPlayConfig.GetCharacterForPlayer(PlayerId.SINGLE);
            if(playerId == CharacterId.NONE) {
                playerId = GameState.Get.currentLevelPlayConfig.GetCharacterForPlayer(PlayerId.P1);
                if(playerId == CharacterId.NONE) {
                    playerId = playerCharacter.id;
                    GameState.Get.currentLevelPlayConfig.SetCharacterForPlayer(PlayerId.SINGLE, playerId);
                }
            }

            // Only UnityException is caught and logged; any other exception leaves this method
            // before the UI and opponent setup below.
            try {
                var playerConfig = GameData.Get.GetCharacterConfig(playerId);
                playerCharacter.Initialize(playerConfig);
                if(playerCharacter.sfx != null) {
                    GameObject.Instantiate(playerConfig.sfx);
                }
            } catch(UnityException e) {
                Debug.LogWarning("PLAYER: \n" + e.Message + "\n" + e.StackTrace);
            }

            if(scoreDisplay) {
                scoreDisplay.PlayerOneScore.Initialize(playerCharacter);
            }

            if(beatMeter) {
                beatMeter.Initialize(playerCharacter);
            }

            if (meterDisplayControl)
            {
                meterDisplayControl.Initialize(playerCharacter);
            }

            if(opponentCharacter) {
                CharacterId opponentId = GameState.Get.currentLevelPlayConfig.GetCharacterForPlayer(PlayerId.P2);

                try {
                    var opponentConfig = GameData.Get.GetCharacterConfig(opponentId);
                    opponentCharacter.Initialize(opponentConfig);
                    // The opponent's sound object is created only when its character differs from
                    // the player's, so the same character does not get a second one.
                    if(opponentCharacter.config.id != playerCharacter.config.id && opponentCharacter.sfx != null) {
                        GameObject.Instantiate(opponentConfig.sfx);
                    }
                } catch(UnityException e) {
                    Debug.LogWarning("OPPONENT: \n" + e.Message + "\n" + e.StackTrace);
                    GameState.Get.current.opponentCharacterId = opponentCharacter.id;
                    opponentCharacter.Initialize(GameState.Get.current.opponentCharacterConfig);
                }

                // An opponent still at SINGLE, meaning no P2 character was configured in Awake,
                // gets OpponentController as its dance controller. Its sideline controller type is
                // resolved by name, and Type.GetType returns null if that name isn't found.
                if(opponentCharacter.pid == PlayerId.SINGLE) {
                    opponentCharacter.danceController = typeof(OpponentController);
                    opponentCharacter.sidelineController = System.Type.GetType("com.galrarex.OpponentSidelineController");
                }

                if(scoreDisplay) {
                    scoreDisplay.PlayerTwoScore.Initialize(opponentCharacter);
                }
            } else {
                Debug.LogWarning("No Opponent Character");
            }
        }

        protected virtual void EndDance() {
            Debug.Log("EndDance");
            // Stopping coroutines also ends any tint lerps started by the methods at the bottom
            // before OnDanceEnd is raised.
            StopAllCoroutines();
            OnDanceEnd();
        }

        /// <summary>
        /// Only resets the characters and hides the start screen; it does not run Initialize or
        /// StartDance again.
        /// </summary>
        protected virtual void Restart() {
            Debug.Log("Restarting Dance Mode");

            if(playerCharacter) {
                playerCharacter.Reset();
            }

            if(opponentCharacter) {
                opponentCharacter.Reset();
            }

            if(startScreen) {
                startScreen.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Handles received messages from Koreographer, usually sent from the audio
        /// </summary>
        private void KoreographerEventCallback(KoreographyEvent evt, int sampleTime, int sampleDelta, DeltaSlice deltaSlice) {
            // Text payloads are matched against fixed cue words or prefixes. A text that matches
            // none is ignored, and crowd request payloads are handled only when there is no text
            // payload.
            if (evt.HasTextPayload()) {
                string str = evt.GetTextValue();

                if(str == "SYNC") {
                    OnSync();
                } else if(str == "END") {
                    Debug.Log("END_OF_SONG");
                    OnSongEnded();
                } else if (str == "START") {
                    Debug.Log("KoreographerEventCallback: START_OF_SONG, resetting metronome");
                    GlobalSystem.Instance.metronome.StartMetronome(4, 4, GlobalSystem.DEFAULT_BPM);
                    OnSongStarted();

                    // With the chorus tester debug flag on, the song jumps to a fixed time as soon
                    // as it starts.
                    if(GameData.Get.DoChorusTester) {
                        AudioManager.Get.SeekMusicTo(44f);
                    }
                } else if(str == "CHORUS_BEGIN") {
                    // With the infinite debug loop flag on, the song jumps back and OnChorusBegan
                    // is never raised.
                    if(GameData.Get.DoInfiniteDebugLoop) {
                        AudioManager.Get.SeekMusicTo(4f);
                        return;
                    }

                    OnChorusBegan();
                } else if(str == "CHORUS_END") {
                    OnChorusEnded(true);

                    if(GameData.Get.DoChorusTester) {
                        // In chorus tester mode, the jump is delayed by 12 beats at the
                        // metronome's current beat length.
                        Waiters.Wait(12f*GlobalSystem.Instance.metronome.TimePerBeat).Then(() => {
                            AudioManager.Get.SeekMusicTo(116f);
                        });
                    }

                } else if(str == "CHORUS2_END") {
                    OnChorusEnded(false);

                } else if(str.StartsWith("C:")) {
                    OnChorusData(str.Substring(2));

                } else if(str == "ROUND_END") {
                    OnRoundEndTrigger();
                } else if(str.StartsWith("msg:")) {
                    Debug.Log("Koreographer msg: + " + str.Substring(4));
                    OnMusicMessage(str.Substring(4));

                } else if(str.StartsWith("t:")) {
                    OnInstructionMessage(str.Substring(2), 3f);
                } else if(str.StartsWith("t[")) {
                    // For "t[2.5]Hello", "]" is at index 5, so startNdx is 3. Substring(2, 3)
                    // gives "2.5", and Substring(6) gives "Hello". Without a "]", startNdx is -3
                    // and Substring throws.
                    int startNdx = str.IndexOf("]")-2;
                    // float.Parse uses the current culture and throws FormatException if the
                    // bracket text isn't a number.
                    float waitTime = float.Parse(str.Substring(2, startNdx));

                    OnInstructionMessage(str.Substring(3+startNdx), waitTime);
                }
            } else if (evt.HasCrowdRequestPayload()) {
                OnCrowdRequest(evt.GetCategory(), evt.GetDuration(), evt.GetMultiplier());
            }
        }

        protected void DisplayInstructionMessage(string s, float duration) {
            Debug.Log("Tutorial Message (duration=" + duration + "): " + s);
            // The message appears only at the tutorial location and only in a routine named
            // exactly "Tutorial"; otherwise it is just logged.
            if(instruction && GameState.Get.currentLevelPlayConfig.locationId == LocationId.TUTORIAL && GameState.Get.current.routine.routineName == "Tutorial") {
                // Deactivating first means a message that is already visible is turned off and on
                // again, with Unity's OnDisable and OnEnable, for the new text.
                instruction.gameObject.SetActive(false);
                instruction.message.text = s;
                instruction.waitTime = duration;
                instruction.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Subscribed to DanceController.OnInputWarning. It shows the warning only when the player
        /// exists and has showWarnings set, and uses the same off-then-on restart as the
        /// instruction message.
        /// </summary>
        protected void DisplayWarningMessage(string s, float duration = 3f) {
            Debug.Log("Warning Message (duration=" + duration + "): " + s);
            if(warning && playerCharacter != null && playerCharacter.showWarnings) {
                warning.gameObject.SetActive(false);
                warning.message.text = s;
                warning.waitTime = duration;
                warning.gameObject.SetActive(true);
            }
        }

        protected void Dispatch_OnRoundStart(PlayerId pid) {
            OnRoundStart(pid);
        }

        protected void Dispatch_OnRoundEnd(PlayerId pid) {
            OnRoundEnd(pid);
        }

        //==========

        public void SetLocationTint(Character c, bool isOpponent = false) {
            // Sets the colour at once: the opponent colour when isOpponent is true, otherwise the
            // character colour. The first SpriteRenderer found on the character or its children is
            // tinted.
            SpriteRenderer r = c.GetComponentInChildren<SpriteRenderer>();

            if(locationConfig != null) {
                r.color = isOpponent ? locationConfig.BR_OpponentColor : locationConfig.BR_CharacterColor;
            }
        }

        /// <summary>
        /// isOpponent is not used; both sides fade to the location's centre colour over
        /// tintLerpTime.
        /// </summary>
        public void LerpCenterTint(Character c, bool isOpponent = false) {
            SpriteRenderer r = c.GetComponentInChildren<SpriteRenderer>();
            
            if(locationConfig != null) {
                StartCoroutine(Util.LerpSpriteColor(r, locationConfig.tintLerpTime, locationConfig.BR_CenterColor, 0.3f));
            }
        }

        /// <summary>
        /// Fades back to the side's own location colour. These fades run as coroutines on this
        /// object, so EndDance's StopAllCoroutines ends them.
        /// </summary>
        public void LerpLocationTint(Character c, bool isOpponent = false) {
            SpriteRenderer r = c.GetComponentInChildren<SpriteRenderer>();
            
            if(isOpponent && locationConfig != null) {
                StartCoroutine(Util.LerpSpriteColor(r, locationConfig.tintLerpTime, locationConfig.BR_OpponentColor, 0.3f));
            } else if(locationConfig != null) {                
                StartCoroutine(Util.LerpSpriteColor(r, locationConfig.tintLerpTime, locationConfig.BR_CharacterColor, 0.3f));
            }
        }
    }
}
