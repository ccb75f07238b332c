using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.galrarex;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// What a dance scene holds (J11 and the dance modes after it): the Dance subclass, the player Character with its
// feedback pieces, the HUD pieces Dance finds, the camera, the crowd, the chorus game and the results dialog.
// Build takes the global flow into the dance, the scene built when GlobalSystem.LoadingSequence loads it; Begin
// presses start as the game does; Tap/Beats press on the beat through Rewired; Dispose clears it all away.
class DanceScene : IDisposable
{
	public Dance dance;
	public Character player;
	public GameObject hud;
	public readonly List<GameObject> roots = new List<GameObject>();

	// References the scene wires to objects it does not hold, or that belong to other modes.
	static readonly HashSet<string> Skipped = new HashSet<string> {
		"Dance.opponentCharacter", "Dance.targetCanvas", "Character.sfx", "Character.battleIcons", "Character.commandController", "HUDController.flowDisplay",
		"HUDController.playerInfo", "HUDController.opponentInfo", "HUDController.playerBurnMeter", "HUDController.opponentBurnMeter",
		"HUDController.tapModeSelect", "HUDController.balanceSlider", "HUDController.velocitySlider", "HUDController.beatIndicator" };

	// Pooled prefabs the code casts to a subclass.
	static readonly Dictionary<string, Type> Subclass = new Dictionary<string, Type> {
		{ "MoveDisplay.flavorBonusPrefab", typeof(FlavorBonusVisual) }, { "MoveDisplay.flynessBonusPrefab", typeof(FlynessBonusVisual) },
		{ "FlowDisplay.flowBonusPrefab", typeof(FlowBonusVisual) }, { "FlowDisplay.flowFailurePrefab", typeof(FlowFailureVisual) } };

	// The level the map's popup confirms: Noogie at the studio (or the location given) against Scribbles, on the
	// routine the mode plays (the studio's battle and busking ones for those modes).
	public static LevelPlayConfig Level(DanceMode mode = DanceMode.SOLO_FREESTYLE, int routine = -1, LocationId location = LocationId.STUDIO)
	{
		var level = new LevelPlayConfig { locationId = location, danceMode = mode };
		level.SetCharacterForPlayer(PlayerId.SINGLE, CharacterId.NOOGIE);
		if (routine < 0) routine = mode == DanceMode.FLOOR_BATTLE ? 1 : mode == DanceMode.RHYTHM ? 2 : 0;
		level.routine = GameData.Get.GetLocationConfig(location).routines[routine];
		level.opponentCharacterId = CharacterId.SCRIBBLES;
		GameState.Get.currentLevelPlayConfig = level;
		return level;
	}

	// The flow into the dance: a tutorial through a new game's first pick, its intro story ended and the tutorial
	// check; any other mode from the map, its popup confirmed and the location's story, where it has one, ended.
	// The dance state's LoadingSequence loads the scenes; this returns once they are in.
	public static DanceScene Build<T>(DanceMode mode = DanceMode.SOLO_FREESTYLE, Action<DanceScene> more = null, int routine = -1,
		LocationId location = LocationId.STUDIO) where T : Dance
	{
		DanceScene s = null;
		bool loaded = false;
		Action complete = () => loaded = true;
		var sceneName = GameData.Get.GetDanceModeConfig(mode).sceneName;
		Engine.SceneBuilders[sceneName] = scene => s = Make<T>(more);
		GlobalSystem.OnLoadScenesComplete += complete;
		try
		{
			if (mode == DanceMode.TUTORIAL)
			{
				Menus.GoTo("GlobalMainMenu", "NewGame");
				Engine.Run(2f);
				Menus.Tap("B");
				Menus.GoTo("Next");
			}
			else
			{
				Menus.GoTo("GlobalMap");
				Level(mode, routine, location);
				Menus.GoTo("Next");
				if (Menus.FsmState == "Location Cutscene") Menus.GoTo("Next");
			}
			RunUntil(() => loaded, 4f);
			Engine.Step();
		}
		finally
		{
			GlobalSystem.OnLoadScenesComplete -= complete;
			Engine.SceneBuilders.Remove(sceneName);
		}
		return s;
	}

	// A dance scene the engine opens as its first scene, named after its Dance (no flow leads to it), on the map's level.
	public static DanceScene Open<T>(DanceMode mode, Action<DanceScene> more) where T : Dance
	{
		Level(mode);
		DanceScene s = null;
		Engine.SceneBuilders[typeof(T).Name] = scene => s = Make<T>(more);
		SceneManager.LoadScene(typeof(T).Name);
		Engine.Step();
		Engine.SceneBuilders.Remove(typeof(T).Name);
		Engine.Step();
		return s;
	}

