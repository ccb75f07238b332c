using System;
using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J18: the record tool: moves given during the song become touch-target events on the chosen routine's track, at
// the grid cell last pressed, and playback shows them as targets.
[Collection("Game")]
public class RecordDanceTests
{
	readonly GameFixture game;

	public RecordDanceTests(GameFixture game) { this.game = game; }

	static RecordPositionButton Cell(int x, int y)
	{
		return UnityEngine.Object.FindObjectsOfType<RecordPositionButton>().First(c => c.x == x && c.y == y);
	}

	[Fact]
	public void MovesAreRecordedAsEventsAndPlayedBackAsTargets()
	{
		var track = BuskingScene.Routine.track;
		var before = track.GetAllEvents();
		try
		{
			using (var b = BuskingScene.Build<RecordDance>())
			{
				var record = (RecordDance)b.scene.dance;
				var label = record.startButton.GetComponentInChildren<Text>(true);
				var routines = GameData.Get.GetLocationConfig(LocationId.STUDIO).routines;
				Assert.Equal(routines.Select(r => r.routineName), record.routineSelect.options.Select(o => o.text));
				// Each routine can be chosen; the busking one, whose targets track the tool writes, is recorded.
				foreach (var i in new[] { 1, 0, 2 })
				{
					record.routineSelect.value = i;
					Assert.Same(routines[i], GameState.Get.current.routine);
				}
				record.startButton.onClick.Invoke();
				DanceScene.RunUntil(() => !b.scene.player.muteInput, 4f);
				// The control test panel, shown once the dance controller is in, feeds it moves; a grid cell sets where.
				var tester = Resources.FindObjectsOfTypeAll<ControlTestUI>()[0];
				tester.ToggleVisibility();
				Engine.Step();
				Cell(3, 5).OnPointerDown();
				tester.DoFlickRight();
				Engine.Run(0.5f);
				Cell(10, 2).OnPointerDown();
				tester.DoFlickUp();
				tester.ToggleVisibility();

				var recorded = track.GetAllEvents().Except(before).Select(e => (TouchTargetPayload)e.Payload).ToArray();
				Assert.Equal(new[] { "FlickRight 3,5", "FlickUp 10,2" }, recorded.Select(p => p.TargetTypeVal + " " + p.ColVal + "," + p.RowVal));
				var samples = track.GetAllEvents().Except(before).Select(e => e.StartSample).ToArray();
				Assert.Equal(22050, samples[1] - samples[0]);
				DanceScene.RunUntil(() => record.startButton.gameObject.activeSelf, 4f);
				Assert.Equal("Restart", label.text);

				record.startButton.onClick.Invoke();
				record.playbackButton.onClick.Invoke();
				DanceScene.RunUntil(() => record.targetContainer.GetComponentsInChildren<FlickTarget>().Length == 2, 4f);
				Assert.Equal(recorded.Select(p => p.AnchorPosition),
					record.targetContainer.GetComponentsInChildren<FlickTarget>().Select(t => ((RectTransform)t.transform).anchorMin));
			}
		}
		finally
		{
			foreach (var e in track.GetAllEvents().Except(before)) track.RemoveEvent(e);
		}
	}
}
