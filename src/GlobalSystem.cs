/*
 * Sets up the game-wide services when this singleton wakes, then offers scene-loading, pause and
 * dialog helpers. Awake loads the GameState and creates the metronome, AudioManager, global
 * PlayMaker FSM and, when needed, a Rewired input manager from Resources prefabs, all as children
 * of this object; asset bundle setup runs alongside it as a coroutine. Start switches on the FSM,
 * sets isReady, raises OnGlobalSystemLoadComplete and schedules a DeepClean after every scene
 * load. LoadingSequence swaps to a loading scene, loads the dance-mode and location scenes
 * additively, waits for both, then unloads the loading scene. The static helpers open dialogs and
 * send back-navigation either to the topmost dialog or to GlobalFSM.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.galrarex;
using com.galrarex.platform.desktop;
using com.galrarex.rumble;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using AssetBundles;
using I2.Loc;
using Rewired;

/**
 * The GlobalSystem class is responsible for handling all resource loading, cleanup, and other tasks that need to be
 * defined before and/or throughout the entire project execution.
 * 
 * WARNING: WORK WITH CAUTION! Since GlobalSystem interacts closely with a LOT of components and systems in the project,
 * making many changes can be risky and require very thorough testing to ensure stability and avoid side effects
 * and nasty bugs/errors.
 * 
 * ADDITIONAL INFO:
 * 		- All GlobalSystem references are included in a prefab SET PER SCENE
 * 		- All system resources are expected to be found as PREFABS in the "RESOURCES" folder
 */

public class GlobalSystem : Singleton<GlobalSystem>
{
	private const bool CLEAN_RESOURCES = true;
	[Header("System Constants")]
	public const float DEFAULT_FRAMERATE = 12;
	/// <summary>
	/// Tempo given to the metronome when Awake starts it.
	/// </summary>
	public const int DEFAULT_BPM = 120;
	/// <summary>
	/// Event names for GlobalFSM; NavigateBack and ReturnToPreviousMenu send FSM_BACK_EVENT.
	/// </summary>
	public const string FSM_BACK_EVENT = "Back";
	public const string FSM_NEXT_EVENT = "Next";

	[Header("AudioManager Reference")]
	public GameObject AudioManagerPrefab;

	/// <summary>
	/// Each static event starts with an empty handler, so it can be raised without a null check
	/// even when nothing subscribes.
	/// </summary>
	public static event Action OnGlobalSystemLoadComplete = (() => { });

	public static event Action OnLoadScenesComplete = (() => { });

	public static event Action OnRestart = (() => { });

	/// <summary>
	/// Receives the new paused state; the Paused setter raises it after audio, time scale and
	/// videos have changed.
	/// </summary>
	public static event Action<bool> OnPause = (bool b) => { };

	// Persistent references
	public com.galrarex.AudioManager audioManager { get; private set; }

	[Header("Metronome Reference")]
	public GameObject metronomePrefab;
	public Metronome metronome { get; private set; }

	[Header("Global FSM Prefab")]
	public GameObject GlobalFsmPrefab;

	public GameState gameState { get; internal set; }

	public PlayMakerFSM GlobalFSM { get; private set; }

	[Header("PlayFab Manager Prefab")]
	public GameObject PlayFabManagerPrefab;

	public RumbleManager rumbleManager { get; private set; }

	/// <summary>
	/// Reads as paused whenever timeScale is zero or less, no matter who set it. Unpausing writes
	/// 1, so any other time scale is lost. The setter needs audioManager, which Awake creates.
	/// </summary>
	public bool Paused
	{
		get { return Time.timeScale <= 0; }
		set
		{
			audioManager.SetPaused(value);
			Time.timeScale = value ? 0 : 1;
			// Only video players present in the loaded scenes at this moment are paused or
			// resumed.
			FindObjectsOfType<MultiplatformVideoPlayer>().Each(vp => vp.Pause(value));
			OnPause(value);
		}
	}

	private Rewired.InputManager rewiredInputManager;

	/// <summary>
	/// isReady turns true in Start just before OnGlobalSystemLoadComplete fires.
	/// isAssetBundleManagerReady is set by its own coroutine and may become true after Start.
	/// </summary>
	[HideInInspector] public bool isEditorGenerated = false;
	[HideInInspector] public int currentSnap;
	[HideInInspector] public bool isReady = false;

