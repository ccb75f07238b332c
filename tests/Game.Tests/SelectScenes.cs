using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Shared helpers for J7-J10: the scenes the global flow loads and the objects they hold, a fresh save, the flow's states.
public static class SelectScenes
{
	// What the new game's first select holds: the menu, its instructions and a selector over every character.
	public static NewGameFirstCharacterSelect FirstCharacterSelect()
	{
		var root = new GameObject("FirstCharacterSelect");
		root.SetActive(false);
		var first = root.AddComponent<NewGameFirstCharacterSelect>();
		first.instructions = Menus.Child(root, "Instructions");
		Selector(root, PlayerId.SINGLE, CharacterSelector.CharacterSelectorMode.ALL);
		return first;
	}

	// What the story's character select holds: the menu and a selector over the unlocked characters.
	public static CharacterSelectMenu CharacterSelect()
	{
		var root = new GameObject("CharacterSelect");
		root.SetActive(false);
		var menu = root.AddComponent<CharacterSelectMenu>();
		Selector(root, PlayerId.SINGLE, CharacterSelector.CharacterSelectorMode.UNLOCKED);
		return menu;
	}

	// A new game with the given characters unlocked, no dialog open and an event system.
	public static GameState NewGame(params CharacterId[] unlocked)
	{
		Menus.CloseAll();
		Menus.EnsureEventSystem();
		var state = GameState.Get;
		state.InitializeToNewGame();
		foreach (var c in unlocked) state.characters[c].unlocked = true;
		return state;
	}

	// The scenes the global flow loads, built as each scene holds them when it loads (the engine's scene
	// builders); each menu scene has its own event system.
	public static void RegisterScenes()
	{
		Engine.SceneBuilders["MainMenu"] = scene => Menus.BuildMainMenu();
		Engine.SceneBuilders["Extras"] = scene => Menus.BuildExtras();
		Engine.SceneBuilders["Credits"] = scene => Menus.BuildCredits();
		Engine.SceneBuilders["NewGameCharacterSelect"] = scene => Show(FirstCharacterSelect());
		Engine.SceneBuilders["CharacterSelect"] = scene => Show(CharacterSelect());
		Engine.SceneBuilders["Map"] = scene => Show(Map());
		Engine.SceneBuilders["Multiplayer"] = scene => Show(Multiplayer());
		Engine.SceneBuilders["StoryIntro"] = Engine.SceneBuilders["StoryStudio"] = scene => Show(Story());
		Engine.SceneBuilders["LoadingScene"] = Engine.SceneBuilders["LoadingSceneMultiplayer"] = scene => LoadingView();
	}

	static void Show(Component root)
	{
		Menus.EnsureEventSystem();
		root.gameObject.SetActive(true);
	}

	// Run after each test (the test classes' Dispose): a loading sequence the flow began run to its end, open dialogs gone.
	public static void Restore()
	{
		for (int i = 0; i < 300 && (SceneManager.GetSceneByName("LoadingScene").IsValid() || SceneManager.GetSceneByName("LoadingSceneMultiplayer").IsValid()); i++)
			Engine.Step();
		Menus.CloseAll();
	}

	public static T Add<T>(GameObject parent, string name) where T : Component
	{
		return Menus.Child(parent, name).AddComponent<T>();
	}

	public static Slider Stat(GameObject parent, string name)
	{
		var slider = Add<Slider>(parent, name);
		slider.maxValue = 3;
		slider.fillRect = Add<Image>(slider.gameObject, "Fill").GetComponent<RectTransform>();
		return slider;
	}

	// A character view with every part: portrait, full image, name, stats, lock icon and reason, recruit badge.
	public static CharacterView View(GameObject parent)
	{
		var view = Add<CharacterView>(parent, "CharacterView");
		var go = view.gameObject;
		view.characterIcon = Add<Image>(go, "Icon");
		view.characterImage = Add<Image>(go, "Image");
		view.characterName = Add<Text>(go, "Name");
		view.characterStats = Add<CharacterStats>(go, "Stats");
		var stats = view.characterStats.gameObject;
		view.characterStats.topRockStat = Stat(stats, "TopRock");
		view.characterStats.downRockStat = Stat(stats, "DownRock");
		view.characterStats.powerStat = Stat(stats, "Power");
		view.characterStats.freezeStat = Stat(stats, "Freeze");
		view.lockIcon = Menus.Child(go, "Lock");
		view.lockReason = Menus.Child(go, "LockReason");
		view.recruitBadge = Add<CharacterRecruitBadge>(go, "RecruitBadge");
		view.recruitBadge.recruitCountLabel = Add<Text>(view.recruitBadge.gameObject, "Count");
		view.recruitBadge.recruitMaxLabel = Add<Text>(view.recruitBadge.gameObject, "Max");
		return view;
	}

