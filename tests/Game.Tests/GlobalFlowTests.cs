/*
 * Tests that drive the global PlayMaker flow by sending named events and then read its active
 * state, the active scene and what its actions wrote into the game state. State names change as
 * soon as SendEvent returns, while a requested scene load needs an Engine.Step to take effect.
 * Most tests start by returning to the main menu, and Dispose always does so, closing menus and
 * resetting the current level config, so that the shared game leaves each test at the same point.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using com.galrarex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J3: the global flow FSM (Prefabs/GlobalFSM.json) and the game's PlayMaker actions running in it.
[Collection("Game")]
public class GlobalFlowTests : System.IDisposable
{
	readonly GameFixture game;

	public GlobalFlowTests(GameFixture game) { this.game = game; }

	static PlayMakerFSM Flow => GlobalSystem.Instance.GlobalFSM;

	// Back at the main menu through the flow's own global event, the scene loaded.
	static void ToMainMenu()
	{
		// GlobalMainMenu is a global event, so it reaches the main menu from any state.
		Flow.SendEvent("GlobalMainMenu");
		Engine.Step();
	}

	public void Dispose()
	{
		ToMainMenu();
		Menus.CloseAll();
		GameState.Get.currentLevelPlayConfig = new LevelPlayConfig();
	}

	[Fact]
	public void ANewGameGoesThroughTheTutorialCheckToTheMap()
	{
		var gs = GameState.Get;
		ToMainMenu();
		Assert.Equal("MainMenu", Flow.ActiveStateName);
		// Every flag set and NOOGIE unlocked, so that NewGame's reset to NEW and locked can be
		// seen.
		gs.tutorialFlags = TutorialFlag.ALL;
		gs.characters[CharacterId.NOOGIE].unlocked = true;
		int mark = game.Log.Count;

		Flow.SendEvent("NewGame");
		Assert.Equal("NewGame", Flow.ActiveStateName);
		Assert.Equal(TutorialFlag.NEW, gs.tutorialFlags);
		Assert.False(gs.characters[CharacterId.NOOGIE].unlocked);
		Engine.Step();
		Assert.Equal("NewGameCharacterSelect", SceneManager.GetActiveScene().name);

		// Two Nexts pass through Intro to TutorialBasics, which fills the current level with the
		// tutorial's mode, location, routine and empty crowd.
		Flow.SendEvent("Next");
		Assert.Equal("Intro", Flow.ActiveStateName);
		Flow.SendEvent("Next");
		Assert.Equal("TutorialBasics", Flow.ActiveStateName);
		var level = gs.current;
		Assert.Equal(DanceMode.TUTORIAL, level.danceMode);
		Assert.Equal(LocationId.INFINITY, level.locationId);
		Assert.Equal("Tutorial", level.routine.routineName);
		Assert.Equal(0, level.crowdSize);

		// A prefab is put in the resource cache, and the private static cache is read by
		// reflection once the flow reaches Map, to show that the cache is empty then.
		CachingResources.Load<GameObject>("Prefabs/AlertDialog");
		Flow.SendEvent("Next");
		Assert.Equal("Map", Flow.ActiveStateName);
		var cache = (IDictionary)typeof(CachingResources).GetField("cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Assert.Empty(cache);
		Engine.Step();
		Assert.Equal("Map", SceneManager.GetActiveScene().name);
		Assert.DoesNotContain(game.Log.Skip(mark), l => l.StartsWith("Exception") || l.StartsWith("Error"));
	}

	[Fact]
	public void TheTutorialCheckSaysNoOnceTheBasicsAreDone()
	{
		ToMainMenu();
		Flow.SendEvent("NewGame");
		// With BASICS set, the tutorial check goes straight to Map and sets no dance mode.
		GameState.Get.tutorialFlags = TutorialFlag.BASICS;
		Flow.SendEvent("Tutorial");
		Assert.Equal("Map", Flow.ActiveStateName);
		Assert.Equal(DanceMode.NONE, GameState.Get.current.danceMode);
	}

	[Theory]
	[InlineData(LocationId.STUDIO, "Location Cutscene")]
	[InlineData(LocationId.CORNER, "Dance")]
	public void TheLocationCutsceneLoadsTheStorySceneOrIsSkipped(LocationId location, string then)
	{
		Flow.SendEvent("GlobalMap");
		Engine.Step();
		GameState.Get.current.locationId = location;
		int mark = game.Log.Count;
		Flow.SendEvent("Next");
		Engine.Step();
		Assert.Equal(then, Flow.ActiveStateName);
		Assert.Equal(location == LocationId.STUDIO, Object.FindObjectOfType<StoryController>() != null);
		// Without a story the dance state begins the loading sequence at once.
		Assert.Equal(location == LocationId.STUDIO ? "StoryStudio" : "LoadingScene", SceneManager.GetActiveScene().name);
		// For the Corner the cutscene load fails and logs this error, and the flow moves on to
		// Dance.
		Assert.Equal(location != LocationId.STUDIO, game.Log.Skip(mark).Contains("Error: Failed to load location cutscene, skipping. Original error:"));
		if (location != LocationId.STUDIO)
		{
			// Three seconds let the loading scene bring up the location's own scene and then
			// unload itself.
			Engine.Run(3f);
			Assert.Equal(GameState.Get.current.locationConfig.sceneName, SceneManager.GetActiveScene().name);
			Assert.False(SceneManager.GetSceneByName("LoadingScene").IsValid());
		}
	}

	[Fact]
	public void TheAlertStateShowsTheAlertDialogWithItsText()
	{
		ToMainMenu();
		// Back leaves the flow in MainMenu, but after a step an alert dialog is open.
		Flow.SendEvent("Back");
		Assert.Equal("MainMenu", Flow.ActiveStateName);
		Engine.Step();
		var dialog = BaseDialog.activeDialogues.Last();
		Assert.Equal("AlertDialog(Clone)", dialog.name);
		Assert.Equal("Not implemented yet", dialog.editableTextLabel.text);
		Menus.Tap("B");
		Assert.Empty(BaseDialog.activeDialogues);
	}

	[Fact]
	public void AnEventWithNoTransitionLeavesTheStateAsItIs()
	{
		ToMainMenu();
		int mark = game.Log.Count;
		// Yes has no transition from MainMenu, so the state stays as it is and the flow logs the
		// event as ignored.
		Flow.SendEvent("Yes");
		Assert.Equal("MainMenu", Flow.ActiveStateName);
		Assert.Contains("Log: FSM GlobalFSM: event 'Yes' has no transition from state MainMenu, ignored", game.Log.Skip(mark));
	}
}