	[HideInInspector]
	public bool isAssetBundleManagerReady = false;

	private FloorKidsInitializer currSceneState;

	private int fakeNum;

	protected GlobalSystem()
	{
	}

	public void Init()
	{
		if (fakeNum==0) fakeNum=1;
	}

	private void Awake()
	{
		Debug.Log("GlobalSystem Awake");
		
		// Fixed at 60 here.
		Application.targetFrameRate = 60; 
		
		// Routes every Unity log message to ApplicationOnLogMessageReceived for the lifetime of
		// the app.
		Application.logMessageReceived += ApplicationOnLogMessageReceived;
		
		// Steam Init (must be called here due to Steam's callbacks)
		if (SteamManager.Initialized)
		{
			Debug.Log("Initialized SteamAPI.");
		}

		// Load Gamestate
		gameState = new GameState();
		// The state is loaded before achievements are registered against it.
		gameState.Load();
		gameState.RegisterAchievements();

		// Load Metronome
		metronomePrefab = ResourcesUtil.LoadPrefab("Metronome", typeof(GameObject)) as GameObject;

		// The metronome is created only if its prefab was found; otherwise the metronome property
		// stays null.
		if (metronomePrefab != null)
		{
			var metronomeGo = Instantiate(metronomePrefab, Vector3.zero, Quaternion.identity);
			metronomeGo.transform.SetParent(this.transform, false);
			metronome = metronomeGo.GetComponent<Metronome>();
			// Starts at DEFAULT_BPM, which is 120.
			metronome.StartMetronome(4, 4, DEFAULT_BPM);
		}

        // Set the audio buffer size:
        AudioConfiguration aConfig = AudioSettings.GetConfiguration();
        aConfig.dspBufferSize = 512;
        // Applied before the AudioManager is created, so nothing spawned here is playing when the
        // audio system resets.
        AudioSettings.Reset(aConfig);
        Debug.Log($"Audio buffer size set to {aConfig.dspBufferSize}");

        // Load Audiomanager
		AudioManagerPrefab = ResourcesUtil.LoadPrefab("AudioManager", typeof(GameObject)) as GameObject;
        // Parented without keeping world position, and renamed to the prefab name so the object
        // loses the "(Clone)" suffix.
        audioManager = Instantiate(AudioManagerPrefab).GetComponent<AudioManager>();
        audioManager.transform.SetParent(transform, false);
        audioManager.name = AudioManagerPrefab.name;

        // Load Global FSM
        GlobalFsmPrefab = ResourcesUtil.LoadPrefab("GlobalFSM", typeof(GameObject)) as GameObject;
        // Start activates this object's GameObject, so the FSM's states begin only after Awake has
        // finished.
        GlobalFSM = Instantiate<GameObject>(GlobalFsmPrefab).GetComponent<PlayMakerFSM>();
        GlobalFSM.transform.SetParent(transform, false);
        GlobalFSM.name = GlobalFsmPrefab.name;

		// Setup AssetBundleManager
		StartCoroutine(InitializeAssetBundleManager());

		// Preloading stuff and other heavy assets
		ResourcesUtil.LoadPrefab("BuskingConfirmPopup", null);
		Debug.Log("BuskingConfirmPopup preloaded");

		// Load input managers
		rewiredInputManager = FindObjectOfType<Rewired.InputManager>();

        // Create Rewired Manager if none has been instantiated yet
		if (rewiredInputManager == null)
		{
			Debug.Log("No Rewired Input Manager found, create new instance");
			var prefab = ResourcesUtil.LoadPrefab("RewiredInputManager", typeof(GameObject)) as GameObject;
			rewiredInputManager = Instantiate(prefab).GetComponent<Rewired.InputManager>();
			rewiredInputManager.transform.SetParent(this.transform, false);
			rewiredInputManager.name = prefab.name;
			rewiredInputManager.gameObject.AddComponent<RewiredGamepadInputAdapter>();
		}

		Debug.Log("Gamepad Input Managers Initialized.");

		// Added to this GameObject, so it persists with it.
		rumbleManager = this.gameObject.AddComponent<RewiredRumbleManager>();

		GameState.Get.currentLevelPlayConfig = new LevelPlayConfig();
    }

   

