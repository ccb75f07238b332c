/*
 * Runs a rhythm-target round and grades it. When the song starts, a DanceController's input is
 * swapped for an InputKoreographer, whose initialization reports how many target events there are.
 * A coroutine then shows the targets, brings the character in and counts down before dispatching
 * the round start. Each completed target arrives through RhythmTarget.OnComplete and adds to hits,
 * score and the early, late and perfect counters. When the song ends or a debug cheat forces the
 * end, EndDance turns the hit ratio into a rank, writes the results into the character's
 * statistics, generates rewards and shows the results dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using SonicBloom.Koreo;
using SonicBloom.Koreo.Players;

namespace com.galrarex 
{
	public class RhythmDance : Dance
	{
		public HUDController hud { get; set; }

		/// <summary>
		/// Set only when SongStarted finds a DanceController; otherwise it stays null, which
		/// EndDance and OnDisable check for.
		/// </summary>
		protected InputKoreographer inputController;

		//scoring
		private int rhythmScore;
		/// <summary>
		/// Reported by the input controller once it initializes; the divisor for accuracy in
		/// EndDance and for the busking bar.
		/// </summary>
		private int totalTargets;
		private int targetsHit;

		public RhythmDance():base() {}

		public override void Awake() {
			base.Awake();
			hud = FindObjectOfType<HUDController>();
		}

		public override void Start() {
			base.Start();
		}

		protected override void OnEnable() {
			Debug.Log("OnEnable (RhythmDance)");
			RhythmTarget.OnComplete += OnTargetComplete;
			GlobalSystem.OnRestart += Restart;
			GlobalDebugging.OnCheatEndRound += OnCheatEndDance;

			Dance.OnInstructionMessage += DisplayInstructionMessage;
			Dance.OnSongEnded += EndDance;
			Dance.OnSongStarted += SongStarted;
			base.OnEnable();
		}

		protected override void OnDisable() {
			Debug.Log("OnDisable (RhythmDance)");
			RhythmTarget.OnComplete -= OnTargetComplete;
			GlobalSystem.OnRestart -= Restart;
			GlobalDebugging.OnCheatEndRound -= OnCheatEndDance;

			// Covers an input controller still waiting to initialize when the mode is disabled;
			// InputControllerInitialized otherwise unsubscribes itself.
			if(inputController) inputController.OnInitialized -= InputControllerInitialized;
			Dance.OnInstructionMessage -= DisplayInstructionMessage;
			Dance.OnSongEnded -= EndDance;
			Dance.OnSongStarted -= SongStarted;
			base.OnDisable();
		}

		protected override void Initialize() {
			base.Initialize();
			playerCharacter.LoadStatistics("BuskingStatistics");
			playerCharacter.LoadDanceController();

			// Removes the HUD parts this mode does not show; Unity applies Destroy at the end of
			// the frame.
			if(hud) {
				Destroy(hud.beatIndicator);
				Destroy(hud.gestureSymbolContainer);
				Destroy(hud.playerInfo);
				Destroy(hud.sfx);
				Destroy(hud.balanceSlider);
				Destroy(hud.velocitySlider);
			}
		}

		protected override void StartDance() {
			base.StartDance();
		}

		void InputControllerInitialized() {
			inputController.OnInitialized -= InputControllerInitialized;
			// The target count is only available here, once the input controller has loaded its
			// events.
			totalTargets = inputController.GetTotalTargetEvents();
			buskingBar.endTime = locationConfig.trackLength;
		}

		void SongStarted() {
			// Counters are reset at each song start, so a restarted round begins from zero.
			rhythmScore = 0;
			targetsHit = 0;
			

			if(playerCharacter.commandController != null && 
				playerCharacter.commandController.GetType() == typeof(DanceController)) {
				DanceController controller = (DanceController)playerCharacter.commandController;
				Debug.Log("In RhythmDance.StartDance, replacing input with InputKoreographer");
				inputController = (InputKoreographer)controller.ReplaceInput<InputKoreographer>();
				inputController.targetCanvas = targetCanvas;
				inputController.OnInitialized += InputControllerInitialized;
			}
			StartCoroutine(PlayIntro());
		}

		void OnCheatEndDance(int winLevel) {
			float earlyCount = 0;
			float lateCount = 0;
			float perfectCount = 0;
			// Level 0 hits every target, level 1 misses 10% and levels above 1 miss 25%, with the
			// counters scaled from targetsHit; 40 targets at level 1 give 36 hits split 3, 10 and
			// 21. Level -1 zeroes the hits, lower levels leave them as they are, and both write
			// zero counters.
			if(winLevel == 0) {
				targetsHit = totalTargets;
				earlyCount = Mathf.Floor(targetsHit * 0.05f);
				lateCount = Mathf.Floor(targetsHit * 0.10f);
				perfectCount = Mathf.Floor(targetsHit * 0.85f);
			} else if(winLevel == 1) {
				targetsHit = totalTargets - (int)(totalTargets * 0.1f);
				earlyCount = Mathf.Floor(targetsHit * 0.1f);
				lateCount = Mathf.Floor(targetsHit * 0.3f);
				perfectCount = Mathf.Floor(targetsHit * 0.6f);
			} else if(winLevel > 1) {
				targetsHit = totalTargets - (int)(totalTargets * 0.25f);
				earlyCount = Mathf.Floor(targetsHit * 0.23f);
				lateCount = Mathf.Floor(targetsHit * 0.47f);
				perfectCount = Mathf.Floor(targetsHit * 0.3f);
			} else if(winLevel == -1) {
				targetsHit = 0;
			}

			playerCharacter.stats.UpdateValue(Statistic.StatisticType.BUSKING_EARLY_COUNT, earlyCount);
			playerCharacter.stats.UpdateValue(Statistic.StatisticType.BUSKING_LATE_COUNT, lateCount);
			playerCharacter.stats.UpdateValue(Statistic.StatisticType.BUSKING_PERFECT_COUNT, perfectCount);
			EndDance();
		}

		protected override void EndDance() {
			Debug.Log("RhythmDance End");
			if(inputController != null) {
				inputController.StopTargetDisplay();
			}

			AudioManager.Get.ClearKoreographies();
			playerCharacter.commandController.SendMoveCommand(playerCharacter.controlMap.defaultTopRock);
			if(startScreen) startScreen.gameObject.SetActive(false);
			if(buskingBar) buskingBar.gameObject.SetActive(false);

			Debug.Log("Targets Hit: "+targetsHit+" / "+totalTargets);

			// With 40 targets and 30 hits the ratio is 0.75, then compared against the GameData
			// grade thresholds from lowest to highest.
			float percentage = (float)targetsHit / (float)totalTargets;
			RoutineRank rank = RoutineRank.INCOMPLETE;

			if(!(percentage > 0)) {
				// Zero accuracy (or NaN with no targets) stays INCOMPLETE: no hit is no success.
			} else if(percentage < GameData.Get.accuracyGradeC) {
				rank = RoutineRank.FAIL;
			} else if(percentage < GameData.Get.accuracyGradeB) {
				rank = RoutineRank.THREECROWNS;
			} else if(percentage < GameData.Get.accuracyGradeA) {
				rank = RoutineRank.FOURCROWNS;
			} else if (percentage < 1) {
				rank = RoutineRank.FIVECROWNS;
			} else if (percentage >= 1) {
				rank = RoutineRank.PERFECT;
			}

			playerCharacter.stats.UpdateValue(Statistic.StatisticType.BUSKING_SCORE, rhythmScore);
			playerCharacter.stats.UpdateValue(Statistic.StatisticType.BUSKING_RANK, (int)rank);
			playerCharacter.stats.UpdateValue(Statistic.StatisticType.BUSKING_ACCURACY, percentage);
			playerCharacter.stats.UpdateValue(Statistic.StatisticType.STAT_CROWD_SIZE, GameState.Get.current.crowdSize);
			Debug.Log("EARLY: "+playerCharacter.stats.Get(Statistic.StatisticType.BUSKING_EARLY_COUNT).value);
			Debug.Log("LATE: "+playerCharacter.stats.Get(Statistic.StatisticType.BUSKING_LATE_COUNT).value);
			Debug.Log("PERFECT: "+playerCharacter.stats.Get(Statistic.StatisticType.BUSKING_PERFECT_COUNT).value);

			GameState gameState = GameState.Get;

			// Rewards are generated from the statistics written just above, so those updates must
			// come first.
			gameState.ProcessRewards(gameState.GenerateBuskingRewards(playerCharacter.stats));
			resultsDialog.SetStatistics(playerCharacter.stats, null);
			resultsDialog.SetRewards(gameState.currentRewards);
			resultsDialog.gameObject.SetActive(true);

			base.EndDance();
		}

		protected override void Restart() {
			base.Restart();

			// After the base restart, the controller is unloaded and Initialize reloads the
			// statistics and dance controller for the next round.
			playerCharacter.UnloadController();

			if(hud) {
				hud.gameObject.SetActive(false);
			}

			Initialize();
		}

		IEnumerator PlayIntro() {
			float timePerBeat = Singleton<GlobalSystem>.Instance.metronome.TimePerBeat;
			yield return null;

			inputController.StartTargetDisplay();
			// The camera slider starts at 0 and then steps to 0.25, 0.5, 0.75 and 1 across the
			// four countdown beats.
			battleCamera.PositionSlider = 0;

			// Two beats of targets pass before input opens and the character jumps in, then two
			// more before the countdown, eight beats in all before the round starts.
			yield return new WaitForSeconds(2*timePerBeat);
			playerCharacter.muteInput = false;
			playerCharacter.JumpinOnBeat(playerCharacter.controlMap.ready);
			playerCharacter.evaluateCommands = false;
			yield return new WaitForSeconds(2*timePerBeat);

			StartCoroutine(introCountdown.CountdownRoutine(COUNTDOWN_TO_START, timePerBeat));

			int beatCount = 4;
			while(beatCount > 0) {
				battleCamera.PositionSlider = (float)(4-beatCount+1)/4f;
				beatCount--;
			  	yield return new WaitForSeconds(timePerBeat);
			}

			if(buskingBar) buskingBar.gameObject.SetActive(true);
			Dispatch_OnRoundStart(playerCharacter.pid);
		}

	    void OnTargetComplete(TargetScorePayload payload) {
	    	// Any result other than MISS counts as a hit and adds its score; after 12 hits out of
	    	// 40 targets the bar receives 0.3.
	    	if(payload.state != TargetState.MISS) {
				targetsHit++;
				rhythmScore += (int)payload.score;
				buskingBar.UpdateBuskingBar(rhythmScore, (float)targetsHit/(float)totalTargets);
	    	} 

			if(payload.state == TargetState.EARLY) {
	    		playerCharacter.stats.AddValue(Statistic.StatisticType.BUSKING_EARLY_COUNT, 1);
	    	}

			if(payload.state == TargetState.LATE) {
	    		playerCharacter.stats.AddValue(Statistic.StatisticType.BUSKING_LATE_COUNT, 1);
	    	}

	    	if(payload.state == TargetState.PERFECT) {
	    		playerCharacter.stats.AddValue(Statistic.StatisticType.BUSKING_PERFECT_COUNT, 1);
	    	}
    	}
    }
}