	// One player's selector with its view and ready marker.
	public static CharacterSelector Selector(GameObject parent, PlayerId pid, CharacterSelector.CharacterSelectorMode mode)
	{
		var selector = Add<CharacterSelector>(parent, "Selector" + pid);
		selector.pid = pid;
		selector.selectionMode = mode;
		selector.characterView = View(selector.gameObject);
		selector.ready = Menus.Child(selector.gameObject, "Ready");
		return selector;
	}

	// What the Map scene holds: one container per location (Studio, then the locked Corner), the button
	// and pin templates, the scroll snap, the scene's own tutorial (one lesson), the crown count and the buttons.
	public static MapView Map()
	{
		var templates = new GameObject("Templates");
		templates.SetActive(false);
		var button = Add<Image>(templates, "LocationButton").gameObject;
		Add<Image>(button, "LabelBg");
		var location = button.AddComponent<MapViewLocationButton>();
		location.label = Add<Text>(button, "Label");
		location.lockedIcon = Add<Image>(button, "Lock").gameObject;
		location.rankSummaryGroup = Add<Text>(button, "Ranks").gameObject;
		location.lockedLabelGroup = Add<Text>(button, "Required").gameObject;

		var root = new GameObject("Map");
		root.SetActive(false);
		var map = root.AddComponent<MapView>();
		map.locationButtonPrefab = location;
		map.characterPinPrefab = Pin(templates);
		map.scrollSnap = root.AddComponent<HorizontalScrollSnap>();
		map.mapLocationContainers = new List<MapLocationContainer>();
		foreach (var id in new[] { LocationId.STUDIO, LocationId.CORNER })
			map.mapLocationContainers.Add(new MapLocationContainer { id = id, container = Add<Image>(root, id.ToString()).gameObject });
		map.tutorial = Add<Tutorial>(root, "MapTutorial");
		map.tutorial.flag = TutorialFlag.MAP;
		var lesson = Add<Lesson>(map.tutorial.gameObject, "Lesson");
		lesson.nextObject = Add<TextMeshProUGUI>(lesson.gameObject, "PressToContinue").gameObject;
		map.tutorial.tutorial = new List<TutorialStep> { new TutorialStep { lessonObject = lesson, dismisalDelay = 0.5f } };
		map.crowns = Add<TextMeshProUGUI>(root, "Crowns");
		map.backButton = Menus.Button(root.transform, "Back");
		map.nextButton = Menus.Button(root.transform, "Next");
		map.breakdeckButton = Menus.Button(root.transform, "Breakdeck");
		return map;
	}

