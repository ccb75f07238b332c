/*
 * Tests that build each debug or authoring widget by hand, step the engine so the widget starts
 * up, then click it or set its values and check the game state, layout or events that result. The
 * booted game is shared across the collection, so each test first records what it will change
 * (game data flags, tutorial flags, unlocked characters, the save file, static event handlers) and
 * puts it back in a finally block, then steps once more so the deferred destroys land before the
 * next test. Log entries after a recorded count are checked for exceptions.
 */
using System.Linq;
using com.galrarex;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// J27: debug and authoring tools.
[Collection("Game")]
public class DebugToolsTests
{
	/// <summary>
	/// The shared fixture's Log holds every message since boot, so tests read only the entries past
	/// a count taken before they act.
	/// </summary>
	readonly GameFixture game;

	public DebugToolsTests(GameFixture game) { this.game = game; }

	[Fact]
	public void DebugOverlayBuildsItsOptionsActsOnTheGameAndLogsPadPresses()
	{
		int mark = game.Log.Count;
		var gs = GameState.Get;
		var gd = GameData.Get;
		var flags = gs.tutorialFlags;
		var chorus = gd.DoChorusGame;
		var threshold = gd.ChorusAccuracyThreshold;
		// Snapshot of each character's unlocked flag, because the unlock-all button below changes
		// every character.
		var unlocked = gs.characters.ToDictionary(kv => kv.Key, kv => kv.Value.unlocked);
		// Whether the save file existed beforehand decides cleanup: Reset Tutorial writes a save,
		// so the finally block either saves the restored state over it or deletes the file that
		// the test created.
		var saveFile = System.IO.Path.Combine(Application.persistentDataPath, "v1_fk.sav");
		bool hadSave = System.IO.File.Exists(saveFile);
		var toggleTemplate = ToolsUi.Labelled<Toggle>("ToggleTemplate");
		var buttonTemplate = ToolsUi.Labelled<Button>("ButtonTemplate");
		// Both templates are kept inactive; the options tab fills its columns with copies of them.
		toggleTemplate.gameObject.SetActive(false);
		buttonTemplate.gameObject.SetActive(false);
		var overlay = new GameObject("DebugOverlay");
		try
		{
			var tab = new GameObject("DebugTab");
			tab.transform.SetParent(overlay.transform);
			var columns = Enumerable.Range(0, 3).Select(i => ToolsUi.Child<VerticalLayoutGroup>(tab, "Column" + i)).ToList<LayoutGroup>();
			var options = tab.AddComponent<DebugOptionsTab>();
			options.prefabToggle = toggleTemplate;
			options.prefabButton = buttonTemplate;
			options.containers = columns;
			options.chorusAccuracySlider = ToolsUi.Child<Slider>(tab, "ChorusSlider");
			options.chorusAccuracySliderLabel = ToolsUi.Child<Text>(tab, "ChorusLabel");
			var logObject = new GameObject("ButtonLog");
			// Kept inactive until its three Text rows exist, so ButtonLog starts up only once its
			// children are in place.
			logObject.SetActive(false);
			logObject.transform.SetParent(overlay.transform);
			var rows = Enumerable.Range(0, 3).Select(i => ToolsUi.Child<Text>(logObject, "Row" + i)).ToArray();
			logObject.AddComponent<ButtonLog>();
			logObject.SetActive(true);
			// One step lets the options tab build its controls and take focus before anything is
			// read.
			Engine.Step();

			// Three columns of cloned controls, the first one focused for the pad.
			Assert.Equal(new[] { 6, 7, 5 }, columns.Select(c => c.transform.childCount));
			var chorusToggle = columns[0].transform.GetChild(0).GetComponent<Toggle>();
			Assert.Equal("Toggle - DoChorusGame", chorusToggle.name);
			Assert.Equal("DoChorusGame", chorusToggle.GetComponentInChildren<Text>().text);
			Assert.Same(chorusToggle.gameObject, EventSystem.current.currentSelectedGameObject);

			// Every character is locked first, so the button's effect can be seen.
			foreach (var c in gs.characters.Values) c.unlocked = false;
			ToolsUi.Click(columns[1].transform.Find("Button - Unlock all Characters"));
			Assert.All(gs.characters.Values, c => Assert.True(c.unlocked));

			// The toggles show the game data; a click turns this one over.
			Assert.Equal(chorus, chorusToggle.isOn);
			ToolsUi.Click(chorusToggle.transform);
			Assert.Equal(!chorus, gd.DoChorusGame);
			// The flag is put back directly rather than with a second click; the check after the
			// slider call expects the toggle to show the restored value.
			gd.DoChorusGame = chorus;
			options.SetChorustAccuracy(0.7f);
			Assert.Equal(chorus, chorusToggle.isOn);
			Assert.Equal(0.7f, options.chorusAccuracySlider.value);
			Assert.Equal("ChorusAccuracyThreshold = 0.7", options.chorusAccuracySliderLabel.text);

			// Every flag is set first, so the reset to NONE can be seen; loading from the saver
			// then shows the reset was also written to disk.
			gs.tutorialFlags = TutorialFlag.ALL;
			ToolsUi.Click(columns[2].transform.Find("Button - Reset Tutorial"));
			Assert.Equal(TutorialFlag.NONE, gs.tutorialFlags);
			Assert.True(gs.saver.Load(out var saved));
			Assert.Equal(TutorialFlag.NONE, saved.tutorialFlags);

			// The button log shows the pad's presses, the newest last.
			var player = ReInput.players.GetPlayer(0);
			// Each press and release gets its own step so each one counts as a separate press.
			// Four presses X, Y, X, Y in three rows leave Y, X, Y: the oldest X drops off the top.
			foreach (var action in new[] { "X", "Y", "X", "Y" })
			{
				player.Press(action);
				Engine.Step();
				player.Release(action);
				Engine.Step();
			}
			Assert.Equal(new[] { "Y", "X", "Y" }, rows.Select(r => r.text));
			Assert.DoesNotContain(game.Log.Skip(mark), l => l.StartsWith("Exception"));
		}
		finally
		{
			gs.tutorialFlags = flags;
			gd.DoChorusGame = chorus;
			gd.ChorusAccuracyThreshold = threshold;
			foreach (var kv in unlocked) gs.characters[kv.Key].unlocked = kv.Value;
			// gs.Save rewrites an existing save with the restored values; otherwise the file
			// written by Reset Tutorial is removed.
			if (hadSave) gs.Save(); else System.IO.File.Delete(saveFile);
			// Focus is cleared so the destroyed toggle is not left as the selected object.
			EventSystem.current.SetSelectedGameObject(null);
			Object.Destroy(overlay);
			Object.Destroy(toggleTemplate.gameObject);
			Object.Destroy(buttonTemplate.gameObject);
			Engine.Step();
		}
	}

