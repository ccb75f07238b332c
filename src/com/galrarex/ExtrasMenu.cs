/*
 * Runs the extras screen as a stack of MenuGroup panels, with topMenu at the bottom and the
 * cutscenes, character select or track select panels pushed above it. Gamepad submit and cancel,
 * ignored for the first half second after enabling, push or pop panels; a cancel at the root sends
 * "Back" to the global state machine. Cutscene buttons are built at runtime, and choosing one
 * stores the scene name in the state machine's "sceneName" variable before sending "Cutscene".
 * Practice goes through character select and track select, then sends "Practice" with location
 * INFINITY.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex {
	public class ExtrasMenu : MonoBehaviour
	{
		[UnityNotNull]
		public MenuGroup topMenu, cutscenesMenu, characterSelectMenu, trackSelectMenu;
		[UnityNotNull]
		public Button buttonPrefabSource;
		[UnityNotNull]
		public GameObject descriptionsContainer;
		[UnityNotNull]
		public TextMeshProUGUI descriptionLabel;

		/// <summary>
		/// OnEnable turns off playOnEnable, so the text types in only when OnTopMenuSelect calls
		/// Play.
		/// </summary>
		private FxTypeIn descriptionTypeIn;

		/// <summary>
		/// The same value is the wait before JumpToCutsceneMenu opens the cutscene list.
		/// </summary>
		private float inputDelayTime = 0.5f;
		private float startTime;

		/// <summary>
		/// This is taken from GameState on enable and written with practice settings by
		/// OnPracticePress. OnTutorialPress replaces it with a tutorial config.
		/// </summary>
		private LevelPlayConfig config;

		/// <summary>
		/// The top entry is the panel currently shown. OnCancel pops only while more than one entry
		/// remains, so topMenu pushed in Start stays at the bottom.
		/// </summary>
		public Stack<MenuGroup> menuStack = new Stack<MenuGroup>();

		private void OnEnable() {
			GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;

			topMenu.OnSelect += OnTopMenuSelect;
			topMenu.OnDeselect += OnTopMenuDeselect;

			config = GameState.Get.current;
			// Each enable resets the single-player character to NOOGIE.
			config.SetCharacterForPlayer(PlayerId.SINGLE, CharacterId.NOOGIE);

			descriptionTypeIn = descriptionLabel.GetComponent<FxTypeIn>();
			descriptionTypeIn.playOnEnable = false;

			startTime = Time.time;
		}

		private void OnDisable() {
			GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;

			topMenu.OnSelect -= OnTopMenuSelect;
			topMenu.OnDeselect -= OnTopMenuDeselect;
		}

		private void Start() {
			topMenu.Initialize(true, false, true, null);
			StartCoroutine(InitializeCutsceneMenu());

			characterSelectMenu.gameObject.SetActive(false);
			trackSelectMenu.gameObject.SetActive(false);

			descriptionsContainer.SetActive(false);
			menuStack.Push(topMenu);

			// When the previous state was "Load Extras From Cutscene", the screen reopens the
			// cutscene list instead of the top menu.
			if(Singleton<GlobalSystem>.Instance.GlobalFSM.Fsm.PreviousActiveState != null
				&& Singleton<GlobalSystem>.Instance.GlobalFSM.Fsm.PreviousActiveState.Name.Equals("Load Extras From Cutscene"))
			{
				StartCoroutine(JumpToCutsceneMenu());
			}
		}

		private IEnumerator InitializeCutsceneMenu() {
			var gameData = GameData.Get;
			var gameState = GameState.Get;

			// Each button is a copy of the prefab parented under cutscenesMenu. It is named by its
			// translation key, and its label is the translated text.
			Func<string, Button> buttonGenerator = (translationKey) => { 
				var o = Instantiate(this.buttonPrefabSource.gameObject, this.cutscenesMenu.transform);
				o.SetActive(true);
				o.name = translationKey;
				o.GetComponentInChildren<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation(translationKey);
				return o.GetComponent<Button>();
			};

			buttonGenerator ("Location/INTRO").onClick.AddListener(() => OnReplayCutscene("StoryIntro"));

			// A location gets a button only if it has a story scene, an entry in the saved
			// locations and a playCount above 0. For example, a location played 0 times is
			// skipped.
			foreach(var c in gameData.locationConfig) {
				if(string.IsNullOrEmpty(c.locationStorySceneName)) continue;
				if(!gameState.locations.ContainsKey(c.id)) continue;
				if(gameState.locations[c.id].playCount <= 0) continue;

				var sceneName = c.locationStorySceneName;

				buttonGenerator(string.Format("Location/{0}", c.id)).onClick.AddListener(() => {
					OnReplayCutscene(sceneName);
				});
			}

			buttonGenerator("Credits").onClick.AddListener(() => OnReplayCutscene("Credits"));

			// cutscenesMenu is initialized only after a frame end, once every button exists, and
			// is then hidden until it is pushed.
			yield return new WaitForEndOfFrame();
			cutscenesMenu.Initialize(true, true, true, null);
			cutscenesMenu.gameObject.SetActive(false);
			yield return null;
		}

		private IEnumerator JumpToCutsceneMenu() {
			yield return new WaitForSeconds(inputDelayTime);
			menuStack.Push (cutscenesMenu);
			cutscenesMenu.Enable();
            cutscenesMenu.gameObject.SetActive(true);
            topMenu.Disable ();
			descriptionsContainer.SetActive (false);
		}

		private void OnReplayCutscene(string sceneName) {
			var playMaker = Singleton<GlobalSystem>.Instance.GlobalFSM;
			playMaker.FsmVariables.GetFsmString("sceneName").Value = sceneName;
			playMaker.SendEvent("Cutscene");
		}

		private void OnGamepadButtonPressed(PressedButton button, int cid) {
			// Presses within inputDelayTime of enabling are dropped. For example, a menu enabled
			// at t=10 ignores input until t=10.5.
			if (Time.time < startTime + inputDelayTime) return;

			if (button == GameData.Get.SubmitButton) {
				OnSubmit();
			}
			else if(GameData.Get.IsCancel(button)) {
				OnCancel();
			}
		}

		public void OnCancel() {
			// At the root, cancel leaves the extras screen. Otherwise the top panel is hidden and
			// the one below it is shown again.
			if(menuStack.Count == 1) {
				Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Back");
			}
			else if(menuStack.Count > 1) {
				Debug.Log("Pop menu from stack.");
				var current = menuStack.Pop();
				current.Disable();
				current.gameObject.SetActive(false);
				var prev = menuStack.Peek();
				prev.Enable();
				prev.gameObject.SetActive(true);
			}
		}

		public void OnSubmit () {
			// Submit acts only on character select, which moves on to track select, and on track
			// select, which commits the choice. On other panels it does nothing.
			if (menuStack.Peek().Equals(characterSelectMenu)) {
				menuStack.Push(trackSelectMenu);
				trackSelectMenu.Enable();
				trackSelectMenu.gameObject.SetActive(true);
				characterSelectMenu.Disable();
				characterSelectMenu.gameObject.SetActive(false);
			}
			else if(menuStack.Peek().Equals(trackSelectMenu)) {
				var s = FindObjectOfType<MultiPlayerTrackSelect>();
				s.Submit();

				// "Practice" is sent only when the config has a routine. OnPracticePress clears
				// the routine, so a track must be chosen before this path is taken.
				if (GameState.Get.current.routine != null) {
					Debug.LogFormat("Go to practice mode, character {0}, track {1}", GameState.Get.current.GetCharacterForPlayer(PlayerId.SINGLE), GameState.Get.current.routine.routineName);
					GameState.Get.current.locationId = LocationId.INFINITY;
					Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Practice");
				}
			}
		}

		public void OnTutorialPress() {
			// The tutorial config replaces both the local config and GameState's current play
			// config before "Tutorial" is sent.
			config = DanceConfigUtil.CreateTutorialDanceConfig(TutorialFlag.BASICS);
			GameState.Get.currentLevelPlayConfig = config;
			Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Tutorial");
		}

		public void OnCutscenePress() {
			// The Contains check stops repeated presses from pushing the cutscene list twice.
			if (!menuStack.Contains(cutscenesMenu)) {
				menuStack.Push (cutscenesMenu);
				cutscenesMenu.Enable();
				cutscenesMenu.gameObject.SetActive(true);
				topMenu.Disable ();
			}
		}

		public void OnPracticePress() {
			if (!menuStack.Contains(characterSelectMenu)) {
				// Clearing the routine makes OnSubmit wait for a new track choice.
				config.danceMode = DanceMode.PRACTICE;
				config.routine = null;

				GameState.Get.currentLevelPlayConfig = config;

				menuStack.Push(characterSelectMenu);
				characterSelectMenu.Enable();
				characterSelectMenu.gameObject.SetActive(true);
				topMenu.Disable();
			}
		}

		private void OnTopMenuSelect(Button b) {
			descriptionsContainer.SetActive (false);
			descriptionTypeIn.Stop (true);

			// Buttons with names other than the three checked below get an empty description.
			string description = string.Empty;

			if (b.name.Equals ("TutorialButton")) {
				description = I2.Loc.LocalizationManager.GetTranslation ("TUTORIAL DESC");
			} else if (b.name.Equals ("PracticeButton")) {
				description = I2.Loc.LocalizationManager.GetTranslation ("PRACTICE MODE DESC");
			} else if (b.name.Equals ("CutsceneButton")) {
				description = I2.Loc.LocalizationManager.GetTranslation ("CUTSCENES DESC");
			} 

			descriptionLabel.text = description;
			descriptionsContainer.SetActive (true);
			descriptionTypeIn.Play (description);
		}

		private void OnTopMenuDeselect(Button b) {
			descriptionsContainer.SetActive (false);
		}
	}
}
