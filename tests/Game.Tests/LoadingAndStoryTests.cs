using System.Linq;
using com.galrarex;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// J10: loading and story.
[Collection("Game")]
public class LoadingAndStoryTests : System.IDisposable
{
	public void Dispose()
	{
		SelectScenes.Restore();
	}

	// The flow's dance state after the map: a level with no dance mode set plays solo freestyle, the
	// loading scene shows its view, the dance and location scenes come in additively with the location
	// active, the view fades when they are in, and the loading scene goes.
	[Fact]
	public void LoadingSequenceBringsInTheDanceAndLocationScenes()
	{
		Menus.GoTo("GlobalMap");
		var level = GameState.Get.currentLevelPlayConfig = new LevelPlayConfig { locationId = LocationId.STUDIO };
		int completed = 0;
		System.Action count = () => completed++;
		GlobalSystem.OnLoadScenesComplete += count;
		Menus.GoTo("Next", "Next");
		Assert.Equal("Dance", Menus.FsmState);
		var view = Object.FindObjectOfType<LoadingSceneView>();

		Engine.Run(1.2f);
		Assert.Equal(DanceMode.SOLO_FREESTYLE, level.danceMode);
		Assert.True(SceneManager.GetSceneByName("LoadingScene").isLoaded);
		Assert.True(view.art.activeSelf && view.tip.activeSelf);
		Assert.False(SceneManager.GetSceneByName("DanceSoloFreestyle").IsValid());

		Engine.Run(1f);
		GlobalSystem.OnLoadScenesComplete -= count;
		Assert.Equal(1, completed);
		Assert.True(SceneManager.GetSceneByName("DanceSoloFreestyle").isLoaded);
		Assert.Equal("EnvStudio", SceneManager.GetActiveScene().name);
		Assert.False(view.art.activeSelf);
		Engine.Run(0.6f);
		Assert.False(SceneManager.GetSceneByName("LoadingScene").IsValid());
	}

	// LoadLocation swaps the location scene and makes it active, and NONE only clears it; LoadDanceMode
	// loads its dance scene alone, and asking for the open one again loads nothing.
	[Fact]
	public void LocationAndDanceModeScenesAreSwapped()
	{
		var system = GlobalSystem.Instance;
		system.LoadLocation(LocationId.STUDIO);
		Menus.Frames(2);
		system.LoadLocation(LocationId.CORNER);
		Menus.Frames(2);
		Assert.False(SceneManager.GetSceneByName("EnvStudio").IsValid());
		Assert.Equal("EnvCorner", SceneManager.GetActiveScene().name);
		system.LoadLocation(LocationId.NONE);
		Menus.Frames(2);
		Assert.False(SceneManager.GetSceneByName("EnvCorner").IsValid());

		system.LoadDanceMode(DanceMode.FLOOR_BATTLE);
		Menus.Frames(1);
		system.LoadDanceMode(DanceMode.FLOOR_BATTLE);
		Menus.Frames(1);
		Assert.Equal(new[] { "DanceFloorBattle" }, Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));
	}

	// A new game's first pick leads to the intro story: submit completes the typing screen, then steps
	// to the crew screen (showing the unlocked crew), then to the end, and a last submit finishes it
	// and the flow goes on.
	[Fact]
	public void StoryAdvancesOnSubmitAndGoesOnAtTheEnd()
	{
		SelectScenes.NewGame();
		Menus.GoTo("GlobalMainMenu", "NewGame");
		Engine.Run(2f);
		Menus.Tap("B");
		Menus.Frames(1);
		Assert.Equal(Flow.AfterNewGame, Menus.FsmState);
		var story = Object.FindObjectOfType<StoryController>();
		Engine.Run(0.6f);
		var text = story.GetComponentInChildren<StoryTextPanel>();
		var crew = story.transform.Find("Crew").gameObject;
		Assert.True(text.gameObject.activeSelf);
		Assert.False(crew.activeSelf);
		Assert.NotEqual("A NEW CREW IS STARTING OUT.", text.textMesh.text);

		Menus.Tap("B");
		Assert.Equal("A NEW CREW IS STARTING OUT.", text.textMesh.text);
		Engine.Run(0.3f);
		Menus.Tap("B");
		Assert.True(crew.activeSelf);
		Assert.Equal(new[] { false, true, false }, crew.GetComponent<StoryCrewPanel>().characterImages.Select(i => i.activeSelf));
		Engine.Run(1.1f);
		Menus.Tap("B");
		Engine.Run(0.3f);
		Menus.Tap("B");
		Assert.Equal(Flow.AfterNewGame, Menus.FsmState);
		Engine.Run(0.5f);
		Assert.Equal(Flow.AfterStory, Menus.FsmState);
	}
}
