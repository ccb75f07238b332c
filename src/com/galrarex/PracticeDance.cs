/*
 * Runs a practice round on the shared Dance base by subscribing to its static song and chorus
 * events while enabled. When the mode initializes, the scene's ambient light is tinted with a
 * random entry from colors and the freestyle statistics and dance controller are loaded. When the
 * song starts, a coroutine shows the beat meter, waits four beats, then opens input with scoring
 * off and dispatches the round start. Chorus events keep scoring off, and a chorus that does not
 * resume the dance seeks the music back. The song's end plays a random exit move, hides the HUD
 * and hands off to the base.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using TMPro;
using SonicBloom.Koreo;
using SonicBloom.Koreo.Players;

namespace com.galrarex
{
	public class PracticeDance : Dance
	{
		/// <summary>
		/// Candidate ambient light colours; Initialize picks one at random and uses white when the
		/// array is empty.
		/// </summary>
		public Color[] colors;

		public PracticeDance():base() {}
		
		/// <summary>
		/// Handlers are added here and removed in OnDisable in matching pairs, so the static events
		/// do not keep calling a disabled instance.
		/// </summary>
		protected override void OnEnable() {
			Dance.OnInitialize += DanceModeInitialized;
			Dance.OnSongStarted += SongStarted;
			Dance.OnChorusBegan += ChorusBegan;
			Dance.OnChorusEnded += ChorusEnded;
			Dance.OnSongEnded += EndDance;
			base.OnEnable();
		}
		
		protected override void OnDisable() {
			Dance.OnInitialize -= DanceModeInitialized;
			Dance.OnSongStarted -= SongStarted;
			Dance.OnChorusBegan -= ChorusBegan;
			Dance.OnChorusEnded -= ChorusEnded;
			Dance.OnSongEnded -= EndDance;
			base.OnDisable();
		}

		public override void Start() {
			base.Start();
			battleCamera.dancePose.height = 1.5f;
			battleCamera.dancePose.distance = 3.75f;
			battleCamera.dancePose.tilt = 5f;
			battleCamera.dancePose.fov = 50f;
			battleCamera.PositionSlider = 1f;
			Debug.Log("camera pos = "+battleCamera.PositionSlider);
		}
		
		protected override void Initialize() {
			base.Initialize();
			// Random.Range with int arguments excludes the maximum, so with three colours the
			// index is 0, 1 or 2.
			Color color = colors.Length > 0 ? colors[Random.Range(0, colors.Length)] : Color.white;
			RenderSettings.ambientLight = color;
		    playerCharacter.LoadStatistics("FreestyleStatistics");
		}
		
		void DanceModeInitialized() {
			LerpCenterTint(playerCharacter);
			Debug.Log("Dance Mode Initialized, starting");
			StartDance();
		}

		protected override void StartDance() {
			base.StartDance();
			Debug.Log("Load dance controller");
			playerCharacter.LoadDanceController();
		}
		
		void SongStarted() {
			Debug.LogWarning("===== "+Time.time+": Song Started");
			StartCoroutine(PlayIntro());
		}
		
		IEnumerator PlayIntro() {
			Debug.Log("Play freestyle intro");
			if(danceHelper) danceHelper.Initialize(playerCharacter);
			if(beatMeter) {
				beatMeter.gameObject.SetActive(true);
				beatMeter.songProgress.gameObject.SetActive(true);
				beatMeter.songProgress.progressSlider.handleRect.gameObject.SetActive(false);
			}
			// Four metronome beats pass before input opens; at 0.5 s per beat that is a 2 s wait.
			yield return new WaitForSeconds(Singleton<GlobalSystem>.Instance.metronome.TimePerBeat * 4f);
			if(moveDisplay) moveDisplay.Initialize(playerCharacter);
			playerCharacter.muteInput = false;
			playerCharacter.evaluateCommands = false;
			playerCharacter.scoring.keepingScore = false;
			playerCharacter.commandController.SendInterruptCommand(playerCharacter.controlMap.ready);
			if(scoreDisplay) scoreDisplay.gameObject.SetActive(true);
			if(flowDisplay) flowDisplay.Initialize(playerCharacter);
			Dispatch_OnRoundStart(playerCharacter.pid);
		}

		void ChorusBegan() {
			playerCharacter.scoring.keepingScore = false;
		}

		void ChorusEnded(bool resumeDance) {
			if(!resumeDance) {
				Debug.Log("Reset track");
				// A chorus that does not resume the dance sends the music back to the 4 second
				// mark, with scoring still off.
				AudioManager.Get.SeekMusicTo(4f);
				playerCharacter.scoring.keepingScore = false;
			}
		}
		
		protected override void EndDance() {
			GameState state = GameState.Get;
			allowPause = false;
			playerCharacter.scoring.keepingScore = false;
			playerCharacter.muteInput = false;
			// i is 0 or 1, choosing between the what and stance moves with equal odds before the
			// character exits.
			int i = Random.Range(0, 2);
			playerCharacter.commandController.SendInterruptCommand((i == 0) ? playerCharacter.controlMap.what : playerCharacter.controlMap.stance);
            playerCharacter.ExitStage();
			playerCharacter.muteInput = true;
			if(moveDisplay) moveDisplay.gameObject.SetActive(false);
			if(beatMeter) beatMeter.gameObject.SetActive(false);
			base.EndDance();
		}
	}
}
