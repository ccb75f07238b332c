/*
 * Tests for the latency calibration screen. Open registers a builder for the "LatencyCalibration"
 * scene, sends the flow event that loads it, and hands back the screen that Build wires up, plus a
 * dance scene when a dancer is asked for. The delay lives in two places,
 * GameState.Get.audioLatency and Koreographer.Instance.EventDelayInSeconds. Each test saves it
 * first and puts it back through Leave in a finally block, and Leave also restores the scene
 * builders. The save file is deleted just before the exit taps, so whether it exists afterwards
 * shows whether leaving saved.
 */
using System;
using System.IO;
using System.Linq;
using com.galrarex;
using SonicBloom.Koreo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J23: latency calibration.
[Collection("Game")]
public class LatencyCalibrationTests
{
	readonly GameFixture game;

	public LatencyCalibrationTests(GameFixture game) { this.game = game; }

	/// <summary>
	/// The same save path the options and progress tests read.
	/// </summary>
	static string SaveFile => Path.Combine(Application.persistentDataPath, "v1_fk.sav");

	// What the calibration scene holds: the screen with its slider and label, the chorus game and the count-in.
	static LatencyCalibration Build(Character character)
	{
		// The root stays inactive until every field is set, so the component first runs with its
		// koreography, character, slider and label already in place.
		Menus.EnsureEventSystem();
		var root = new GameObject("LatencyCalibration");
		root.SetActive(false);
		ChorusScene.Build(0).transform.SetParent(root.transform, false);
		ChorusScene.Countdown(root.transform);
		var calibration = root.AddComponent<LatencyCalibration>();
		calibration.koreography = Resources.Load<Koreography>("Koreography/Calibration");
		calibration.character = character;
		// character is null when Open builds no dancer.
		calibration.slider = ToolsUi.Child<Slider>(root, "Slider");
		calibration.latencyValue = ToolsUi.Child<TextMeshProUGUI>(root, "Latency");
		root.SetActive(true);
		return calibration;
	}

	// The settings' calibration button (GlobalLatencyCalibration): the flow loads the calibration scene, which holds
	// a dancer with its pad input, and no dance, if dancer is set.
	static LatencyCalibration Open(bool dancer, out DanceScene scene)
	{
		LatencyCalibration calibration = null;
		DanceScene built = null;
		// The builder is registered before the flow event because GoTo steps one frame, in which
		// the state loads this scene. It is removed afterwards so it runs only for this visit.
		Engine.SceneBuilders["LatencyCalibration"] = s =>
		{
			if (dancer)
			{
				built = DanceScene.Make<SoloFreestyleDance>(null);
				// The dance object is switched off, so the scene holds the dancer and its pad
				// input but no running dance.
				built.dance.gameObject.SetActive(false);
				built.player.gameObject.AddComponent<InputGamepad>();
			}
			calibration = Build(built?.player);
		};
		Menus.GoTo("GlobalLatencyCalibration");
		Engine.SceneBuilders.Remove("LatencyCalibration");
		// scene stays null when dancer is false; the caller's using block accepts null.
		scene = built;
		return calibration;
	}

	static void Leave(LatencyCalibration calibration, float latency)
	{
		// The Unity bool check skips a screen that is null or already destroyed.
		if (calibration) UnityEngine.Object.Destroy(calibration.gameObject);
		SelectScenes.Restore();
		GameState.Get.audioLatency = latency;
		Koreographer.Instance.EventDelayInSeconds = latency;
	}

	[Fact]
	public void TheChosenDelayMovesTheChorusBeatAndIsSavedOnLeaving()
	{
		int mark = game.Log.Count;
		var latency = GameState.Get.audioLatency;
		// Starting from zero delay means the chorus beats begin unshifted.
		GameState.Get.audioLatency = 0;
		float began = -1;
		Action<int, float> onCountdown = (n, d) => began = Time.time;
		Countdown.OnCountdownStarted += onCountdown;
		var calibration = Open(true, out var scene);
		using (scene)
		{
			try
			{
				Assert.Equal("LatencyCalibration", Menus.FsmState);
				int hits = 0;
				scene.player.OnChorusHit += t => hits++;
				Engine.Run(1.2f);
				Assert.Equal(0f, Koreographer.Instance.EventDelayInSeconds);

				// The slider maps 0..1 linearly onto 0..0.3 s, so 0.5 gives 0.15. The label shows
				// three decimals.
				calibration.slider.value = 0.5f;
				Assert.Equal(0.15f, GameState.Get.audioLatency, 4);
				Assert.Equal(0.15f, Koreographer.Instance.EventDelayInSeconds, 4);
				Assert.Equal("0.150", calibration.latencyValue.text);

				// Taps 0.15 s behind each beat of the chorus's first bar land on its targets.
				DanceScene.RunUntil(() => began >= 0, 2);
				for (int beat = 0; beat < 4; beat++)
				{
					// The test puts beat b of the first bar at 2 s after the count-in plus b × 0.5
					// s. With the 0.15 s delay, the taps fall at 2.15, 2.65, 3.15 and 3.65 s.
					DanceScene.RunUntil(() => Time.time >= began + 2.15f + beat * 0.5f, 3);
					DanceScene.Tap("B");
				}
				Assert.Equal(4, hits);

				File.Delete(SaveFile);
				// A brings up the exit and B accepts it; the accepted exit writes the save and
				// returns to MainMenu.
				Menus.Tap("A");
				Menus.Tap("B");
				Assert.True(File.Exists(SaveFile));
				Assert.Equal("MainMenu", Menus.FsmState);
			}
			finally
			{
				Countdown.OnCountdownStarted -= onCountdown;
				Leave(calibration, latency);
			}
		}
		// After Leave the game must not stay paused, and nothing since the mark may have logged an
		// exception.
		Assert.False(GlobalSystem.Instance.Paused);
		Assert.DoesNotContain(game.Log.Skip(mark), l => l.StartsWith("Exception"));
	}

	// The slider spans 0 to 0.3 s and starts at the saved delay; cancelling the exit resumes play, unsaved.
	[Fact]
	public void SliderSpansTheDelayLimitsAndACancelledExitResumesUnsaved()
	{
		var latency = GameState.Get.audioLatency;
		GameState.Get.audioLatency = 0.06f;
		var calibration = Open(false, out _);
		try
		{
			Menus.Frames(2);
			// 0.06 / 0.3 = 0.2, so the slider starts at the saved delay.
			Assert.Equal(0.2f, calibration.slider.value, 4);
			Assert.Equal("0.060", calibration.latencyValue.text);
			calibration.slider.value = 1;
			Assert.Equal(0.3f, Koreographer.Instance.EventDelayInSeconds, 4);

			File.Delete(SaveFile);
			// A pauses; the explicit OnCancel then opens the exit question a frame later, and A on
			// that question declines it, unpausing without a save.
			Menus.Tap("A");
			Assert.True(GlobalSystem.Instance.Paused);
			calibration.OnCancel();
			Menus.Frames(1);
			var dialog = Assert.Single(BaseDialog.activeDialogues);
			Assert.Equal("Exit latency calibration?", dialog.editableTextLabel.text);
			Menus.Tap("A");
			Assert.Empty(BaseDialog.activeDialogues);
			Assert.False(GlobalSystem.Instance.Paused);
			Assert.False(File.Exists(SaveFile));
		}
		finally { Leave(calibration, latency); }
	}
}