	// The dance scene's objects, built as the scene loads.
	public static DanceScene Make<T>(Action<DanceScene> more) where T : Dance
	{
		var s = new DanceScene();
		Menus.EnsureEventSystem();
		var playerGo = s.Root("Player");
		playerGo.tag = "Player";
		s.player = playerGo.AddComponent<Character>();
		s.player.id = CharacterId.NOOGIE;
		s.player.characterSpriteContainer = Node("Sprites", playerGo.transform);
		s.player.colorSprite = Node("Color", s.player.characterSpriteContainer.transform).AddComponent<SpriteRenderer>();
		s.player.shadowSprite = Node("Shadow", s.player.characterSpriteContainer.transform).AddComponent<SpriteRenderer>();
		s.Fill(s.player, 0);
		// The input metronome's beat markers are sprites.
		foreach (var beat in s.player.inputMetronome.beats) beat.AddComponent<SpriteRenderer>();

		s.hud = s.Root("HUD");
		s.hud.AddComponent<Canvas>();
		foreach (var t in new[] { typeof(StartScreen), typeof(BeatMeter), typeof(MeterDisplayControl), typeof(ScoreDisplay), typeof(MoveDisplay),
			typeof(FlowDisplay), typeof(CrowdRequests), typeof(InstructionMessage), typeof(WarningMessage), typeof(HUDController) })
			s.Fill(Node(t.Name, s.hud.transform).AddComponent(t), 0);
		ChorusScene.Countdown(s.hud.transform);
		s.hud.GetComponentInChildren<HUDController>(true).flowDisplay = s.hud.GetComponentInChildren<FlowDisplay>(true);

		var camera = s.Root("BattleCamera");
		camera.AddComponent<Camera>();
		camera.AddComponent<com.galrarex.BattleCamera>();
		var crowd = s.Root("Crowd").AddComponent<CrowdControl>();
		crowd.crewCharacters = new List<CrowdAnimator>();
		for (int i = 0; i < 5; i++) Node("Fan" + i, crowd.transform).AddComponent<CrowdAnimator>().gameObject.AddComponent<SpriteRenderer>();
		s.roots.Add(ChorusScene.Build(8).gameObject);

		var danceGo = s.Root("Dance");
		s.dance = danceGo.AddComponent<T>();
		s.dance.playerCharacter = s.player;
		var results = Resources.Load<GameObject>("Prefabs/ResultsDialog");
		if (results != null)
		{
			s.dance.resultsDialog = UnityEngine.Object.Instantiate(results).GetComponent<ResultsDialog>();
			s.roots.Add(s.dance.resultsDialog.gameObject);
		}
		more?.Invoke(s);
		s.Fill(s.dance, 0);
		// The scene's roots come in as a scene loads: all active before any of them wakes (the dancer, then the dance).
		var loading = new GameObject("Loading");
		loading.SetActive(false);
		var all = new[] { playerGo, danceGo, s.hud, camera, crowd.gameObject };
		foreach (var r in all) { r.transform.SetParent(loading.transform, false); r.SetActive(true); }
		loading.SetActive(true);
		foreach (var r in all) r.transform.SetParent(null, false);
		UnityEngine.Object.DestroyImmediate(loading);
		return s;
	}

	// The start screen's button, if it still waits.
	public void Begin(bool pressStart = true)
	{
		if (pressStart && dance.startScreen && dance.startScreen.gameObject.activeInHierarchy) dance.startScreen.startButton.onClick.Invoke();
		Engine.Step();
	}

	// One press of a pad button, held for a frame.
	public static void Tap(string action)
	{
		var pad = ReInput.players.GetPlayer(0);
		pad.Press(action);
		Engine.Step();
		pad.Release(action);
	}

	// A press on each of the next beats (0.5 s at 120 BPM), the frames between them run.
	public static void Beats(string action, int count)
	{
		for (int i = 0; i < count; i++)
		{
			Tap(action);
			Engine.Run(0.5f - Engine.FrameTime);
		}
	}

	public static void RunUntil(Func<bool> done, float maxSeconds)
	{
		for (float t = 0; t < maxSeconds && !done(); t += Engine.FrameTime) Engine.Step();
	}

	public void Dispose()
	{
		foreach (var r in roots) if (r != null) UnityEngine.Object.Destroy(r);
		AudioManager.Get.ClearKoreographies();
		AudioManager.Get.ClearBattleMusic();
		Engine.Run(1.5f);
		Time.timeScale = 1f;
	}

	internal GameObject Root(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		roots.Add(go);
		return go;
	}

	internal static GameObject Node(string name, Transform parent)
	{
		var go = new GameObject(name);
		go.AddComponent<RectTransform>();
		go.transform.SetParent(parent, false);
		return go;
	}

	// Sets every reference the inspector would set and is still empty: a child object with the component asked for.
	internal void Fill(Component c, int depth)
	{
		var game = typeof(Dance).Assembly;
		for (var k = c.GetType(); k != null && k.Assembly == game; k = k.BaseType)
			foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.GetValue(c) != null) continue;
				var key = k.Name + "." + f.Name;
				if (Skipped.Contains(key)) continue;
				if (f.FieldType == typeof(Character)) { f.SetValue(c, player); continue; }
				var item = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) ? f.FieldType.GetGenericArguments()[0] : null;
				if (f.FieldType == typeof(Sprite)) continue;
				var made = Make(Subclass.TryGetValue(key, out var sub) ? sub : item ?? f.FieldType, f.Name, c.transform, depth);
				if (made == null) continue;
				if (item == null) f.SetValue(c, made);
				else if (f.FieldType.IsArray) { var a = Array.CreateInstance(item, 1); a.SetValue(made, 0); f.SetValue(c, a); }
				else { var list = (IList)Activator.CreateInstance(f.FieldType); list.Add(made); f.SetValue(c, list); }
			}
	}

	object Make(Type t, string name, Transform parent, int depth)
	{
		if (depth > 5) return null;
		if (t == typeof(Sprite)) return Resources.Load<Sprite>("Art/" + name);
		if (t == typeof(GameObject)) return Node(name, parent);
		if (t == typeof(Transform) || t == typeof(RectTransform)) return Node(name, parent).transform;
		if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || typeof(Character).IsAssignableFrom(t)) return null;
		var go = Node(name, parent);
		var made = go.GetComponent(t) ?? go.AddComponent(t);
		if (made is TextMeshProUGUI) go.AddComponent<TextEffectColor>();
		if (made is MoveNameDisplay) go.AddComponent<CanvasGroup>();
		if (made is Slider slider) slider.handleRect = Node("Handle", go.transform).GetComponent<RectTransform>();
		Fill(made, depth + 1);
		return made;
	}
}
