/*
 * Lets the player either record a routine by tapping grid cells during the song, or replay a
 * stored routine's track as timed on-screen targets. Start hides the scrubber, grid and scrollbar,
 * creates a target factory and calls Initialize, which fills the routine dropdown and wires the
 * record and playback buttons. Either button sets mode and calls StartDance, whose intro coroutine
 * counts four beats and then subscribes that mode's one-shot song-start handler. Recording turns
 * each dance-controller input into a TouchTargetPayload event on the track. Playback spawns
 * targets in Update around each event's sample and keeps the scrollbar in step with the audio.
 * EndDance resets the character and turns the start button into Restart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using SonicBloom.Koreo;
using SonicBloom.Koreo.Players;
using Galrarex;

namespace com.galrarex 
{
	public class RecordDance : Dance
	{
		public Button startButton;
		public Button playbackButton;
		public Dropdown routineSelect;
		public Scrollbar scrollbar;

		/// <summary>
		/// Set by StartRecord or StartPlayback and read at the end of PlayIntro to choose which
		/// song-start handler to subscribe.
		/// </summary>
		private RecordMode mode;
		private ScrubTrackWidget scrubber;
		private FullScreenGrid grid;

		private Koreography koreography;
		private KoreographyTrack track;
		/// <summary>
		/// Half-width, in beats, of the window around each event in which Update spawns its target;
		/// Initialize converts it to samples.
		/// </summary>
		private float introInBeats = 1.5f;
		private AudioSource activeSource;
		private RhythmTargetFactory targetFactory;
		private List<KoreographyEvent> events;
		/// <summary>
		/// Maps an index into events to its spawned target; a key holding null marks an event whose
		/// target the factory has not produced yet.
		/// </summary>
		private Dictionary<int, RhythmTarget> activeEvents;
		private int introInSamples;
		/// <summary>
		/// Set by OnStartPlayback and cleared by EndDance; Update does nothing while it is false.
		/// </summary>
		private bool playbackStarted;
		/// <summary>
		/// True while the player drags the scrollbar, so Update stops overwriting the value with
		/// the playback position.
		/// </summary>
		private bool scrollbarPointerDown;
		public GameObject targetContainer;

		//record
		private TimedSequence<Vector2> timedTaps = new TimedSequence<Vector2>();
		/// <summary>
		/// Centimetre distance above which two consecutive taps are recorded as X2TapSame instead
		/// of Tap.
		/// </summary>
		private float alternatingDistThreshold = 1.5f;
		/// <summary>
		/// Last grid cell reported by a RecordPositionButton press; every recorded action uses this
		/// cell rather than the input's own vector.
		/// </summary>
		private Vector2 currentHitZone;
		private DanceController danceController;

		public override void Start() {
			base.Start();
			scrollbar.gameObject.SetActive(false);
			scrubber = FindObjectOfType<ScrubTrackWidget>();
			scrubber.Show(false);
			scrubber.gameObject.SetActive(false);
			grid = FindObjectOfType<FullScreenGrid>();
			grid.gameObject.SetActive(false);

			activeSource = AudioManager.Get.GetActiveAudioSourceFromDancePlaylist();
			targetFactory = gameObject.AddComponent<RhythmTargetFactory>();
			targetFactory.Initialize(targetCanvas);
			activeEvents = new Dictionary<int, RhythmTarget>();

			Initialize();
		}

		protected override void Initialize() {
			if(playerCharacter) playerCharacter.muteInput = true;

			//check if current animation is playing
			if(playerCharacter)
				if(playerCharacter.currentSequence != null)
					playerCharacter.animationController.PlayPauseRenderer(true, false);

			// When no Koreography is loaded, location audio is enabled before the Koreography at
			// index 0 is read below.
			if(Koreographer.Instance.GetNumLoadedKoreography() == 0) {
				AudioManager.Get.SetLocationAudio(true);
			}

			koreography = Koreographer.Instance.GetKoreographyAtIndex(0);
			// Beats to samples at a fixed 120 BPM: 1.5 / 120 * 60 = 0.75 s, which at a 44100 Hz
			// sample rate gives 33075 samples.
			introInSamples = (int)(introInBeats / 120f * 60 * koreography.SampleRate);

			//setup playback panel
			locationConfig = GameData.Get.GetLocationConfig(GameState.Get.currentLevelPlayConfig.locationId);
			// Option i of the dropdown matches locationConfig.routines[i], which OnRoutineSelect
			// relies on when it indexes the list.
			routineSelect.ClearOptions();
			List<string> routineStrings = new List<string>();
			foreach(RoutineConfig config in locationConfig.routines) {
				routineStrings.Add(config.routineName);
			}
			routineSelect.AddOptions(routineStrings);

			CharacterConfig config2 = GameData.Get.GetCharacterConfig(CharacterId.SCRIBBLES);
			playerCharacter.colorSprite.sprite = config2.fullsizeSprite;
			playerCharacter.shadowSprite.sprite = config2.fullsizeSprite;

			startButton.GetComponentInChildren<Text>().text = "● RECORD";
			startButton.onClick.AddListener(StartRecord);
			playbackButton.onClick.AddListener(StartPlayback);
			routineSelect.onValueChanged.AddListener(OnRoutineSelect);

			// A static event, so RemoveListeners detaches it when a dance ends or this object is
			// destroyed.
			RecordPositionButton.OnPress += OnPress;

			startButton.gameObject.SetActive(true);
			playbackButton.gameObject.SetActive(true);
			routineSelect.gameObject.SetActive(true);

			LoadCharacterData();
			// As every dance mode does, so the character's scoring has statistics to keep and reset.
			playerCharacter.LoadStatistics("FreestyleStatistics");
		}

		protected override void OnEnable() {
			Debug.Log("OnEnable (Record Dance)");
			Dance.OnSongEnded += EndDance;
			// The base registers the Meta track, whose START and END cues drive recording and playback.
			base.OnEnable();
		}

		protected override void OnDisable() {
			Debug.Log("OnDisable (Record Dance)");
			Dance.OnSongEnded -= EndDance;
			base.OnDisable();
		}

		void Update() {
			// Only runs in playback mode, after the song has started.
			if(!playbackStarted) return;

			if(!scrollbarPointerDown) {
				// Normalised playback position: 30 s into a 120 s clip sets the scrollbar to 0.25.
				float f = activeSource.time / activeSource.clip.length;
				scrollbar.value = f;
			}

			int currentSample = activeSource.timeSamples;
			for(int t = 0; t < events.Count; t++) {
				int sample = events[t].StartSample;
				// An event with a touch payload is live while the current sample lies strictly
				// within introInSamples of its StartSample; with a margin of 33075, an event at
				// sample 100000 is live from 66926 to 133074.
				if(events[t].HasTouchTargetPayload() && sample-introInSamples < currentSample && currentSample < sample+introInSamples) {
					//check if the active target has been set yet
					if(!activeEvents.ContainsKey(t)) {
						activeEvents.Add(t, null);
					}

					if(activeEvents.ContainsKey(t) && activeEvents[t] == null) {
						RhythmTarget target = targetFactory.MakeRhythmTarget(events[t]);
						if(target != null) {
							target.PlayIntro();
							target.ShowDebugText(sample);
							target.transform.SetParent(targetContainer.transform);
							activeEvents[t] = target;
						}
					}
				}
			}
		}

		/* Cleanup */

		protected override void OnDestroy() {
			RemoveListeners();

			// targetFactory was added as a component in Start, so it is destroyed together with
			// this mode.
			if(targetFactory != null) Destroy(targetFactory);

			base.OnDestroy();
		}

		void RemoveListeners() {
			startButton.onClick.RemoveListener(StartRecord);
			// Removing a listener that was never added has no effect, so both possible
			// start-button handlers are cleared.
			startButton.onClick.RemoveListener(Restart);
			playbackButton.onClick.RemoveListener(StartPlayback);
			routineSelect.onValueChanged.RemoveListener(OnRoutineSelect);
			if(danceController) danceController.OnInputRecieved -= ProcessInput;

			RecordPositionButton.OnPress -= OnPress;
			// OnStartRecording unsubscribes itself when it runs; this covers a dance that ends or
			// is destroyed before the song starts.
			Dance.OnSongStarted -= OnStartRecording;
		}

		/// <summary>
		/// i is a dropdown index into locationConfig.routines; the chosen routine becomes current
		/// and its track and Koreography replace the fields used for recording and playback.
		/// </summary>
		void OnRoutineSelect(int i) {
			//choose routine to load
			GameState.Get.current.routine = locationConfig.routines[i];

			AudioManager.Get.SetLocationAudio(false);
			track = GameState.Get.current.routine.track;
			koreography = GameState.Get.current.routine.koreography;
		}

		void StartRecord() {
			mode = RecordMode.RECORD;
			grid.gameObject.SetActive(true);
			StartDance();
		}

		void StartPlayback() {
			mode = RecordMode.PLAYBACK;
			// track is set by OnRoutineSelect; with no routine chosen yet, the one shown in the
			// dropdown is loaded before playback starts.
			if(track == null) OnRoutineSelect(routineSelect.value);
			Debug.Log("Playing track "+track.EventID);
			// Snapshot of the track's events that Update scans each frame and OnScrollbarPointerUp
			// indexes by key.
			events = track.GetAllEvents();
			StartDance();
		}

		protected override void StartDance() {
			startButton.gameObject.SetActive(false);
			playbackButton.gameObject.SetActive(false);
			routineSelect.gameObject.SetActive(false);
			base.StartDance();

			playerCharacter.LoadDanceController();

			//start countdown with intro panel
			StartCoroutine(PlayIntro());
		}

		IEnumerator PlayIntro() {
			float timePerBeat = Singleton<GlobalSystem>.Instance.metronome.TimePerBeat;

			// Waits one frame after StartDance has loaded the dance controller before the
			// character jumps in.
			yield return null;

			playerCharacter.JumpinOnBeat(playerCharacter.controlMap.ready);
			playerCharacter.evaluateCommands = false;

			StartCoroutine(introCountdown.CountdownRoutine(COUNTDOWN_TO_START, timePerBeat));

			int beatCount = 4;
			// Four steps of 0.25, one per beat, add 1 in total to the camera slider.
			float positionDelta = 1f/(float)beatCount;
			while(beatCount > 0) {
				battleCamera.PositionSlider += positionDelta;
				beatCount--;
			  	yield return new WaitForSeconds(timePerBeat);
			}

			// Subscribed only after the countdown, so the handler for the chosen mode fires on the
			// next song start and then removes itself.
			if(mode == RecordMode.RECORD) {
				Dance.OnSongStarted += OnStartRecording;
			} else {
				Dance.OnSongStarted += OnStartPlayback;
			}

			Dispatch_OnRoundStart(playerCharacter.pid);
		}

		void OnStartRecording() {
			Debug.Log("Start Recording");

			Dance.OnSongStarted -= OnStartRecording;
			playerCharacter.muteInput = false;
			scrubber.gameObject.SetActive(true);

			activeSource = AudioManager.Get.GetActiveAudioSourceFromDancePlaylist();
			// From here, each input the character's dance controller reports goes to ProcessInput
			// until RemoveListeners detaches it.
			danceController = playerCharacter.commandController as DanceController;
			danceController.OnInputRecieved += ProcessInput;
		}

		/* Playback Dance */

		void OnStartPlayback() {
			Debug.Log("Start Playback");

			Dance.OnSongStarted -= OnStartPlayback;
			scrollbar.gameObject.SetActive(true);
			scrubber.gameObject.SetActive(true);
			scrubber.Show(true);
			activeSource = AudioManager.Get.GetActiveAudioSourceFromDancePlaylist();

			playbackStarted = true;
		}

		public void OnScrollbarPointerDown() {
			scrollbarPointerDown = true;
		}

		public void OnScrollbarPointerUp() {
			Debug.Log("Scroll moved "+scrollbar.value);

			//destroy all active targets
			for(int key = 0; key < events.Count; key++) {
				if(activeEvents.ContainsKey(key) && activeEvents[key] != null) {
					Destroy(activeEvents[key].gameObject);
				}
			}

			scrollbarPointerDown = false;
			// Scrollbar value back to seconds: 0.5 on a 200 s clip seeks to 100 s.
			float time = activeSource.clip.length * scrollbar.value;
			AudioManager.Get.GoToTime(time);
		}

		protected override void EndDance() {
			playbackStarted = false;

			playerCharacter.Reset();
       		playerCharacter.LoadBaseController();

       		// Detaches input recording and every button handler before the start button is rewired
       		// to Restart below.
       		RemoveListeners();

			startButton.GetComponentInChildren<Text>(true).text = "Restart";
			startButton.onClick.AddListener(Restart);
			startButton.gameObject.SetActive(true);
			scrollbar.gameObject.SetActive(false);
			scrubber.gameObject.SetActive(false);
			scrubber.Show(false);
			grid.gameObject.SetActive(false);
			base.EndDance();
		}
		
		/// <summary>
		/// Removes its own listener and rebuilds the panel through Initialize, which adds the
		/// record, playback and dropdown listeners again.
		/// </summary>
		protected override void Restart() {
			startButton.onClick.RemoveListener(Restart);
            Initialize();
        }

        /// <summary>
        /// Stores the pressed grid cell for the next recorded action.
        /// </summary>
        void OnPress(Vector2 v) {
        	currentHitZone = v;
        }

        void RecordAction(float time, Vector2 coord, TouchTargetPayload.TargetType type) {
        	Debug.Log("<color=red>Record: "+type+" at "+time+" "+coord+"</color>");
        	TouchTargetPayload payload = new TouchTargetPayload();
        	// Cell coordinates are truncated to ints, so (2.7, 1.2) becomes column 2, row 1.
        	payload.ColVal = (int)coord.x;
        	payload.RowVal = (int)coord.y;
        	payload.TargetTypeVal = type;
        	// Recorded onto the selected routine's track, at the press's sample, for playback.
        	track.AddEvent(new KoreographyEvent { StartSample = (int)(time * koreography.SampleRate), Payload = payload });
        }

        void ProcessInput(ControlType type, Vector2 v) {
			// The control type chooses the target type; any type not listed below records a plain
			// Tap.
			Debug.Log("Input recieved: "+activeSource.time+", "+type+", "+v);

			TouchTargetPayload.TargetType recordType = TouchTargetPayload.TargetType.Tap;

			switch(type) {
				case ControlType.PRIMARY:
				case ControlType.SECONDARY:
					// PRIMARY and SECONDARY inputs both go through tap classification.
					recordType = ProcessTap(v);
					break;
				case ControlType.FREEZE:
					recordType = ProcessFreeze(v);
					break;
				case ControlType.FLICK:
					recordType = ProcessFlick(v);
					break;
				default:
					break;
			}

			//save timestamp (and direction for semi) for input
			RecordAction(activeSource.time, currentHitZone, recordType);
		}

		TouchTargetPayload.TargetType ProcessTap(Vector2 v) {
			// The newest tap is compared with the one before it; with 100 dots per centimetre,
			// taps 200 pixels apart are 2 cm apart, above 1.5, so the tap is recorded as
			// X2TapSame.
			timedTaps.Add(v);

			if(timedTaps.Count > 1) {
				//compare distance to last tap in list
				float distance = Vector2.Distance(timedTaps[timedTaps.Count-1], timedTaps[timedTaps.Count-2]);

				//if distance is above a given theshold, it is an alternating tap
				if(distance/GestureRecognition.DotsPerCentimeter > alternatingDistThreshold) {
					return TouchTargetPayload.TargetType.X2TapSame;
				}

				return TouchTargetPayload.TargetType.Tap;
			}

			return TouchTargetPayload.TargetType.Tap;
		}

		TouchTargetPayload.TargetType ProcessFreeze(Vector2 v) {
        	TouchTargetPayload.TargetType type = TouchTargetPayload.TargetType.Tap;
        	// The four directions are distinct, so at most one of these checks matches; any other
        	// vector stays Tap.
        	if(v == Vector2.up) type = TouchTargetPayload.TargetType.FreezeUp;
			if(v == Vector2.down) type = TouchTargetPayload.TargetType.FreezeDown;
			if(v == Vector2.left) type = TouchTargetPayload.TargetType.FreezeLeft;
			if(v == Vector2.right) type = TouchTargetPayload.TargetType.FreezeRight;

        	return type;
        }

		TouchTargetPayload.TargetType ProcessFlick(Vector2 v) {
			TouchTargetPayload.TargetType type = TouchTargetPayload.TargetType.Tap;
        	// Rotation markers from InputBase are checked before the four directions; a vector
        	// matching none of them records Tap.
        	if(v == InputBase.clockwise) type = TouchTargetPayload.TargetType.CircularClockwise;
			else if(v == InputBase.counterClockwise) type = TouchTargetPayload.TargetType.CircularCounterClockwise;
			else if(v == Vector2.up) type = TouchTargetPayload.TargetType.FlickUp;
			else if(v == Vector2.down) type = TouchTargetPayload.TargetType.FlickDown;
			else if(v == Vector2.left) type = TouchTargetPayload.TargetType.FlickLeft;
			else if(v == Vector2.right) type = TouchTargetPayload.TargetType.FlickRight;

        	return type;
		}
	}
}