	[Fact]
	public void PositionGridSplitsTheScreenIntoCellsThatReportTheirPosition()
	{
		var grid = new GameObject("Grid");
		var cell = new GameObject("Cell");
		var pressed = new System.Collections.Generic.List<Vector2>();
		System.Action<Vector2> record = pressed.Add;
		RecordPositionButton.OnPress += record;
		try
		{
			cell.AddComponent<RectTransform>();
			cell.AddComponent<RecordPositionButton>();
			var layout = grid.AddComponent<FullScreenGrid>();
			// Four columns by two rows gives eight cells.
			layout.x = 4;
			layout.y = 2;
			layout.prefab = cell;
			Engine.Step();

			Assert.False(cell.activeSelf);
			Assert.Equal(8, grid.transform.childCount);
			// With two cells per column, index 3 = 1*2+1 is column 1, row 1; its anchors run x
			// 0.25 to 0.5 (a quarter of the width) and y 0.5 to 1 (the upper half), and it reports
			// (1, 1).
			var second = (RectTransform)grid.transform.GetChild(3);
			Assert.Equal(new Vector2(0.25f, 0.5f), second.anchorMin);
			Assert.Equal(new Vector2(0.5f, 1f), second.anchorMax);
			// Called directly with no pointer data; the press comes back through the static
			// OnPress event.
			second.GetComponent<RecordPositionButton>().OnPointerDown();
			Assert.Equal(new[] { new Vector2(1, 1) }, pressed);
		}
		finally
		{
			// OnPress is static, so it is unsubscribed here or later presses would keep adding to
			// this test's list.
			RecordPositionButton.OnPress -= record;
			Object.Destroy(grid);
			Object.Destroy(cell);
			Engine.Step();
		}
	}