	/// <summary>
	/// Debug builds return at once. In other builds every message except LogType.Log (warnings,
	/// errors, asserts, exceptions) is written to standard output with a short timestamp and its
	/// stack trace.
	/// </summary>
	private void ApplicationOnLogMessageReceived(string condition, string stackTrace, LogType logType)
	{
		if (Debug.isDebugBuild) return;
		
		if (logType != LogType.Log)
		{
			Console.WriteLine($"[{logType}] at {DateTime.Now.ToShortTimeString()}:");
			Console.WriteLine(condition);
			Console.WriteLine(stackTrace);
		}
	}

	// Use this for initialization
	private void Start()
	{
		GlobalFSM.gameObject.SetActive(true);
		
		Debug.Log("GlobalSystem Ready!");

		// Each scene load, additive ones included, schedules DeepClean one second later; calls
		// made while a clean is running are ignored.
		SceneManager.sceneLoaded +=
			(scene, loadMode) => Invoke(nameof(DeepClean), 1);
		
		isReady = true;
		OnGlobalSystemLoadComplete();
	}



	/// <summary>
	/// True from the start of a clean until five real seconds after it ends. DeepClean calls in
	/// that window are dropped rather than queued, so of the three loads in LoadingSequence usually
	/// only the first leads to a clean.
	/// </summary>
	bool _deepCleanWorking;

	public void DeepClean()
	{
		if (_deepCleanWorking) return;

		StartCoroutine(DeepCleanInternal());
	}

	private IEnumerator DeepCleanInternal()
	{
		_deepCleanWorking = true;
		Debug.Log("<color='green'>Cleaning unused resources after scene load...</color>");

		// The logged amount is total allocated bytes before minus after, measured across the asset
		// unload and the garbage collection.
		var startMem = Profiler.GetTotalAllocatedMemoryLong();
		var working = Resources.UnloadUnusedAssets();
		yield return new WaitUntil(() => working.isDone);
		
		// Collection runs at the end of a frame, after the asset unload has completed.
		yield return new WaitForEndOfFrame();
		GC.Collect();
		
		Debug.LogFormat("<color='green'>Deep clean done. Freed {0}</color>", (startMem - Profiler.GetTotalAllocatedMemoryLong()).ToPrettyByteSize());

		// Realtime wait, so the cooldown also runs out while Paused sets timeScale to 0.
		yield return new WaitForSecondsRealtime(5);
		_deepCleanWorking = false;
	}

	/// <summary>
	/// Marks this object as surviving scene loads, which keeps the coroutine and every child
	/// service created in Awake alive.
	/// </summary>
	protected IEnumerator InitializeAssetBundleManager()
	{
		// Don't destroy this gameObject as we depend on it to run the loading script.
		DontDestroyOnLoad(gameObject);

		// Set the target Asset Bundle directory per platform
		AssetBundleManager.SetSourceAssetBundleDirectory(Path.Combine("/AssetBundles", Utility.GetPlatformName()));
		
		// Initialize can return null; in that case nothing is awaited.
		var request = AssetBundleManager.Initialize();
		if (request != null)
			yield return StartCoroutine(request);

		// The only active variant is the lowercase platform name.
		var activeVariants = new[] { $"{Utility.GetPlatformName().ToLower()}" };

		AssetBundleManager.ActiveVariants = activeVariants;
		isAssetBundleManagerReady = true;
	}

