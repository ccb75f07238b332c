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
	static readonly string[] Scenes = { "LoadingScene", "DanceSoloFreestyle", "EnvStudio", "EnvCorner", "DanceFloorBattle" };
	readonly System.Collections.Generic.Dictionary<string, System.Action<Scene>> builders = new System.Collections.Generic.Dictionary<string, System.Action<Scene>>();

	// Scene loads replace the open scenes: the event system is kept, other tests' builders for these scenes are set aside.
	public LoadingAndStoryTests()
	{
		Object.DontDestroyOnLoad(Menus.EnsureEventSystem().gameObject);
		foreach (var name in Scenes)
			if (Engine.SceneBuilders.Remove(name, out var b)) builders[name] = b;
	}

	public void Dispose()
	{
		foreach (var name in Scenes)
		{
			SceneManager.UnloadSceneAsync(name);
			Engine.SceneBuilders.Remove(name);
		}
		foreach (var b in builders) Engine.SceneBuilders[b.Key] = b.Value;
		SelectScenes.Restore();
	}

	// A level with no dance mode set plays solo freestyle: the loading scene shows its view, the dance
	// and location scenes come in additively with the location active, the view fades when they are
	// in, and the loading scene goes.
	[Fact]
	public void LoadingSequenceBringsInTheDanceAndLocationScenes()
	{
		var level = GameState.Get.currentLevelPlayConfig = new LevelPlayConfig { locationId = LocationId.STUDIO };
		LoadingSceneView view = null;
		Engine.SceneBuilders["LoadingScene"] = scene => view = SelectScenes.LoadingView();
		int completed = 0;
		System.Action count = () => completed++;
		GlobalSystem.OnLoadScenesComplete += count;
		bool done = false;
		var system = GlobalSystem.Instance;
		system.StartCoroutine(system.LoadingSequence(() => done = true));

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
		Assert.True(done);
		Assert.False(SceneManager.GetSceneByName("LoadingScene").IsValid());
	}

	// LoadLocation swaps the location scene and makes it active; LoadDanceMode loads its dance scene
	// alone, and asking for the open one again loads nothing.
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

		system.LoadDanceMode(DanceMode.FLOOR_BATTLE);
		Menus.Frames(1);
		system.LoadDanceMode(DanceMode.FLOOR_BATTLE);
		Menus.Frames(1);
		Assert.Equal(new[] { "DanceFloorBattle" }, Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));
	}

	// The intro story: submit completes the typing screen, then steps to the crew screen (showing
	// the unlocked crew), then to the end, and a last submit finishes it and the flow goes on.
	[Fact]
	public void StoryAdvancesOnSubmitAndGoesOnAtTheEnd()
	{
		SelectScenes.NewGame(CharacterId.NOOGIE);
		var flow = SelectScenes.FlowAt(Flow.AfterNewGame);
		var story = SelectScenes.Story();
		story.gameObject.SetActive(true);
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
		Assert.Equal(Flow.AfterNewGame, flow.ActiveStateName);
		Engine.Run(0.5f);
		Assert.Equal(Flow.AfterStory, flow.ActiveStateName);
	}
}