	[Fact]
	public void ScrubTrackToggleShowsTheWidgetOnlyWhileTheWidgetIsEnabled()
	{
		var overlay = new GameObject("ScrubOverlay");
		try
		{
			// The overlay stays inactive while the widget's fields are wired, so neither component
			// starts up half set.
			overlay.SetActive(false);
			var widget = ToolsUi.Child<ScrubTrackWidget>(overlay, "Scrub");
			widget.container = new GameObject("Container");
			widget.container.transform.SetParent(widget.transform);
			widget.sampleTime = ToolsUi.Child<Text>(widget.container, "Time");
			widget.Next30 = ToolsUi.Child<Button>(widget.container, "Next30");
			widget.Next15 = ToolsUi.Child<Button>(widget.container, "Next15");
			widget.Prev30 = ToolsUi.Child<Button>(widget.container, "Prev30");
			widget.Prev15 = ToolsUi.Child<Button>(widget.container, "Prev15");
			var toggleObject = new GameObject("ScrubToggle");
			toggleObject.transform.SetParent(overlay.transform);
			var toggle = toggleObject.AddComponent<Toggle>();
			toggle.isOn = true;
			toggle.onValueChanged.AddListener(toggleObject.AddComponent<ScrubTrackToggle>().Toggle);
			overlay.SetActive(true);
			// The toggle was set on, yet once the overlay is active it reads off and the container
			// is hidden.
			Assert.False(toggle.isOn);
			Assert.False(widget.container.activeSelf);

			ToolsUi.Click(toggle.transform);
			Assert.True(widget.container.activeSelf);
			Assert.True(widget.Prev15.gameObject.activeSelf);
			ToolsUi.Click(toggle.transform);
			Assert.False(widget.container.activeSelf);
			Assert.False(widget.Next30.gameObject.activeSelf);

			// With the widget disabled, a click no longer shows its container.
			widget.enabled = false;
			ToolsUi.Click(toggle.transform);
			Assert.False(widget.container.activeSelf);
		}
		finally
		{
			Object.Destroy(overlay);
			Engine.Step();
		}
	}

	// The dance scene's debug panel: the chooser widgets swap the dancer's controller and character, and the control
	// test buttons follow each new controller (an unload reports no controller) and drive the dance.
	[Fact]
	public void ChoosersSwapTheDancersControllerAndCharacterAndTheTestButtonsFollow()
	{
		using (var scene = DanceScene.Build<SoloFreestyleDance>())
		{
			scene.Begin();
			var player = scene.player;
			DanceScene.RunUntil(() => !player.muteInput, 4f);
			int mark = game.Log.Count;
			var panel = new GameObject("DebugPanel");
			try
			{
				// Inactive while the dropdowns and their widgets are wired.
				panel.SetActive(false);
				var buttons = panel.AddComponent<ControlTestUI>();
				var controllers = ToolsUi.Child<Dropdown>(panel, "ControllerChooser");
				controllers.captionText = ToolsUi.Child<Text>(controllers.gameObject, "Caption");
				// Of the four names, only DanceController and SidelineController become options.
				controllers.gameObject.AddComponent<ControllerChooserWidget>().controllers =
					new[] { "KeyboardControllerA", "DanceController", "NoSuchController", "SidelineController" }.Select(n => new ControllerOption { controllerName = n }).ToArray();
				var characters = ToolsUi.Child<Dropdown>(panel, "CharacterChooser");
				characters.onValueChanged.AddListener(characters.gameObject.AddComponent<CharacterChooserWidget>().OnCharacterSelect);
				panel.SetActive(true);
				Engine.Step();
				Assert.Equal(new[] { "DanceController", "SidelineController" }, controllers.options.Select(o => o.text));
				Assert.Equal((int)CharacterId.NOOGIE, characters.value);

				// Index 1 of the two remaining options is SidelineController; setting the value
				// swaps the controller at once, without a step, and the ControlTestUI becomes one
				// of its inputs.
				controllers.value = 1;
				Assert.IsType<SidelineController>(player.commandController);
				Assert.Contains(buttons, player.commandController.inputs);
				Engine.Step();
				// Choosing a character reloads the dancer as SCRIBBLES and keeps the chosen
				// controller type.
				characters.value = (int)CharacterId.SCRIBBLES;
				Engine.Step();
				Assert.Equal(CharacterId.SCRIBBLES, player.id);
				Assert.IsType<SidelineController>(player.commandController);
				// Initialized again for the new character, the dancer still answers each beat once.
				int ticks = 0, updates = 0;
				Metronome.MetronomeEvent tick = m => ticks++;
				GlobalSystem.Instance.metronome.OnTick += tick;
				player.OnMojoUpdate += m => updates++;
				Engine.Run(1f);
				GlobalSystem.Instance.metronome.OnTick -= tick;
				Assert.True(ticks > 0);
				Assert.Equal(ticks, updates);
				// Index 0 switches back to DanceController, and the test buttons join its inputs
				// again.
				controllers.value = 0;
				Engine.Step();
				Assert.IsType<DanceController>(player.commandController);
				Assert.Contains(buttons, player.commandController.inputs);
				buttons.DoAltTap();
				Engine.Run(0.5f);
				buttons.DoAltTap();
				Engine.Run(0.5f);
				Assert.Equal("NoogieShuffle", player.currentSequence.name);
				Assert.DoesNotContain(game.Log.Skip(mark), l => l.StartsWith("Exception"));
			}
			finally
			{
				Object.Destroy(panel);
				Engine.Step();
			}
		}
	}
}
