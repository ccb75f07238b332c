/*
 * Runs a turn-taking dance battle: one character dances on a shared battle marker while the other
 * waits at its own marker on the sideline, and they swap at each round end. OnEnable subscribes to
 * static Dance events. Initialize places both characters and binds the burn meters.
 * DanceModeInitialized starts the randomizer, whose choice rewrites the ROUND_END events on the
 * routine's Meta track and starts the dance. SongStarted picks the first dancer and runs the
 * intro. After that the PlayStartRound and PlayRoundEnd coroutines alternate the two fields
 * dancingCharacter and sidelineCharacter. Chorus events pause the rounds for ChorusGame, burn
 * triggers fly a projectile from the sideline at the dancer, and EndDance stops scoring and shows
 * the results.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using com.pelvinix.Extensions;
using SonicBloom.Koreo;

namespace com.galrarex
{
    public class FloorBattleDance : Dance
    {
        /// <summary>
        /// The character currently on the battle marker. It is null from Initialize until
        /// SongStarted, then swapped with sidelineCharacter at the end of every PlayRoundEnd;
        /// burns, round dispatches and chorus handling all read it live.
        /// </summary>
        public Character dancingCharacter { get; set; }
        /// <summary>
        /// The character not dancing this round; it is always the other of playerCharacter and
        /// opponentCharacter once SongStarted has run.
        /// </summary>
        public Character sidelineCharacter { get; set; }

        /// <summary>
        /// Found by tag in Awake; Initialize copies its localPosition into the player's
        /// StartingPosition, where CharacterExit returns the player after each round.
        /// </summary>
        public GameObject playerMarker { get; set; }
        public GameObject opponenetMarker { get; set; }
        /// <summary>
        /// Both characters get this marker's localPosition as battlePosition, so every dancer
        /// enters the same spot.
        /// </summary>
        public GameObject battleMarker { get; set; }

        /// <summary>
        /// Both burn controllers report to the same OnBurnTriggered handler; who throws and who is
        /// hit comes from the current dance roles, not from which controller fired.
        /// </summary>
        public BurnController playerBurnController;
        public BurnController opponentBurnController;

        /// <summary>
        /// Picks which side dances first; it is hidden in Initialize and shown again in
        /// DanceModeInitialized.
        /// </summary>
        public CharacterRandomizer randomizer;

        public HierarchyStateMachine burnAnimPrefab;
        /// <summary>
        /// The live burn projectile spawned from burnAnimPrefab by BurnRoutine; it is destroyed
        /// when the routine finishes or by StopBurnRoutine.
        /// </summary>
        private HierarchyStateMachine burnAnim;

        /// <summary>
        /// Looked up once in Start and kept inactive until a chorus; every use is guarded, so a
        /// scene without one skips the chorus game.
        /// </summary>
        private ChorusGame chorusGame;

        /// <summary>
        /// Set by the randomizer before UpdateRoundDisplay and SongStarted read it, so round
        /// ownership in roundData and the first dancer agree.
        /// </summary>
        private bool playerStarts = true;
    
        /// <summary>
        /// When true, a fallen character recovering ends the current round through OnRecover.
        /// </summary>
        private bool endRoundOnFall = false;

        private int round;

        /// <summary>
        /// Rebuilt from scratch on every UpdateRoundDisplay and passed to the beat meter's song
        /// progress bar; times are whole seconds.
        /// </summary>
        private List<RoundData> roundData;

        /// <summary>
        /// Handle to the running BurnRoutine so StopBurnRoutine can cancel it at a round end.
        /// </summary>
        private Coroutine burnCoroutine;

        //===================================================================================

        public override void Awake() 
        {
            base.Awake();
            // Initialize reads these markers' transforms without a null check, so objects with all
            // three tags must exist in the scene when Awake runs.
            playerMarker = GameObject.FindGameObjectWithTag("PlayerMarker");
            opponenetMarker = GameObject.FindGameObjectWithTag("OpponentMarker");
            battleMarker = GameObject.FindGameObjectWithTag("BattleMarker");
        }
        protected override void OnEnable()
        {
            Debug.Log("OnEnable (FloorBattle)");
            // These Dance events are static, so each subscription here needs its matching removal
            // in OnDisable; otherwise a disabled instance would keep receiving song and round
            // events.
            Dance.OnInitialize += DanceModeInitialized;
            Dance.OnSongStarted += SongStarted;
            Dance.OnRoundEndTrigger += RoundEndTrigger;
            Dance.OnChorusBegan += ChorusBegan;
            Dance.OnChorusEnded += ChorusEnded;
            Dance.OnChorusData += HandleChorusData;

            Dance.OnSongEnded += EndDance;
            GlobalDebugging.OnCheatEndRound += OnCheatEndDance;
            GlobalSystem.OnRestart += Restart;

            // Unlike OnDisable, this does not null-check, so both burn controllers must be
            // assigned before the component is enabled.
            playerBurnController.OnBurnTriggered += OnBurnTriggered;
            opponentBurnController.OnBurnTriggered += OnBurnTriggered;
            
            base.OnEnable();
        }

        public override void Start() 
        {
            // FindObjectOfType only returns active objects, so the chorus game must start active
            // in the scene; it is hidden straight away and shown again by ChorusGame.Begin.
            chorusGame = FindObjectOfType<ChorusGame>();
            if (chorusGame)
            {
                chorusGame.gameObject.SetActive(false);
            }

            base.Start();
        }

        protected override void OnDisable()
        {
            // Removes the per-character, battle-bar and randomizer handlers before the static
            // Dance ones.
            UnregisterCallbacks();

            Dance.OnInitialize -= DanceModeInitialized;
            Dance.OnSongStarted -= SongStarted;
            Dance.OnRoundEndTrigger -= RoundEndTrigger;
            Dance.OnChorusBegan -= ChorusBegan;
            Dance.OnChorusEnded -= ChorusEnded;
            Dance.OnChorusData -= HandleChorusData;

            Dance.OnSongEnded -= EndDance;
            GlobalDebugging.OnCheatEndRound -= OnCheatEndDance;
            GlobalSystem.OnRestart -= Restart;

            // During scene teardown the controllers may already be destroyed; Unity's overloaded
            // bool check treats destroyed objects as false, so the unsubscription is skipped for
            // them.
            if (playerBurnController)
            {
                playerBurnController.OnBurnTriggered -= OnBurnTriggered;
            }
            if (opponentBurnController)
            {
                opponentBurnController.OnBurnTriggered -= OnBurnTriggered;
            }

            base.OnDisable();
        }

        protected override void OnDestroy() 
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Undoes the handlers added in Initialize, OnFall, SongStarted and DanceModeInitialized.
        /// Removing a handler that was never added has no effect in C#, so both Restart and
        /// OnDisable can call this at any stage.
        /// </summary>
        private void UnregisterCallbacks()
        {
            if (playerCharacter)
            {
                playerCharacter.OnFall -= OnFall;
                playerCharacter.OnRecover -= OnRecover;
            }
            if (opponentCharacter)
            {
                opponentCharacter.OnFall -= OnFall;
                opponentCharacter.OnRecover -= OnRecover;
            }

            if (battleBar)
            {
                battleBar.OnRoundTimeUp -= EndDance;
            }
            // randomizer is not null-checked here, so it must stay assigned for the life of the
            // component.
            randomizer.OnStartingCharacterChosen -= StartingCharacterDetermined;
        }

        //=========================================================================================

        protected override void Initialize()
        {
            Debug.Log("Dance Initialize");
            // Roles are cleared here and only assigned again in SongStarted, after the randomizer
            // has chosen.
            dancingCharacter = null;
            sidelineCharacter = null;

            if (playerCharacter != null) 
            {
                // Each side keeps its own return spot from its marker, while both share the battle
                // marker as the position they enter to.
                playerCharacter.StartingPosition = playerMarker.transform.localPosition;
                playerCharacter.battlePosition = battleMarker.transform.localPosition;

                // Restart calls UnregisterCallbacks before re-running Initialize, so this
                // subscription is not doubled on a restart.
                playerCharacter.OnFall += OnFall;

                // Command evaluation is switched off here; the player's controller is cleared as
                // well, while the opponent keeps its own until later controller loads replace it.
                playerCharacter.evaluateCommands = false;
                playerCharacter.commandController = null;

                playerBurnController.Initialize(playerCharacter);
            }
            if (opponentCharacter != null) 
            {
                opponentCharacter.StartingPosition = opponenetMarker.transform.localPosition;
                opponentCharacter.battlePosition = battleMarker.transform.localPosition;

                opponentCharacter.OnFall += OnFall;

                opponentCharacter.evaluateCommands = false;

                opponentBurnController.Initialize(opponentCharacter);
            }

            randomizer.gameObject.SetActive(false);

            // base.Initialize runs after the positions and handlers are set.
            base.Initialize();

            // These calls are outside the null checks above, so both characters must exist by this
            // point.
            playerCharacter.LoadStatistics("BattleStatistics");
            opponentCharacter.LoadStatistics("BattleStatistics");


            if (crowdRequests)
            {
                crowdRequests.InitializeCharacter(playerCharacter, opponentCharacter);
                crowdRequests.gameObject.SetActive(true);
                // Both crowd request displays start hidden; PlayStartRound turns one back on for
                // each round, depending on who dances.
                crowdRequests.leftCrowdRequestDisplay.gameObject.SetActive(false);
                crowdRequests.rightCrowdRequestDisplay.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Rebuilds the round layout on the routine's Meta Koreography track and mirrors it as
        /// roundData for the progress display. It runs once per randomizer choice, after
        /// playerStarts is known, because each round record stores the pid of the character who
        /// owns it.
        /// </summary>
        private void UpdateRoundDisplay()
        {
            roundData = new List<RoundData>();

            Koreography koreography = GameState.Get.current.routine.koreography;
            KoreographyTrack track = koreography.GetTrackByID("Meta");

            List<KoreographyEvent> events = track.GetAllEvents();
            int sampleRate = koreography.SampleRate;

            // REMOVE ROUND END EVENTS
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i].GetTextValue() == "ROUND_END")
                {
                    track.RemoveEvent(events[i]);
                }
            }

            // The start of the first round window, a fixed 44100 * 4 = 176400 samples. After each
            // chorus it is moved to that chorus's end plus the same offset.
            int finalEventTime = 44100 * 4;
            int endGameTime = 0;

            int chorusTime = 0;
            bool addedChorus = false;

            // The loop reads the markers in list order, so chorusTime and finalEventTime always
            // refer to the most recent CHORUS_BEGIN or CHORUS_END seen before the current event.
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i].GetTextValue() == "CHORUS_BEGIN")
                {
                    addedChorus = true;
                    chorusTime = events[i].StartSample;
                    // The gap before a chorus is split in half and the round end goes at the
                    // midpoint. Example: window start 176400 and CHORUS_BEGIN at 1,000,000 give
                    // half = 176400 + 823600/2 = 588200. At a sample rate of 44100 the starter's
                    // record spans 4 to 13 seconds and the other's 13 to 22, because integer
                    // division truncates.
                    int half = finalEventTime + ((chorusTime - finalEventTime)/2);
                    string textValue = "ROUND_END";
                    TextPayload payload = new TextPayload { TextVal = textValue };
                    KoreographyEvent newEvent = new KoreographyEvent { StartSample = half, EndSample = half, Payload = payload};
                    track.AddEvent(newEvent);

                    RoundData p = new RoundData();
                    // The first half before a chorus belongs to whichever character starts, and
                    // the second half to the other.
                    p.pid = playerStarts ? playerCharacter.pid : opponentCharacter.pid;
                    p.startTime = finalEventTime / sampleRate;
                    p.endTime = half/sampleRate;
                    roundData.Add(p);

                    RoundData o = new RoundData();
                    o.pid = playerStarts ? opponentCharacter.pid : playerCharacter.pid;
                    o.startTime = half/sampleRate;
                    o.endTime = chorusTime/sampleRate;
                    roundData.Add(o);

                    Debug.Log("Add round end event at " + half.ToString());
                } 
                else if (events[i].GetTextValue() == "CHORUS_END" || events[i].GetTextValue() == "CHORUS2_END")
                {
                    // Both CHORUS_END and CHORUS2_END reopen the round window 176400 samples after
                    // the chorus ends.
                    finalEventTime = events[i].StartSample + 44100 * 4;

                    RoundData p = new RoundData();
                    // Chorus records carry no pid; they cover from the last CHORUS_BEGIN to the
                    // reopened window start.
                    p.isChorus = true;
                    p.startTime = chorusTime / sampleRate;
                    p.endTime = (events[i].StartSample + 44100 * 4) / sampleRate;
                    roundData.Add(p);
                }
                else if (events[i].GetTextValue() == "END")
                {
                    endGameTime = events[i].StartSample;
                }
            }

            // This also runs when the track has choruses but the chorus game is switched off, in
            // which case the evenly spaced round ends are added on top of the chorus midpoints.
            if (!addedChorus || !GameData.Get.DoChorusGame)
            {
                // The span from the window start to END is cut into four equal parts and three
                // ROUND_END events go at the quarter points. Example: start 176400 and END
                // 4,176,400 give newRange 1,000,000, with events at 1,176,400, 2,176,400 and
                // 3,176,400.
                int newRange = (endGameTime - finalEventTime) / 4;
                for (int i = 1; i < 4; i++)
                {
                    int value = finalEventTime + newRange * i;
                    string textValue = "ROUND_END";
                    TextPayload payload = new TextPayload { TextVal = textValue };
                    KoreographyEvent newEvent = new KoreographyEvent { StartSample = value, EndSample = value, Payload = payload};
                    track.AddEvent(newEvent);

                    RoundData p = new RoundData();
                    // Even-numbered segments go to the starting character and odd ones to the
                    // other, so segment 1 here belongs to the second dancer.
                    if (i % 2 == 0)
                    {
                        p.pid = playerStarts ? playerCharacter.pid : opponentCharacter.pid;
                    }
                    else
                    {
                        p.pid = playerStarts ? opponentCharacter.pid : playerCharacter.pid;
                    }
                    p.startTime = value/sampleRate;
                    p.endTime = (value + newRange)/sampleRate;
                    roundData.Add(p);

                    Debug.Log("[NO CHORUS] Add round end event at " + value.ToString());
                }
            }

            if (beatMeter)
            {
                beatMeter.songProgress.SetRoundData(roundData);
            }
        }

        //=========================================================================================

        private void DanceModeInitialized()
        {
            // The camera starts fully at 0 and PlayIntro moves it to 1 in four beat-long steps.
            battleCamera.PositionSlider = 0f;

            // The handler is attached before the randomizer is activated, so even a choice made
            // during activation reaches StartingCharacterDetermined.
            randomizer.OnStartingCharacterChosen += StartingCharacterDetermined;
            randomizer.gameObject.SetActive(true);

            if (chorusGame)
            {
                chorusGame.Initialize(new Character[2] {playerCharacter, opponentCharacter}, GameState.Get.current.routine.chorusData);
            }

            // The second argument marks the opponent side; CharacterExit passes the same flag to
            // LerpLocationTint.
            SetLocationTint(playerCharacter, false);
            SetLocationTint(opponentCharacter, true);
        }

        private void StartingCharacterDetermined(bool isPlayer)
        {
            // A one-shot handler: it detaches itself so a later choice cannot rebuild the rounds
            // mid-song.
            randomizer.OnStartingCharacterChosen -= StartingCharacterDetermined;
            playerStarts = isPlayer;

            // playerStarts must be set before this call, because UpdateRoundDisplay assigns pids
            // by it.
            UpdateRoundDisplay();
            StartDance();
        }

        //=========================================================================================

        protected override void StartDance()
        {
            Debug.Log("Start Dance");
            base.StartDance();

            startScreen.gameObject.SetActive(false);

            if (battleBar != null) { battleBar.gameObject.SetActive(false); }

            // Only characters that currently have a controller get the standing pose; the player's
            // controller was cleared in Initialize.
            if (playerCharacter.commandController != null) { playerCharacter.commandController.SendInterruptCommand(playerCharacter.controlMap.standing); }
            if (opponentCharacter.commandController != null) { opponentCharacter.commandController.SendInterruptCommand(opponentCharacter.controlMap.standing); }
        }

        /// <summary>
        /// The win level is ignored; any cheat end goes through the normal EndDance path.
        /// </summary>
        private void OnCheatEndDance(int winLevel)
        {
            EndDance();
        }

        protected override void EndDance()
        {
            allowPause = false;
            // EndDance can be reached from the song end, the round clock or the cheat. Detaching
            // the clock first stops it from calling EndDance a second time.
            if (battleBar != null) { battleBar.OnRoundTimeUp -= EndDance; }

            Debug.Log("FloorBattle End Dance");
            base.EndDance();

            // Scoring is turned off before the exit animation so the final moves are not counted.
            playerCharacter.scoring.keepingScore = false;
            opponentCharacter.scoring.keepingScore = false;

            StartCoroutine(PlayEndDance());
        }

        protected override void Restart()
        {
            Debug.Log("FloorBattle Reset");
            base.Restart();

            // Controllers are unloaded and callbacks removed before Initialize subscribes them
            // again, which avoids duplicate fall handlers after a restart.
            playerCharacter.UnloadController();
            opponentCharacter.UnloadController();

            UnregisterCallbacks();

            Initialize();
        }

        //====================================================================

        private void SongStarted()
        {
            startScreen.title.gameObject.SetActive(false);
            startScreen.title.text = "\"" + GameState.Get.current.routine.routineName + "\"";

            // The clock is stopped and restarted with the track length, so a restart does not keep
            // an old countdown. Its time-up ends the whole dance, not just a round.
            if (battleBar != null) { battleBar.gameObject.SetActive(true); battleBar.StopRoundClock(); battleBar.StartRoundClock(locationConfig.trackLength); battleBar.OnRoundTimeUp += EndDance; }

            // The dancer chosen here is the one PlayIntro's first StartRound brings on.
            if (playerStarts)
            {
                dancingCharacter = playerCharacter;
                sidelineCharacter = opponentCharacter;
            }
            else
            {
                dancingCharacter = opponentCharacter;
                sidelineCharacter = playerCharacter;
            }

            StartCoroutine(PlayIntro());
        }

        private void RoundEndTrigger()
        {
            Debug.Log("Round end trigger.");
            RoundEnd();
        }

        private void ChorusBegan()
        {
            // Every chorus handler is gated on this setting, so with the chorus game off the
            // rounds simply continue.
            if (!GameData.Get.DoChorusGame) { return; }

            StartCoroutine(introCountdown.CountdownRoutine(COUNTDOWN_TO_START, GlobalSystem.Instance.metronome.TimePerBeat));

            // Passing false runs the normal exit and role swap but does not start a new round;
            // ChorusEnded starts the next one instead.
            RoundEnd(false);

            if (moveDisplay) { moveDisplay.gameObject.SetActive(false); }
            if (beatMeter) { beatMeter.gameObject.SetActive(false); }
            if (meterDisplayControl) { meterDisplayControl.gameObject.SetActive(false); }
            if (playerBurnController) { playerBurnController.SetState(BurnController.BurnMeterState.INACTIVE); }
            if (opponentBurnController) { opponentBurnController.SetState(BurnController.BurnMeterState.INACTIVE); }

            // The wait runs alongside PlayRoundEnd, which may swap the two role fields at any
            // point. Both characters get identical treatment, so it does not matter which field
            // holds which. Scoring is paused around each controller switch so the forced top rock
            // and hold are not scored, then restored to its earlier value.
            Waiters.Wait(4 * GlobalSystem.Instance.metronome.TimePerBeat).Then(() =>
                {
                    bool keepScoring = dancingCharacter.scoring.keepingScore;
                    dancingCharacter.scoring.keepingScore = false;
                    SidelineController spc1 = dancingCharacter.LoadSidelineController() as SidelineController;
                    spc1.mode = SidelineController.SidelineMode.BATTLE_ROCK;
                    spc1.SendInterruptCommand(dancingCharacter.controlMap.defaultTopRock);
                    spc1.SendHoldCommand(true, false);
                    dancingCharacter.scoring.keepingScore = keepScoring;

                    keepScoring = sidelineCharacter.scoring.keepingScore;
                    sidelineCharacter.scoring.keepingScore = false;
                    SidelineController spc2 = sidelineCharacter.LoadSidelineController() as SidelineController;
                    spc2.mode = SidelineController.SidelineMode.BATTLE_ROCK;
                    spc2.SendInterruptCommand(sidelineCharacter.controlMap.defaultTopRock);
                    spc2.SendHoldCommand(true, false);
                    sidelineCharacter.scoring.keepingScore = keepScoring;
                }
            );

            if (chorusGame)
            {
                chorusGame.Begin();
            }
        }

        private void ChorusEnded(bool resumeDancing)
        {
            if (!GameData.Get.DoChorusGame) { return; }

            if (chorusGame)
            {
                chorusGame.Finish();
            }

            // These casts assume the sideline controllers loaded four beats into ChorusBegan are
            // still in place.
            SidelineController spc1 = dancingCharacter.commandController as SidelineController;
            spc1.mode = SidelineController.SidelineMode.BUTTON_TAUNTS;

            SidelineController spc2 = sidelineCharacter.commandController as SidelineController;
            spc2.mode = SidelineController.SidelineMode.BUTTON_TAUNTS;

            // After seven beats the UI returns and StartRound brings on the current
            // dancingCharacter. That is the character swapped in by the round end at chorus start,
            // so the one who danced before the chorus sits out next.
            if (resumeDancing)
            {
                Waiters.Wait(7 * GlobalSystem.Instance.metronome.TimePerBeat).Then(() =>
                            {
                                if (moveDisplay) { moveDisplay.gameObject.SetActive(true); }
                                if (beatMeter) { beatMeter.gameObject.SetActive(true); }
                                if (meterDisplayControl) { meterDisplayControl.gameObject.SetActive(true); }
                    
                                StartRound();
                            }
                        );
            }
        }

        private void HandleChorusData(string chorusData)
        {
            if (!GameData.Get.DoChorusGame) { return; }
        }

        //====================================================================

        private void OnFall(Character c)
        {
            // The recover handler is attached per fall and removes itself in OnRecover, so each
            // fall gets one response.
            Debug.Log("Fall detected on " + c.id);
            c.OnRecover += OnRecover;
        }

        private void OnRecover(Character c)
        {
            c.OnRecover -= OnRecover;

            if (endRoundOnFall)
            {
                RoundEnd();
            }
        }

        //====================================================================

        private void StartRound()
        {
            // Round start and end run as coroutines on this component, so they can wait for the
            // entry and exit animations.
            StartCoroutine(PlayStartRound());
        }

        private void RoundEnd(bool startNextRound = true)
        {
            StartCoroutine(PlayRoundEnd(startNextRound));
        }

        //====================================================================

        private IEnumerator PlayIntro()
        {
            float beatDuration = GlobalSystem.Instance.metronome.TimePerBeat;

            // The countdown runs in parallel while the loop below moves the camera in; the loop
            // lasts four beats.
            StartCoroutine(introCountdown.CountdownRoutine(COUNTDOWN_TO_START, GlobalSystem.Instance.metronome.TimePerBeat));

            if (beatMeter != null) { beatMeter.gameObject.SetActive(true); beatMeter.SetBeatMeterMode(BeatMeter.BeatMeterMode.COUNTDOWN); }

            for (int i = 0; i < 4; i++)
            {
                // The slider steps through 0.25, 0.5, 0.75 and 1, one step per beat.
                battleCamera.PositionSlider = (i + 1f) / 4f;
                yield return new WaitForSeconds(beatDuration);
            }

            if (beatMeter != null) { beatMeter.SetBeatMeterMode(BeatMeter.BeatMeterMode.DANCE); }
            // Player input is unmuted only after the countdown, and the first round starts right
            // after.
            playerCharacter.muteInput = false;
            startScreen.gameObject.SetActive(false);
            if (scoreDisplay) { scoreDisplay.gameObject.SetActive(true); }

            StartRound();
        }

        private IEnumerator PlayStartRound()
        {
            // The round start is announced before the entry animation, with the incoming dancer's
            // pid.
            Dispatch_OnRoundStart(dancingCharacter.pid);

            // The move display stays hidden while the dancer enters; it is re-initialised for the
            // new dancer now but shown again elsewhere.
            if (moveDisplay) { moveDisplay.gameObject.SetActive(false); moveDisplay.Initialize(dancingCharacter); }
            yield return StartCoroutine(PlayDancerEnter());

            dancingCharacter.SetLayer(LayerMask.NameToLayer("Character"));
            sidelineCharacter.SetLayer(LayerMask.NameToLayer("CharacterOnSideline"));

            // The character not dancing gets the sideline controller, and the crowd request
            // display on that side is shown.
            if (dancingCharacter == playerCharacter)
            {
                opponentCharacter.LoadSidelineController();
                if (crowdRequests)
                {
                    crowdRequests.leftCrowdRequestDisplay.gameObject.SetActive(true);
                }
            }
            else
            {
                playerCharacter.LoadSidelineController();
                if (crowdRequests)
                {
                    crowdRequests.rightCrowdRequestDisplay.gameObject.SetActive(true);
                }
            }

            if (flowDisplay) { flowDisplay.Initialize(dancingCharacter); }

            if (beatMeter) { beatMeter.gameObject.SetActive(false); beatMeter.Initialize(dancingCharacter); beatMeter.ShowPlayerIcon(); beatMeter.gameObject.SetActive(true); }

            // Scoring is enabled for both characters only once the dancer is fully on stage and
            // the HUD is bound to it.
            playerCharacter.scoring.keepingScore = true;
            opponentCharacter.scoring.keepingScore = true;

            round++;
        }

        private IEnumerator PlayDancerEnter()
        {
            // The base controller drives the scripted entry; the dance controller is loaded only
            // after CharacterEnter finishes.
            dancingCharacter.LoadBaseController();
            LerpCenterTint(dancingCharacter, false);

            yield return StartCoroutine(CharacterEnter(dancingCharacter));

            dancingCharacter.LoadDanceController();
            // When the dancer is the single-player opponent, its OpponentController is told about
            // the player waiting on the sideline.
            if (dancingCharacter.opponent && dancingCharacter.pid == PlayerId.SINGLE)
            {
                (dancingCharacter.commandController as OpponentController).RegisterSidelineCharacter(playerCharacter);
            }
        }

        private IEnumerator PlayRoundEnd(bool startNextRound = true)
        {
            // The round end is dispatched with the pid of the character leaving, before roles
            // swap.
            Dispatch_OnRoundEnd(dancingCharacter.pid);

            // BurnRoutine reads the role fields live, so a burn still in flight is cancelled
            // before the swap below can point it at the wrong character.
            StopBurnRoutine();

            dancingCharacter.LoadBaseController();
            sidelineCharacter.LoadBaseController();

            yield return StartCoroutine(CharacterExit(dancingCharacter));

            if (dancingCharacter == playerCharacter)
            {
                dancingCharacter = opponentCharacter;
                sidelineCharacter = playerCharacter;
                Debug.Log("**Switch to opponent");
            }
            else
            {
                dancingCharacter = playerCharacter;
                sidelineCharacter = opponentCharacter;
                Debug.Log("**Switch to player");
            }

            if (crowdRequests)
            {
                crowdRequests.leftCrowdRequestDisplay.gameObject.SetActive(false);
                crowdRequests.rightCrowdRequestDisplay.gameObject.SetActive(false);
            }

            // Chorus starts pass false here, so the roles are swapped but no one comes on.
            if (startNextRound)
            {
                StartRound();
            }
        }

        private IEnumerator PlayEndDance()
        {
            // Only the current dancer needs an exit; the sideline character is already at its
            // marker.
            dancingCharacter.LoadBaseController();
        
            yield return StartCoroutine(CharacterExit(dancingCharacter));

            playerCharacter.RaiseResetToIdle();
            opponentCharacter.RaiseResetToIdle();

            playerCharacter.LoadBaseController();
            opponentCharacter.LoadBaseController();

            // Whoever has the higher total score plays controlMap.what while the other stands; a
            // tie takes the else branch, giving the opponent that sequence.
            if (playerCharacter.scoring.GetTotalScore() > opponentCharacter.scoring.GetTotalScore())
            {
                playerCharacter.commandController.SendInterruptCommand(playerCharacter.controlMap.what);
                opponentCharacter.commandController.SendInterruptCommand(opponentCharacter.controlMap.standing);
            }
            else
            {
                playerCharacter.commandController.SendInterruptCommand(playerCharacter.controlMap.standing);
                opponentCharacter.commandController.SendInterruptCommand(opponentCharacter.controlMap.what);
            }

            // Metrics are processed before the stats are handed to the results dialog.
            playerCharacter.scoring.ProcessFMetrics();
            opponentCharacter.scoring.ProcessFMetrics();

            resultsDialog.SetStatistics(playerCharacter.stats, opponentCharacter.stats);
            resultsDialog.gameObject.SetActive(true);

            yield return new WaitForEndOfFrame();
        }


        /// <summary>
        /// Jumps the character onto the battle marker. Scoring is paused for the animation and
        /// restored to its previous value. Each wait yields one frame at a time until the
        /// character's current sequence matches, and the move tween takes 0.5 seconds with an
        /// OutQuad ease.
        /// </summary>
        IEnumerator CharacterEnter(Character c)
        {
            bool wasKeepingScore = c.scoring.keepingScore;
            c.scoring.keepingScore = false;

            c.JumpinOnBeat(c.controlMap.ready);
        
            // Enter stage
            while (c.currentSequence != c.controlMap.jumpin) 
            { 
                yield return null; 
            }

            yield return c.transform.DOLocalMove(c.battlePosition, 0.5f).SetEase(Ease.OutQuad).WaitForCompletion();
            while (c.currentSequence != c.startingMove) 
            { 
                yield return null; 
            }

            // Effects and sound are switched on only once the character has reached its starting
            // move.
            c.vfx.gameObject.SetActive(true);
            c.sfx.gameObject.SetActive(true);

            c.scoring.keepingScore = wasKeepingScore;
        }

        /// <summary>
        /// Brings the character back to its StartingPosition through top rock and jumpin, then
        /// plays sequenceAfter, or standing when none is given. Scoring is paused throughout and
        /// restored at the end.
        /// </summary>
        IEnumerator CharacterExit(Character c, Sequence sequenceAfter = null)
        {
            bool wasKeepingScore = c.scoring.keepingScore;
            c.scoring.keepingScore = false;

            c.vfx.gameObject.SetActive(false);
            c.sfx.gameObject.SetActive(false);

            // An idle character is interrupted straight into top rock; otherwise top rock is
            // queued as a move, letting the current move finish.
            if (c.currentSequence.subCategory == SubCategory.IDLE)
            {
                c.commandController.SendInterruptCommand(c.controlMap.defaultTopRock);
            }
            else
            {
                c.commandController.SendMoveCommand(c.controlMap.defaultTopRock);
            }

            float startTime = Time.time;
            float timeout = 1.5f;
        
            // This waits by sequence name for up to 1.5 seconds. On timeout it forces the
            // interrupt and continues without waiting for the switch.
            while (c.currentSequence.name != c.controlMap.defaultTopRock.name)
            {
                if (Time.time - startTime > timeout)
                {
                    Debug.LogWarning("Timed out on transition to default move, using interrupt");
                    c.commandController.SendInterruptCommand(c.controlMap.defaultTopRock);
                    break;
                }

                yield return null;
            }

            c.commandController.SendInterruptCommand(c.controlMap.jumpin);

            c.ExitStage();

            // Exit stage
            bool isOpponent = c == opponentCharacter;
            // The side tint is lerped back while the character jumps out.
            LerpLocationTint(c, isOpponent);
            while (c.currentSequence.name != c.controlMap.jumpin.name) 
            {
                yield return null; 
            }

            yield return c.transform.DOLocalMove(c.StartingPosition, 0.5f).SetEase(Ease.OutQuad).WaitForCompletion();

            if (sequenceAfter)
            {
                c.commandController.SendInterruptCommand(sequenceAfter);
            }
            else
            {
                c.commandController.SendInterruptCommand(c.controlMap.standing);
            }

            c.scoring.keepingScore = wasKeepingScore;
        }

        private void OnBurnTriggered(MoveCategory cat)
        {
            // Starts a burn flight with the required move category; roles are read from the
            // current dancer and sideline.
            burnCoroutine = StartCoroutine(BurnRoutine(cat));
        }

        /// <summary>
        /// Called at every round end; it removes the projectile and cancels the flight, so no hit
        /// or block result fires.
        /// </summary>
        private void StopBurnRoutine()
        {
            if (burnAnim != null)
            {
                Destroy(burnAnim.gameObject);
            }

            if (burnCoroutine != null)
            {
                StopCoroutine(burnCoroutine);
                burnCoroutine = null;
            }
        }

        private IEnumerator BurnRoutine(MoveCategory cat)
        {
            // Both durations are given in beats in GameData and converted to seconds with the
            // metronome.
            float burnTravelDuration = GameData.Get.burnTravelDuration * GlobalSystem.Instance.metronome.TimePerBeat;
            float burnBurstDuration = GameData.Get.burnBurstDuration * GlobalSystem.Instance.metronome.TimePerBeat;

            // The start point is fixed high above the sideline's side; the x sign flips with which
            // side the player is on.
            Vector3 sidelineHighPos = (sidelineCharacter == playerCharacter) ? new Vector3(-2.66f, 1.85f, 0f) : new Vector3(2.66f, 1.85f, 0f);
            Vector3 sidelineGroundPos = sidelineCharacter.groundSpawnLocation.transform.position;
            Vector3 dancerGroundPos = dancingCharacter.groundSpawnLocation.transform.position;

            Vector3 midtravelPos = (dancerGroundPos + sidelineHighPos)/2f;

            burnAnim = Instantiate<HierarchyStateMachine>(burnAnimPrefab, sidelineHighPos, Quaternion.identity);
            Transform rotationPivot = burnAnim.transform.GetChild(0);

            // The sprite is mirrored when it starts from the player's side, so it faces the
            // dancer.
            if (sidelineCharacter == playerCharacter)
            {
                burnAnim.transform.localScale = new Vector3(-1f, 1f, 1f);
            }

            rotationPivot.localEulerAngles = new Vector3(0f, 0f, 45f);
            burnAnim.SetState("Travel");
            float t = 0;
            // Phase one eases in from the high start to the midpoint. The loop stops before t
            // reaches the duration, so the position is snapped to the midpoint afterwards.
            while (t < burnTravelDuration)
            {
                burnAnim.transform.position = Vector3.Lerp(sidelineHighPos, midtravelPos, Easing.EaseIn(t/burnTravelDuration, EaseType.Quad));
                t += Time.deltaTime;
                yield return null;
            }

            bool shieldBlocked = false;
            // The shield is checked only once, when the projectile reaches the midpoint, so a
            // shield raised later in the flight has no effect.
            if (dancingCharacter.shieldActive)
            {               
                // Dancer has a current shield
                shieldBlocked = true;
            }

            burnAnim.transform.position = midtravelPos;

            if (shieldBlocked)
            {
                AudioManager.Get.PlaySoundEffect("FK_SFX_A18_BURN_SHIELD_BLOCKED");

                rotationPivot.localEulerAngles = new Vector3(0f, 0f, 45f);
                // The sprite is flipped again so the deflected projectile faces back toward the
                // thrower.
                burnAnim.transform.localScale = new Vector3(-burnAnim.transform.localScale.x, 1f, 1f);

                t = 0f;
                while (t < burnTravelDuration)
                {
                    burnAnim.transform.position = Vector3.Lerp(midtravelPos, sidelineGroundPos, t/burnTravelDuration);
                    t += Time.deltaTime;
                    yield return null;
                }

                burnAnim.transform.position = sidelineGroundPos;
                rotationPivot.localEulerAngles = Vector3.zero;
                burnAnim.SetState("Burst");

                // A blocked burn counts as a failure for the thrower, who is also sent the fall
                // command.
                sidelineCharacter.RaiseBurnFailure();
                dancingCharacter.RaiseBurnBlocked();
                sidelineCharacter.commandController.SendFallCommand(sidelineCharacter.controlMap.fall);

                yield return new WaitForSeconds(burnBurstDuration);

            }
            else
            {
                t = 0f;
                // SHIELD DIDN'T BLOCK
                while (t < burnTravelDuration)
                {
                    burnAnim.transform.position = Vector3.Lerp(midtravelPos, dancerGroundPos, t/burnTravelDuration);
                    t += Time.deltaTime;
                    yield return null;
                }

                burnAnim.transform.position = dancerGroundPos;

                // A category of NONE always hits. Any other category hits only if the dancer's
                // current move has that category.
                if (cat == MoveCategory.NONE || dancingCharacter.currentSequence.category == cat)
                {
                    Debug.LogWarning("<color=red>BURN!!!</color>");
                    AudioManager.Get.PlaySoundEffect("FK_SFX_A15_BURN_IMPACT");

                    rotationPivot.localEulerAngles = Vector3.zero;
                    burnAnim.SetState("Burst");
                    dancingCharacter.RaiseBurnHit();
                    dancingCharacter.commandController.SendFallCommand(dancingCharacter.controlMap.fall);
                    sidelineCharacter.RaiseBurnSuccess();
                    yield return new WaitForSeconds(burnBurstDuration);
                }
                else 
                {
                    // On a miss the projectile flies past the dancer to a point mirrored at the
                    // same height. Example: a start x of -2.66 and a dancer at x 0 give a final x
                    // of -2.66 + 2 * 2.66 = 2.66.
                    Vector3 finalPos = sidelineHighPos + new Vector3((dancerGroundPos.x - sidelineHighPos.x)*2f, 0f, 0f);
                    SpriteRenderer sr = burnAnim.GetCurrentState().GetComponent<SpriteRenderer>();

                    rotationPivot.localEulerAngles = new Vector3(0f, 0f, -45f);
                    t = 0f;
                    while (t < burnTravelDuration)
                    {
                        burnAnim.transform.position = Vector3.Lerp(dancerGroundPos, finalPos, Easing.EaseOut(t/burnTravelDuration, EaseType.Quad));
                        // Alpha fades linearly from 1 to 0 over the miss flight.
                        sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 1f - t/burnTravelDuration);
                        t += Time.deltaTime;
                        yield return null;
                    }

                    sidelineCharacter.RaiseBurnFailure();
                    dancingCharacter.RaiseBurnAvoided();
                }
            }

            // Both fields are cleared once the flight ends normally, so StopBurnRoutine has
            // nothing left to cancel.
            Destroy(burnAnim.gameObject);
            burnAnim = null;
            burnCoroutine = null;
        }
    }
}