	/// <summary>
	/// Yields until every step is done, so it must run through StartCoroutine. The optional
	/// callback runs last, after the loading scene is unloaded.
	/// </summary>
	public IEnumerator LoadingSequence(Action callback = null)
	{
		GC.Collect();

		var levelConfig = GameState.Get.currentLevelPlayConfig;
		
		// Fixes issues with future dance modes not being set for
		// some reason when it gets to this point (in the past).
		if (levelConfig.danceMode == DanceMode.NONE)
		{
			// A NONE dance mode becomes SOLO_FREESTYLE before the configs below are read.
			levelConfig.danceMode = DanceMode.SOLO_FREESTYLE;
		}

		var locationConfig = levelConfig.locationConfig;
		var danceModeConfig = levelConfig.danceModeConfig;

		Debug.LogWarning($"LOADING - CurrentDanceMode: {danceModeConfig.id} (scene={danceModeConfig.sceneName}), CurrentLocation: {locationConfig.id} (scene={locationConfig.sceneName})");

		// Load Loading Scene
		var loadingSceneName = (levelConfig.danceMode == DanceMode.FLOOR_BATTLE)? "LoadingSceneMultiplayer" : "LoadingScene";

		// Single-mode load, so every other open scene is unloaded and only the loading scene
		// remains.
		yield return SceneManager.LoadSceneAsync(loadingSceneName);

		// Scaled time: this wait does not end while Paused is true.
		yield return new WaitForSeconds(2);

		// Load Corresponding Dance Scene
		SceneManager.LoadSceneAsync(danceModeConfig.sceneName, LoadSceneMode.Additive);

		// Load Location
		SceneManager.LoadSceneAsync(locationConfig.sceneName, LoadSceneMode.Additive);

		// Each scene is made active once it has loaded; the location scene goes second, so it ends
		// up as the active scene.
		yield return StartCoroutine(WaitForSceneLoad(SceneManager.GetSceneByName(danceModeConfig.sceneName), true));
		yield return StartCoroutine(WaitForSceneLoad(SceneManager.GetSceneByName(locationConfig.sceneName), true));
		// Raised while the loading scene is still open.
		OnLoadScenesComplete();

		// Unload Loading Scene
		yield return new WaitForSeconds(0.5f);
		yield return SceneManager.UnloadSceneAsync(loadingSceneName);
		callback?.Invoke();
	}

	private void OnApplicationQuit()
	{
		Debug.Log("Application Quit");

		if (gameState != null)
			gameState.Cleanup();
	}

	/// <summary>
	/// Unloads every scene whose name starts with "Env", then loads the location scene additively
	/// and makes it active. LocationId.NONE only clears.
	/// </summary>
	public void LoadLocation(LocationId loc)
	{
		ClearScenesWithPrefix("Env");

		if (loc != LocationId.NONE)
		{
			Debug.Log("Loading location: " + GameData.Get.GetLocationConfig(loc).name + " (scene=" + GameData.Get.GetLocationConfig(loc).sceneName + ")");
			StartCoroutine(StartSceneAsActive(GameData.Get.GetLocationConfig(loc).sceneName));
		}
	}

	/// <summary>
	/// Does nothing if the target scene is already loaded. Otherwise it unloads scenes prefixed
	/// "Dance", then loads the new scene in single mode, which replaces all open scenes.
	/// </summary>
	public void LoadDanceMode(DanceMode mode)
	{
		var scene = GameData.Get.GetDanceModeConfig(mode).sceneName;
		if (!SceneManager.GetSceneByName(scene).IsValid())
		{
			ClearScenesWithPrefix("Dance");
			Debug.Log("Loading dance mode: " + mode + " (scene=" + scene + ")");
			SceneManager.LoadSceneAsync(scene);
		}
	}

