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

	static string SaveFile => Path.Combine(Application.persistentDataPath, "v1_fk.sav");

	// What the calibration scene holds: the screen with its slider and label, the chorus game and the count-in.
	static LatencyCalibration Build(Character character)
	{
		var root = new GameObject("LatencyCalibration");
		root.SetActive(false);
		ChorusScene.Build(0).transform.SetParent(root.transform, false);
		ChorusScene.Countdown(root.transform);
		var calibration = root.AddComponent<LatencyCalibration>();
		calibration.koreography = Resources.Load<Koreography>("Koreography/Calibration");
		calibration.character = character;
		calibration.slider = ToolsUi.Child<Slider>(root, "Slider");
		calibration.latencyValue = ToolsUi.Child<TextMeshProUGUI>(root, "Latency");
		root.SetActive(true);
		return calibration;
	}

	static void Leave(LatencyCalibration calibration, float latency)
	{
		Object.Destroy(calibration.gameObject);
		SelectScenes.Restore();
		GameState.Get.audioLatency = latency;
		Koreographer.Instance.EventDelayInSeconds = latency;
	}

	[Fact]
	public void LeavingAsksOnceAndOnlyAConfirmedExitSaves()
	{
		int mark = game.Log.Count;
		var latency = GameState.Get.audioLatency;
		var flow = SelectScenes.FlowAt("LatencyCalibration");
		var calibration = Build(null);
		try
		{
			Menus.Frames(2);
			File.Delete(SaveFile);
			Menus.Tap("A");
			Assert.True(GlobalSystem.Instance.Paused);
			calibration.OnCancel();
			Menus.Frames(1);
			var dialog = Assert.Single(BaseDialog.activeDialogues);
			Assert.Equal("Exit latency calibration?", dialog.editableTextLabel.text);

			// Cancel on the dialog closes it and play resumes, unsaved.
			Menus.Tap("A");
			Assert.Empty(BaseDialog.activeDialogues);
			Assert.False(GlobalSystem.Instance.Paused);
			Assert.False(File.Exists(SaveFile));

			calibration.slider.value = 1;
			Menus.Tap("A");
			Menus.Tap("B");
			Assert.True(File.Exists(SaveFile));
			Assert.NotEqual("LatencyCalibration", flow.ActiveStateName);
		}
		finally { Leave(calibration, latency); }
		Menus.Frames(1);
		Assert.False(GlobalSystem.Instance.Paused);
		System.IO.File.WriteAllLines("/tmp/agents/chorus_log.txt", game.Log.Skip(mark));
	}
}