	// What the local multiplayer scene holds: the menu over its character, track and confirmation
	// panels, a selector for each player, the track grid and its item template, and the camera.
	public static MultiplayerMenu Multiplayer()
	{
		new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
		var root = new GameObject("Multiplayer");
		root.SetActive(false);
		var menu = root.AddComponent<MultiplayerMenu>();
		menu.cancelButton = Menus.Button(root.transform, "Cancel");
		menu.submitButton = Menus.Button(root.transform, "Submit");
		var characters = Add<MultiplayerCharacterSelectUI>(root, "Characters");
		characters.characterSelectors = new List<CharacterSelector> {
			Selector(characters.gameObject, PlayerId.P1, CharacterSelector.CharacterSelectorMode.ALL),
			Selector(characters.gameObject, PlayerId.P2, CharacterSelector.CharacterSelectorMode.ALL) };

		var tracks = menu.trackSelect = Add<MultiPlayerTrackSelect>(root, "Tracks");
		tracks.gridLayout = Add<GridLayoutGroup>(tracks.gameObject, "Grid");
		tracks.scroller = tracks.gameObject.AddComponent<ScrollRect>();
		tracks.scroller.content = tracks.gridLayout.gameObject.AddComponent<RectTransform>();
		tracks.scroller.content.sizeDelta = new Vector2(300, 200);
		tracks.scroller.viewport = tracks.gameObject.AddComponent<RectTransform>();
		var item = Add<Image>(tracks.gameObject, "Item").gameObject.AddComponent<MultiPlayerTrackSelectItem>();
		item.targetGraphic = item.GetComponent<Image>();
		item.label = Add<TextMeshProUGUI>(item.gameObject, "Label");
		item.recordAnimator = Add<Animator>(item.gameObject, "Record");
		item.recordVinyl = Add<Image>(item.gameObject, "Vinyl");
		item.recordSleeve = Add<Image>(item.gameObject, "Sleeve");
		tracks.prefabTrackSelectItem = item;

		var confirm = Add<MultiplayerConfirmation>(root, "Confirm");
		confirm.P1 = Add<Image>(confirm.gameObject, "P1");
		confirm.P2 = Add<Image>(confirm.gameObject, "P2");
		confirm.Track = Add<Image>(confirm.gameObject, "Track");
		confirm.TrackName = Add<Text>(confirm.gameObject, "TrackName");
		menu.panels = new List<GameObject> { characters.gameObject, tracks.gameObject, confirm.gameObject };
		return menu;
	}

	// What the loading scene holds: the view with its art, loading text, tip and tinted background.
	public static LoadingSceneView LoadingView()
	{
		var root = new GameObject("LoadingScene");
		root.SetActive(false);
		root.AddComponent<CanvasGroup>();
		var view = root.AddComponent<LoadingSceneView>();
		view.art = Menus.Child(root, "Art");
		view.loadingText = Menus.Child(root, "LoadingText");
		view.tip = Add<TextMeshProUGUI>(root, "Tip").gameObject;
		view.colorBg = Add<Image>(root, "Background");
		view.colors = new[] { Color.red, Color.white };
		root.SetActive(true);
		return view;
	}

	static RuntimeAnimatorController.State Screen(string name, string next, params string[] show)
	{
		var state = new RuntimeAnimatorController.State { name = name, show = show.ToList() };
		if (next != null) state.transitions.Add(new RuntimeAnimatorController.Transition { to = next, trigger = "NextScreen" });
		return state;
	}

	// What the intro story scene holds: the controller, its animator (idle, a text screen, a crew
	// screen, done) and the two panels, the crew one with an image per character id up to Scribbles.
	public static StoryController Story()
	{
		var root = new GameObject("StoryIntro");
		root.SetActive(false);
		root.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { states = {
			Screen("Idle", "Text"), Screen("Text", "Crew", "Text"), Screen("Crew", "Done", "Crew"), Screen("Done", null) } };
		var text = Add<StoryTextPanel>(root, "Text");
		text.storyTextKey = "Story/INTRO_1";
		text.textMesh = Add<TextMeshProUGUI>(text.gameObject, "Label");
		var crew = Add<StoryCrewPanel>(root, "Crew");
		crew.characterImages = new[] { "None", "Noogie", "Scribbles" }.Select(n => Menus.Child(crew.gameObject, n)).ToArray();
		var story = root.AddComponent<StoryController>();
		story.musicTrack = "StoryLoops/Intro";
		return story;
	}

	// A map pin: portrait, name and recruit badge.
	public static CharacterPin Pin(GameObject parent)
	{
		var pin = Add<CharacterPin>(parent, "CharacterPin");
		pin.characterIcon = Add<Image>(pin.gameObject, "Icon");
		pin.characterName = Add<TextMeshProUGUI>(pin.gameObject, "Name");
		pin.recruitBadge = Add<CharacterRecruitBadge>(pin.gameObject, "RecruitBadge");
		return pin;
	}
}

// The global flow's states (GlobalFSM.json) the select screens stand in, and those their events lead to.
public static class Flow
{
	public const string NewGame = "NewGame", AfterNewGame = "Intro", AfterStory = "TutorialBasics";
	public const string CharacterSelect = "CharacterSelect", Map = "Map", AfterMap = "Location Cutscene", MainMenu = "MainMenu";
	public const string AfterMultiplayer = "Multiplayer Dance";
}