	/// <summary>
	/// Prefix matching is case-sensitive; each match is unloaded asynchronously without waiting.
	/// </summary>
	public void ClearScenesWithPrefix(string prefix)
	{
		Scene scene;

		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			scene = SceneManager.GetSceneAt(i);
			if (scene.name.StartsWith(prefix))
			{
				Debug.Log("Clearing scene: " + scene.name);
				SceneManager.UnloadSceneAsync(scene.name);
			}
		}
	}

	/// <summary>
	/// A snapshot in SceneManager index order; later loads or unloads do not change it.
	/// </summary>
	public List<Scene> GetAllScenes()
	{
		List<Scene> scenes = new List<Scene>();

		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			scenes.Add(SceneManager.GetSceneAt(i));
		}

		return scenes;
	}

	/// <summary>
	/// Polls once per frame until the scene is loaded. With makeActive set, it waits one more frame
	/// before making the scene active.
	/// </summary>
	public IEnumerator WaitForSceneLoad(Scene scene, bool makeActive = false)
	{
		while (scene.isLoaded == false)
		{
			yield return null;
		}

		if (makeActive)
		{
			yield return null;
			SceneManager.SetActiveScene(scene);
		}
	}

	/// <summary>
	/// Makes the scene active once its additive load has completed.
	/// </summary>
	IEnumerator StartSceneAsActive(string sceneName)
	{
		yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
		SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
	}

	/// <summary>
	/// Returns null, and opens nothing, when an object of type T already exists; otherwise the
	/// prefab named after T is opened.
	/// </summary>
	public static T ShowDialog<T>(Action onClose = null, Action onConfirm = null) where T : BaseDialog
	{
		Type dialogType = typeof(T);
		
		// only allow dialogs of the same kind to open (and prevent overlapping dialogs of the same type)
		if(FindObjectOfType(dialogType) != null) return null;

		return Util.ShowBaseDialog(dialogType.Name, onClose, onConfirm) as T;
	}

	/// <summary>
	/// No duplicate check, unlike the generic overload.
	/// </summary>
	public static void ShowDialog(string prefabName, Action onClose = null)
	{
		Util.ShowBaseDialog(prefabName, onClose);
	}

	/// <summary>
	/// Sets the label only if the AlertDialog has an editable text label.
	/// </summary>
	public static void ShowAlertDialog(string label, Action onClose = null)
	{
		var prefab = Util.ShowBaseDialog("AlertDialog", onClose);

		if (prefab.editableTextLabel != null)
			prefab.editableTextLabel.text = label;
	}

	/// <summary>
	/// Closes the most recently added active dialog if there is one; only when no dialog is open
	/// does the Back event reach GlobalFSM.
	/// </summary>
	public static void NavigateBack(Action onClose = null)
	{
		if (BaseDialog.activeDialogues.Count > 0)
		{
			BaseDialog.activeDialogues[BaseDialog.activeDialogues.Count - 1].Close();
		}
		else
		{
			Instance.GlobalFSM.SendEvent(GlobalSystem.FSM_BACK_EVENT);
		}
	}

	/// <summary>
	/// Opens a confirmation dialog. On confirm it aborts the dance and sends Back. The label
	/// depends on GlobalFSM's active state name, with EXIT_DANCE_ROUND for any other state.
	/// </summary>
	public static void ReturnToPreviousMenu(Action onClose = null)
	{
		if (BaseDialog.activeDialogues.Any(t => t.name == "ConfirmationDialog"))
			return;

		var prefab = Util.ShowBaseDialog("ConfirmationDialog", onClose, () =>
		{
			GameState.Get.AbortDance();
			Debug.Log("Return to previous");
			Instance.GlobalFSM.SendEvent(GlobalSystem.FSM_BACK_EVENT);
		});
		// The confirmation helpers all rename their dialog to "ConfirmationDialog"; their guards
		// check this name to keep a second confirmation from opening.
		prefab.name = "ConfirmationDialog";
		if (prefab.editableTextLabel != null)
		{
			string label = string.Empty;
			if (Instance.GlobalFSM.ActiveStateName.Equals("TutorialBasics"))
			{
				label = LocalizationManager.GetTranslation("EXIT_TUTORIAL", true);
			}
			else if (Instance.GlobalFSM.ActiveStateName.Equals("LatencyCalibration"))
			{
				label = LocalizationManager.GetTranslation("EXIT_CALIBRATION", true);
			}
			else if (Instance.GlobalFSM.ActiveStateName.Equals("Practice"))
			{
				label = LocalizationManager.GetTranslation("EXIT_PRACTICE", true);
			}
			else
			{
				label = LocalizationManager.GetTranslation("EXIT_DANCE_ROUND", true);
			}

			prefab.editableTextLabel.text = label;	
		}
	}

	/// <summary>
	/// On confirm it sends "GlobalMainMenu" without calling AbortDance, unlike ReturnToMap.
	/// </summary>
	public static void ReturnToMenu(Action onClose = null)
	{
		if (BaseDialog.activeDialogues.Any(t => t.name == "ConfirmationDialog"))
			return;

		var prefab = Util.ShowBaseDialog("ConfirmationDialog", onClose, () =>{
			Instance.GlobalFSM.SendEvent("GlobalMainMenu");
		});
		prefab.name = "ConfirmationDialog";
		if (prefab.editableTextLabel != null)
			prefab.editableTextLabel.text = "Return to the main menu?\nCurrent progress will be lost!";
	}

	public static void ReturnToMap(Action onClose = null)
	{
		if (BaseDialog.activeDialogues.Any(t => t.name == "ConfirmationDialog"))
			return;

		var prefab = Util.ShowBaseDialog("ConfirmationDialog", onClose, () =>{
			GameState.Get.AbortDance();
			Instance.GlobalFSM.SendEvent("GlobalMap");
		});
		prefab.name = "ConfirmationDialog";
		if (prefab.editableTextLabel != null)
			prefab.editableTextLabel.text = "Return to the map?\nCurrent progress will be lost!";
	}

	/// <summary>
	/// On confirm it closes every active dialog, then raises OnRestart.
	/// </summary>
	public static void RestartDance(Action onClose = null)
	{
		foreach (var t in BaseDialog.activeDialogues)
		{
			if (t.name == "ConfirmationDialog")
				return; 
		}
		
		var prefab = Util.ShowBaseDialog("ConfirmationDialog", onClose, () =>{
			for (int i = 0; i < BaseDialog.activeDialogues.Count; i++)
			{
				BaseDialog.activeDialogues[i].Close();
			}
			OnRestart();
		});
		prefab.name = "ConfirmationDialog";
		if (prefab.editableTextLabel != null)
			prefab.editableTextLabel.text = "Restart now?\nCurrent progress will be lost!";
	}

	/// <summary>
	/// Loads OptionsScreen from the "options" bundle through ShowDialogAssetAsync; skipped if one
	/// is already present.
	/// </summary>
	public static void ShowPauseScreen(Action onClose = null)
	{
		if (FindObjectOfType(typeof(OptionsScreen)) != null) return;

		Instance.StartCoroutine(Instance.ShowDialogAssetAsync("options", "OptionsScreen", onClose));
	}

	public static void ShowBreakdeckView(Action onClose = null)
	{
		if (FindObjectOfType(typeof(BreakdeckView)) != null) return;
		
		Instance.StartCoroutine (Instance.ShowDialogAssetAsync ("breakdeck", "BreakdeckView", onClose));
	}

	private bool showDanceModeSelect = false;
	/// <summary>
	/// Saved as the bool's string form, "True" or "False". The getter reads PlayerPrefs every time
	/// and keeps the cached field when the key is missing or empty.
	/// </summary>
	public bool SHOW_DANCE_MODE_SELECT
	{
		get
		{
			string pref = PlayerPrefs.GetString("SHOW_DANCE_MODE_SELECT");

			if (!string.IsNullOrEmpty(pref))
				showDanceModeSelect = bool.Parse(pref);
			
			return showDanceModeSelect;
		}

		set
		{
			showDanceModeSelect = value;
			PlayerPrefs.SetString("SHOW_DANCE_MODE_SELECT", value.ToString());
			
		}
	}

	public static void QuitApplication(Action onClose = null)
	{
		if (BaseDialog.activeDialogues.Any(t => t.name == "ConfirmationDialog"))
			return;
		
		var prefab = Util.ShowBaseDialog("ConfirmationDialog", onClose, () => { Application.Quit(); });
		prefab.name = "ConfirmationDialog";
		if (prefab.editableTextLabel != null)
			prefab.editableTextLabel.text = LocalizationManager.GetTranslation("QUIT DESC", true);
	}

	/// <summary>
	/// Uses the bundle if it is already loaded, with a synchronous LoadAsset; otherwise it loads
	/// the asset asynchronously. A null request or a missing prefab ends the coroutine without a
	/// dialog. Load and instantiate times are logged in real seconds.
	/// </summary>
	public IEnumerator ShowDialogAssetAsync(string assetBundleName, string assetName, Action onClose = null, Action onConfirm = null)
	{
		float startTime = Time.realtimeSinceStartup;
		GameObject prefab;
		string err;
		LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(assetBundleName, out err);

		if (bundle != null)
		{
			prefab = bundle.m_AssetBundle.LoadAsset(assetName, typeof(GameObject)) as GameObject;
		}
		else
		{
			var request = AssetBundleManager.LoadAssetAsync (assetBundleName, assetName, typeof(GameObject));
			if (request == null)
				yield break;
			yield return StartCoroutine (request);
			prefab = request.GetAsset<GameObject> ();
		}

		float elapsedTime = Time.realtimeSinceStartup - startTime;
		Debug.Log(assetName + (prefab == null ? " was not" : " was") + " loaded successfully in " + elapsedTime + " seconds");

		if(prefab == null)
			yield break;

		startTime = Time.realtimeSinceStartup;

		if (prefab != null)
		{
			Util.ShowBaseDialog(prefab, onClose, onConfirm);
		}

		elapsedTime = Time.realtimeSinceStartup - startTime;
		Debug.Log(assetName + (prefab == null ? " was not" : " was") + " instantiated successfully in " + elapsedTime + " seconds");
	}
}
