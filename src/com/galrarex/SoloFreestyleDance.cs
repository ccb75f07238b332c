/*
 * Runs the solo freestyle mode of a Dance. It hooks the base class's lifecycle events on enable
 * and splits the song into dance and chorus rounds from the Meta track for the song progress bar.
 * A four-beat intro runs before the player gets control. Around each chorus it swaps between the
 * dance and sideline controllers. When the song ends, the final score (or a cheat level) becomes a
 * crown rank, rewards and a results dialog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using SonicBloom.Koreo;

namespace com.galrarex {

	/**
	 * Subclass of Dance for handling Solo-Freestyle mode
	**/
	public class SoloFreestyleDance : Dance {
		/// <summary>
		/// Found in Start and kept inactive until a chorus begins. It may be missing from the
		/// scene, so every use checks for it first.
		/// </summary>
		ChorusGame chorusGame;
		List<RoundData> roundData;
		int cheatLevel = -1;

        public SoloFreestyleDance() {}

		/// <summary>
		/// Every handler added here is removed in OnDisable, so a disabled mode stops reacting to
		/// song, chorus and cheat events.
		/// </summary>
		protected override void OnEnable() {
			OnInitialize += DanceModeInitialized;
			OnSongEnded += EndDance;
			OnSongStarted += SongStarted;
			OnChorusBegan += ChorusBegan;
			OnChorusEnded += ChorusEnded;
			OnChorusData += HandleChorusData;
            GlobalDebugging.OnCheatEndRound += OnCheatEndDance;
            base.OnEnable();
        }

		protected override void OnDisable() {
			OnInitialize -= DanceModeInitialized;
			OnSongEnded -= EndDance;
			OnSongStarted -= SongStarted;
			OnChorusBegan -= ChorusBegan;
			OnChorusEnded -= ChorusEnded;
			OnChorusData -= HandleChorusData;
            GlobalDebugging.OnCheatEndRound -= OnCheatEndDance;
            base.OnDisable();
		}

		public override void Start() {
			// Reset so that EndDance works out the rank from the score unless a cheat ends this
			// dance.
			cheatLevel = -1;
			chorusGame = GameObject.FindObjectOfType<ChorusGame>();
			if (chorusGame) {
				chorusGame.gameObject.SetActive(false);
			}
            base.Start();
		}

		/**
		 * Load everything critical for this game mode
		 */
		protected override void Initialize() {
			base.Initialize();
            playerCharacter.LoadStatistics("FreestyleStatistics");
			UpdateRoundDisplay();
			if (crowdRequests) {
				crowdRequests.InitializeCharacter(playerCharacter);
				crowdRequests.gameObject.SetActive(true);
			}
		}

		void UpdateRoundDisplay() {
			if (GameState.Get.current.routine == null || GameState.Get.current.routine.koreography == null)
				return;
			// The list is rebuilt from scratch on each call, and it gets entries only when the
			// Meta track holds chorus markers.
			roundData = new List<RoundData>();

			Koreography song = GameState.Get.current.routine.koreography;
			// need track info for metadata for chorus times
			KoreographyTrack koreographyTrack = song.GetTrackByID("Meta");
			var koreographyTrackEvents = koreographyTrack.GetAllEvents();

			int songSampleRate = song.SampleRate;
			int FOUR_BARS = 176400;

			int startTime = FOUR_BARS;	// start round after the countdown is complete.
			int midTime = 0;

			// Each CHORUS_BEGIN closes the dance round that began at startTime. Each CHORUS_END or
			// CHORUS2_END adds a chorus round that runs from the last begin to FOUR_BARS past the
			// end, and that point also becomes the next dance round's start. Times are whole
			// seconds from integer division: at an example rate of 48000, a begin at sample
			// 1000000 gives a round from 176400/48000 = 3 to 1000000/48000 = 20, both truncated.
			for (int i = 0; i<koreographyTrackEvents.Count; i++) {
				if (koreographyTrackEvents[i].GetTextValue() == "CHORUS_BEGIN") {
					midTime = koreographyTrackEvents[i].StartSample;
					RoundData rd = new RoundData ();
                    rd.pid = playerCharacter.pid;
                    rd.startTime = startTime / songSampleRate;
					rd.endTime = midTime / songSampleRate;
					roundData.Add (rd);	

				} else if (koreographyTrackEvents [i].GetTextValue () == "CHORUS_END" || koreographyTrackEvents [i].GetTextValue () == "CHORUS2_END") {
					startTime = koreographyTrackEvents [i].StartSample + FOUR_BARS; // start round after the countdown is complete.
					RoundData rd = new RoundData ();
					rd.isChorus = true;
					rd.startTime = midTime / songSampleRate;
					rd.endTime = (koreographyTrackEvents [i].StartSample + FOUR_BARS) / songSampleRate;
					roundData.Add (rd);
				}
			}

			// The progress bar only gets the round list when a beat meter is present.
			if (beatMeter)
				beatMeter.songProgress.SetRoundData (roundData);
		}

		/**
		 * Begin UI & input subsystems, then do intro countdown
		 */
		void DanceModeInitialized() {
            LerpCenterTint(playerCharacter, false);
			Debug.Log("Dance Mode Initialized, starting");
			StartDance();
		}

		protected override void StartDance() {
			base.StartDance();
			Debug.Log("Load dance controller");
			playerCharacter.LoadDanceController();
        }


        void SongStarted() {
			Debug.LogWarning("===== " + Time.time + ": Song Started");
			if (chorusGame) {
				// Only the single player character takes part in the chorus game here.
				chorusGame.Initialize(new Character[] { playerCharacter }, GameState.Get.current.routine.chorusData);
			}
			StartCoroutine(PlayIntro());
		}

		IEnumerator PlayIntro() {
			Debug.Log("Play freestyle intro");
			if (danceHelper)
				danceHelper.Initialize(playerCharacter);
			battleCamera.PositionSlider = 0.0f;
			Debug.Log("camera pos = " + battleCamera.PositionSlider);

			// The countdown runs as its own coroutine while the loop below pans the camera from 0
			// to 1 in quarter steps, waiting one beat after each step.
			StartCoroutine(introCountdown.CountdownRoutine(COUNTDOWN_TO_START, (Singleton<GlobalSystem>.Instance.metronome.TimePerBeat)));
			beatMeter.gameObject.SetActive(true);
			beatMeter.SetBeatMeterMode(BeatMeter.BeatMeterMode.COUNTDOWN);
			for (int i = 0; i < 4; ++i) {
				battleCamera.PositionSlider = (i + 1) / 4f;
				yield return new WaitForSeconds(Singleton<GlobalSystem>.Instance.metronome.TimePerBeat);
			}

			if (moveDisplay)
				moveDisplay.Initialize(playerCharacter);

			// Input is unmuted and scoring turned on only after the four-beat pan, and
			// evaluateCommands is switched off at the same point.
			playerCharacter.muteInput = false;
			playerCharacter.evaluateCommands = false;
            playerCharacter.commandController.SendInterruptCommand(playerCharacter.controlMap.ready);
			playerCharacter.scoring.keepingScore = true;
			beatMeter.SetBeatMeterMode(BeatMeter.BeatMeterMode.DANCE);

			if (scoreDisplay)
				scoreDisplay.gameObject.SetActive(true);
			if (flowDisplay)
				flowDisplay.Initialize(playerCharacter);

			Dispatch_OnRoundStart(playerCharacter.pid);
		}


		/**
		 * Chorus dance segment
		 */

		void ChorusBegan() {
			// Without the chorus game setting, none of the controller or display swaps below
			// happen and the round is not ended.
			if (!GameData.Get.DoChorusGame)
				return;

			StartCoroutine(introCountdown.CountdownRoutine(COUNTDOWN_TO_START, (Singleton<GlobalSystem>.Instance.metronome.TimePerBeat)));
            // A character in a FALL sequence is interrupted back to ready, and any other character
            // is sent the default top rock move.
            if (playerCharacter.currentSequence.subCategory == SubCategory.FALL)
            {
                playerCharacter.commandController.SendInterruptCommand(playerCharacter.controlMap.ready);
            }
            else
            {
                playerCharacter.commandController.SendMoveCommand(playerCharacter.controlMap.defaultTopRock,
                    ControlType.UNKNOWN);
            }
			// ChorusEnded casts commandController back to SidelineController, so this controller
			// must still be loaded when the chorus ends.
			var controller = playerCharacter.LoadSidelineController() as SidelineController;
			controller.mode = SidelineController.SidelineMode.BATTLE_ROCK;
			playerCharacter.tapUpkeepEnabled = false;

			Dispatch_OnRoundEnd(playerCharacter.pid);

			// Input stays muted for four beats; after that the character is interrupted into top
			// rock and a hold command is sent.
			playerCharacter.muteInput = true;
			Waiters.Wait(4f * Singleton<GlobalSystem>.Instance.metronome.TimePerBeat)
				.Then(() => {
					playerCharacter.muteInput = false;
					playerCharacter.commandController.SendInterruptCommand(playerCharacter.controlMap.defaultTopRock);
					playerCharacter.commandController.SendHoldCommand(true, false);
				});
			playerCharacter.vfx.gameObject.SetActive (false);

			if (moveDisplay)
				moveDisplay.gameObject.SetActive(false);
			if (beatMeter)
				beatMeter.gameObject.SetActive(false);
			if (meterDisplayControl)
				meterDisplayControl.gameObject.SetActive(false);

			if (chorusGame)
				chorusGame.Begin();
		}

		void ChorusEnded(bool resumeDancing) {
			if (!GameData.Get.DoChorusGame)
				return;

			if (chorusGame != null) {
				chorusGame.Finish();
			}

			var controller = playerCharacter.commandController as SidelineController;
			controller.mode = SidelineController.SidelineMode.BUTTON_TAUNTS;
			// When resumeDancing is true, the VFX and the three displays hidden in ChorusBegan
			// come back after eight beats, together with the dance controller and a new round
			// start. Otherwise the character stays on the sideline in taunt mode.
			if (resumeDancing) {
				Waiters.Wait(8f * Singleton<GlobalSystem>.Instance.metronome.TimePerBeat)
					.Then(() => {
						playerCharacter.muteInput = false;
						playerCharacter.vfx.gameObject.SetActive(true);
						playerCharacter.LoadDanceController();
						playerCharacter.commandController.SendMoveCommand(playerCharacter.controlMap.standing,
							ControlType.UNKNOWN);

						if (moveDisplay)
							moveDisplay.gameObject.SetActive(true);
						if (beatMeter)
							beatMeter.gameObject.SetActive(true);
						if (meterDisplayControl)
							meterDisplayControl.gameObject.SetActive(true);

						Dispatch_OnRoundStart(playerCharacter.pid);
					});
			}
		}

		void HandleChorusData(string chorusData) {
			if (!GameData.Get.DoChorusGame)
				return;
		}

		/**
		 * Force the dance to end immediately on cheat. Used for debugging
		 */
		void OnCheatEndDance(int cheatLevel) {
			// Stored so that EndDance writes this value as the rank instead of working out crowns
			// from the score.
			this.cheatLevel = cheatLevel;
			EndDance();
		}

		/*
		 * End the dance and show the results
		 */
		protected override void EndDance() {
            GameState gs = GameState.Get;
			allowPause = false;
			playerCharacter.scoring.keepingScore = false;
			// Input is unmuted just long enough to send the exit interrupt, then muted again after
			// the character leaves the stage.
			playerCharacter.muteInput = false;
			// Random.Range with int bounds leaves out the upper bound, so exitType is 0 or 1 and
			// each of the two exit commands is picked about half the time.
			int exitType = UnityEngine.Random.Range(0,2);
			playerCharacter.commandController.SendInterruptCommand(exitType==0?playerCharacter.controlMap.what:playerCharacter.controlMap.stance);
			playerCharacter.ExitStage ();
			playerCharacter.muteInput = true;

			if (scoreDisplay)
				scoreDisplay.gameObject.SetActive(false);
			if (moveDisplay)
				moveDisplay.gameObject.SetActive(false);
			beatMeter.gameObject.SetActive(false);
			// update rank based on final score
			if (cheatLevel < 0) {
				var totalScore = playerCharacter.stats.Get(Statistic.StatisticType.TOTAL_SCORE).value;
				int crownCount = GameData.Get.CrownsForScore(totalScore, gs.current.routine.difficulty);
				playerCharacter.stats.UpdateValue(Statistic.StatisticType.RANK, crownCount);
			} else {
				// cheating, crown count is what cheat level was selected
				playerCharacter.stats.UpdateValue(Statistic.StatisticType.RANK, cheatLevel);
			}

			// Keep metrics here
			playerCharacter.scoring.ProcessFMetrics ();

			gs.ProcessRewards (gs.GenerateSoloFreestyleRewards (gs.currentLevelPlayConfig, playerCharacter.stats, playerCharacter.scoring.GetUniqueMovesPerformed ()));
			// The results dialog is filled with the stats and the rewards just processed and then
			// shown, and base.EndDance runs last.
			resultsDialog.SetStatistics (playerCharacter.stats);
			resultsDialog.SetRewards (gs.currentRewards);
			resultsDialog.gameObject.SetActive (true);
            base.EndDance();
		}
	}
}
