using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Shared helpers for J7-J10: the objects the select, map, track select and story scenes hold, a fresh save, the flow.
public static class SelectScenes
{
	static PlayMakerFSM gameFlow;
	static readonly List<Object> made = new List<Object>();

	// A root the test built, destroyed by Restore.
	public static T Made<T>(T root) where T : Object
	{
		made.Add(root);
		return root;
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

	// The game's global flow (GlobalFSM.json) without its state actions, standing in `state`, so the
	// events a screen sends move it as the game defines; Restore puts the game's own back.
	public static PlayMakerFSM FlowAt(string state)
	{
		gameFlow = gameFlow ?? GlobalSystem.Instance.GlobalFSM;
		var go = new GameObject("GlobalFSM");
		go.SetActive(false);
		var fsm = go.AddComponent<PlayMakerFSM>();
		fsm.startState = state;
		fsm.globalTransitions = gameFlow.globalTransitions;
		fsm.states = gameFlow.states.Select(s => new PlayMakerFSM.StateDef { name = s.name, transitions = s.transitions }).ToList();
		fsm.Fsm.Start();
		RewardsScene.SetFlow(fsm);
		return fsm;
	}

	// Run after each test (the test classes' Dispose): the game's flow back, built roots and open dialogs gone.
	public static void Restore()
	{
		if (gameFlow != null && GlobalSystem.Instance.GlobalFSM != gameFlow) Object.Destroy(RewardsScene.SetFlow(gameFlow).gameObject);
		foreach (var o in made)
			if (o != null) Object.Destroy(o is Component c ? c.gameObject : o);
		made.Clear();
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
	// and pin templates, the scroll snap, the scene's own tutorial, the crown count and the buttons.
	public static MapView Map()
	{
		var templates = Made(new GameObject("Templates"));
		templates.SetActive(false);
		var button = Add<Image>(templates, "LocationButton").gameObject;
		Add<Image>(button, "LabelBg");
		var location = button.AddComponent<MapViewLocationButton>();
		location.label = Add<Text>(button, "Label");
		location.lockedIcon = Add<Image>(button, "Lock").gameObject;
		location.rankSummaryGroup = Add<Text>(button, "Ranks").gameObject;
		location.lockedLabelGroup = Add<Text>(button, "Required").gameObject;

		var root = Made(new GameObject("Map"));
		root.SetActive(false);
		var map = root.AddComponent<MapView>();
		map.locationButtonPrefab = location;
		map.characterPinPrefab = Pin(templates);
		map.scrollSnap = root.AddComponent<HorizontalScrollSnap>();
		map.mapLocationContainers = new List<MapLocationContainer>();
		foreach (var id in new[] { LocationId.STUDIO, LocationId.CORNER })
			map.mapLocationContainers.Add(new MapLocationContainer { id = id, container = Add<Image>(root, id.ToString()).gameObject });
		map.tutorial = Add<Tutorial>(root, "MapTutorial");
		map.tutorial.tutorial = new List<TutorialStep>();
		map.crowns = Add<TextMeshProUGUI>(root, "Crowns");
		map.backButton = Menus.Button(root.transform, "Back");
		map.nextButton = Menus.Button(root.transform, "Next");
		map.breakdeckButton = Menus.Button(root.transform, "Breakdeck");
		return map;
	}

	// What the single player track select holds: the menu, its item template (icon, button, title, five stars) and the list.
	public static SinglePlayerTrackSelect TrackSelect()
	{
		var root = Made(new GameObject("TrackSelect"));
		root.SetActive(false);
		var select = root.AddComponent<SinglePlayerTrackSelect>();
		select.routineContainer = Menus.Child(root, "Routines");
		var item = Add<SinglePlayerTrackSelectItem>(root, "Item");
		item.routineIcon = Add<Image>(item.gameObject, "Icon");
		item.button = Menus.Button(item.transform, "Button");
		item.titleText = Add<TextMeshProUGUI>(item.gameObject, "Title");
		item.stars = Add<AbstractGraphicRankView>(item.gameObject, "Stars");
		for (int i = 0; i < 5; i++) Add<Image>(item.stars.gameObject, "Star" + i);
		select.routineItemPrefab = item;
		return select;
	}

	// What the local multiplayer scene holds: the menu over its character, track and confirmation
	// panels, a selector for each player, the track grid and its item template, and the camera.
	public static MultiplayerMenu Multiplayer()
	{
		Made(new GameObject("Camera") { tag = "MainCamera" }).AddComponent<Camera>();
		var root = Made(new GameObject("Multiplayer"));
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
		var root = Made(new GameObject("StoryIntro"));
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
	public const string NewGame = "NewGame", AfterNewGame = "Intro", AfterStory = "IsFTUE";
	public const string CharacterSelect = "CharacterSelect", Map = "Map", AfterMap = "Location Cutscene", MainMenu = "MainMenu";
	public const string Multiplayer = "Multiplayer", AfterMultiplayer = "Multiplayer Dance";
}
