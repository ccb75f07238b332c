/*
 * Tests for the options screen, the pause screen's tabs, the quit question and the control scheme
 * chooser. They are driven through the Menus pad helpers and the global FSM, so each press costs
 * frames. Each test closes dialogs and paused time in a finally block. The first test also puts
 * the language and music volume back. Saved reads the save file with BinaryFormatter, which shows
 * what the settings actually wrote to disk rather than what is in memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using com.galrarex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// J6: options, settings and pause screen.
[Collection("Game")]
public class OptionsTests
{
	readonly GameFixture game;

	public OptionsTests(GameFixture game) { this.game = game; }

	[Fact]
	public void OptionsFromTheMainMenuChangeAndSaveSettings()
	{
		// SettingsTab saves at most once a second of unscaled time, counted from zero.
		while (Time.unscaledTime < 1.5f) Menus.Frames(1);
		// Known starting volumes make the single step in the test predictable: 0.5 - 0.1 = 0.4.
		AudioManager.Get.sfxVolume = 0.5f;
		AudioManager.Get.musicVolume = 0.6f;
		try
		{
			Menus.GoTo("GlobalMainMenu");
			Menus.Frames(1);
			var menu = Object.FindObjectOfType<MainMenu>();
			Menus.Push("Vertical", -1);
			Menus.Push("Vertical", -1);
			// Two pushes down from the first selection must land on the Options button.
			Assert.Same(menu.optionsButton.gameObject, Menus.Selected);
			Menus.Tap("B");
			Menus.Frames(2);
			Assert.NotNull(Object.FindObjectOfType<OptionsScreen>());
			Assert.True(GlobalSystem.Instance.Paused);
			Assert.False(menu.enabled);
			Assert.Equal("SfxVolume", Menus.Selected.name);

			// Left on the selected SfxVolume lowers it by one step.
			Menus.Push("Horizontal", -1);
			Assert.Equal(0.4f, GameState.Get.sfxVolume, 3);
			Menus.Push("Vertical", -1);
			Assert.Equal("Language", Menus.Selected.name);
			var settings = Object.FindObjectOfType<SettingsTab>();
			// B on Language switches to Japanese. The save written then already holds sfx 0.4,
			// music 0.6 and "ja", which is why the test first waits past the one-second save
			// limit.
			Menus.Tap("B");
			Assert.Equal(("言語を変更", "日本語"), (settings.displayPanelHeader.text, settings.displayPanelBody.text));
			var saved = Saved();
			Assert.Equal(0.4f, saved.sfxVolume, 3);
			Assert.Equal(0.6f, saved.musicVolume);
			Assert.Equal("ja", saved.languageCode);
			Menus.Tap("B");
			Assert.Equal(("Change language", "English"), (settings.displayPanelHeader.text, settings.displayPanelBody.text));
			int quality = QualitySettings.GetQualityLevel();
			Menus.Push("Vertical", -1);
			Menus.Tap("B");
			// The quality option toggles between levels 0 and 1: from 1 it goes to 0, from
			// anything else to 1. The original level is restored straight after.
			Assert.Equal(quality == 1 ? 0 : 1, QualitySettings.GetQualityLevel());
			QualitySettings.SetQualityLevel(quality);

			// Pause closes the screen, unpauses and re-enables the main menu.
			Menus.Tap("Pause");
			Assert.Null(Object.FindObjectOfType<OptionsScreen>());
			Assert.False(GlobalSystem.Instance.Paused);
			Assert.True(menu.enabled);

			// The next start loads the saved state, and the main menu restores its language.
			GameState.Get.Load();
			Menus.GoTo("GlobalMainMenu");
			Assert.Equal("ja", I2.Loc.LocalizationManager.CurrentLanguageCode);
		}
		finally
		{
			// The language goes back to English both in the saved state and in the live
			// localization, so later tests see English.
			Singleton<Localization>.Instance.ChangeLanguage(GameState.Get.languageCode = "en");
			AudioManager.Get.musicVolume = 1f;
			Menus.CloseAll();
		}
	}

	// The scoring tab is for dances only: in the menus the shoulder buttons have no other tab to go to.
	[Fact]
	public void TabsShownFollowTheFlowState()
	{
		try
		{
			Menus.GoTo("GlobalMainMenu");
			var options = OpenOptions();
			var tabs = options.GetComponentsInChildren<OptionsTab>(true);
			// In the menus only the first tab's button is shown, so RB leaves the first tab
			// active.
			Assert.Equal(new[] { true, false }, tabs.Select(t => t.TabButton.gameObject.activeSelf));
			Menus.Tap("RB");
			Assert.Equal(new[] { true, false }, tabs.Select(t => t.gameObject.activeSelf));
			Menus.Tap("Pause");

			Menus.GoTo("Multiplayer", "Next");
			Assert.Equal("Multiplayer Dance", Menus.FsmState);
			options = OpenOptions();
			tabs = options.GetComponentsInChildren<OptionsTab>(true);
			// In a dance both tab buttons show. RB moves to the scoring tab and selects "Flow",
			// and LB comes back to SfxVolume.
			Assert.Equal(new[] { true, true }, tabs.Select(t => t.TabButton.gameObject.activeSelf));
			Menus.Tap("RB");
			Assert.Equal(new[] { false, true }, tabs.Select(t => t.gameObject.activeSelf));
			Assert.Equal("Flow", Menus.Selected.name);
			Menus.Tap("LB");
			Assert.Equal(new[] { true, false }, tabs.Select(t => t.gameObject.activeSelf));
			Assert.Equal("SfxVolume", Menus.Selected.name);
		}
		finally
		{
			Menus.CloseAll();
		}
	}

	static OptionsScreen OpenOptions()
	{
		// Two frames let the pause screen's scene load before it is looked up.
		GlobalSystem.ShowPauseScreen();
		Menus.Frames(2);
		return Object.FindObjectOfType<OptionsScreen>();
	}

	// On a screen with no dialog, cancel asks whether to quit; while that question is open cancel only closes it.
	[Fact]
	public void CancelAsksToQuitOnlyWhenNoDialogIsOpen()
	{
		var root = new GameObject("System");
		root.SetActive(false);
		var quit = Menus.Button(root.transform, "QuitButton");
		// Only the PC-only button stays visible, which the first two asserts check.
		quit.gameObject.AddComponent<PlatformVisibility>().showForPlatform = PlatformVisibility.PlatformVisibilityType.PC;
		var switchOnly = Menus.Child(root, "SwitchHint");
		switchOnly.AddComponent<PlatformVisibility>().showForPlatform = PlatformVisibility.PlatformVisibilityType.SWITCH;
		// The quit button is the object the cancel handling works with.
		root.AddComponent<StandaloneApplicationActions>().cancelButton = quit.gameObject;
		root.SetActive(true);
		try
		{
			Assert.True(quit.gameObject.activeSelf);
			Assert.False(switchOnly.activeSelf);
			Menus.Frames(1);
			// A (cancel) on a screen with no dialog opens the quit question. A second A only
			// closes it and no quit is requested.
			Menus.Tap("A");
			var dialog = Assert.Single(BaseDialog.activeDialogues);
			Assert.Equal("Quit the game?", dialog.editableTextLabel.text);
			Menus.Tap("A");
			Assert.Empty(BaseDialog.activeDialogues);
			Assert.False(Engine.QuitRequested);
		}
		finally
		{
			Object.Destroy(root);
			Menus.CloseAll();
		}
	}

	[Fact]
	public void ControlSchemeChooserSwitchesTheButtonPatternConfig()
	{
		// The standard config is kept so the finally block can restore it for later tests.
		var standard = GameData.Get.buttonPatternConfig;
		var root = new GameObject("ControlScheme");
		root.SetActive(false);
		var dropdown = root.AddComponent<Dropdown>();
		root.AddComponent<ControlSchemeChooser>();
		int changed = 0;
		Action count = () => changed++;
		ControlSchemeChooser.OnControlSchemeChanged += count;
		try
		{
			root.SetActive(true);
			Assert.Equal(new[] { "Standard", "HoldFreezes" }, dropdown.options.Select(o => o.text));
			Assert.Equal(0, dropdown.value);
			// Setting the value swaps GameData's config to the matching entry of
			// availablePatternConfigs and raises the change event once.
			dropdown.value = 1;
			Assert.Same(GameData.Get.availablePatternConfigs[1], GameData.Get.buttonPatternConfig);
			Assert.True(GameData.Get.buttonPatternConfig.holdFreezes);
			Assert.Equal(1, changed);
		}
		finally
		{
			ControlSchemeChooser.OnControlSchemeChanged -= count;
			GameData.Get.buttonPatternConfig = standard;
			Object.Destroy(root);
			Menus.Frames(1);
		}
	}

	static GameState Saved()
	{
#pragma warning disable SYSLIB0011
		using (var s = File.OpenRead(Path.Combine(Application.persistentDataPath, "v1_fk.sav")))
			return (GameState)new BinaryFormatter().Deserialize(s);
#pragma warning restore SYSLIB0011
	}
}
