/*
 * Runs the map screen: on Start it plays one-time tutorial steps recorded as flags in GameState.
 * It then builds one location button per configured container, adds character pins, and links the
 * buttons into linear navigation under a gamepad focus helper. Input is gated by shared state:
 * enabled and focusHelper.enabled are switched off while a tutorial, dialog, the breakdeck view or
 * the confirm popup is up, and their callbacks restore them and call FocusAnyLocation to pick a
 * button. Submit clicks the focused button, which leads to OnLocationSelected; that stores the
 * chosen LevelPlayConfig in GameState and opens a confirm popup. Cancel closes the first active
 * dialog, or sends "Back" to the global state machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using com.galrarex;
using com.galrarex.rumble;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace com.galrarex
{
	/// <summary>
	/// Builds the location buttons at runtime from mapLocationContainers and routes gamepad, mouse
	/// and dialog events to them.
	/// </summary>
	public class MapView : MonoBehaviour
	{
		[UnityNotNull] public MapViewLocationButton locationButtonPrefab;
		[UnityNotNull] public CharacterPin characterPinPrefab;
		/// <summary>
		/// List order sets each button's index, its scroll-snap page and its place in left/right
		/// navigation.
		/// </summary>
		public List<MapLocationContainer> mapLocationContainers;
		[UnityNotNull] public HorizontalScrollSnap scrollSnap;
		[UnityNotNull] public Tutorial tutorial;
		[UnityNotNull] public TMPro.TextMeshProUGUI crowns;
		[UnityNotNull] public Button backButton;
		[UnityNotNull] public Button nextButton;
		[UnityNotNull] public Button breakdeckButton;

		/// <summary>
		/// Runs parallel to mapLocationContainers, so buttons[i] belongs to container i and snap
		/// page i.
		/// </summary>
		List<MapViewLocationButton> buttons;
		GamepadFocusHelper focusHelper;
		MapViewLocationButton currentHighlightedLocation;
		/// <summary>
		/// While true, every gamepad button is ignored; Start sets it and TutorialEnd clears it.
		/// </summary>
		bool tutorialDialoguesActive = false;

		void OnEnable()
		{
			// These are static events, so each subscription here is paired with an unsubscribe in
			// OnDisable; otherwise a disabled or destroyed map would keep receiving calls.
			GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
			Tutorial.TutorialEnd += TutorialEnd;
			BaseDialog.OnVisibilityChanged += OnDialogVisibilityChanged;
			// The tutorial object starts hidden; Start shows it again only when a tutorial flag is
			// still unset.
			if (tutorial) tutorial.gameObject.SetActive(false);

			backButton.onClick.AddListener(OnCancel);
			nextButton.onClick.AddListener(OnSubmit);
		}

		void OnDisable()
		{
			Debug.Log("disable map");
			GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
			Tutorial.TutorialEnd -= TutorialEnd;
			BaseDialog.OnVisibilityChanged -= OnDialogVisibilityChanged;

			backButton.onClick.RemoveListener(OnCancel);
			nextButton.onClick.RemoveListener(OnSubmit);
		}

		void Start()
		{
			var gameState = GameState.Get;
			
			gameState.DEBUGGING_LogUnlockedCharacters();

			// Show total crowns
			crowns.text = gameState.GetTotalCollectedCrowns().ToString();

			// Add gamepad/mouse selection behaviour
			focusHelper = GamepadFocusHelper.AddTo(this);

			buttons = new List<MapViewLocationButton>();

			// First visit after the basics: grants recruitment cards for the current opponent, all
			// but the last. With 4 remaining indices the loop rewards indices 0 to 2; with 0 or 1
			// remaining it adds nothing.
			if ((gameState.tutorialFlags & TutorialFlag.BASICS_REWARD) == 0) {
				gameState.tutorialFlags |= TutorialFlag.BASICS;
				gameState.tutorialFlags |= TutorialFlag.BASICS_REWARD;
				var rewards = new List<Reward>();
				Debug.LogFormat("Adding Tutorial Reward: ");
				var currentChar = GameState.Get.current.opponentCharacterId;
				var cardIndices = gameState.GetRemainingRecruitCardIndices(gameState.current.opponentCharacterId).ToList();
				// Add all but the last card
				for (var i = 0; i < cardIndices.Count - 1; i++) {
					rewards.Add(new CharacterRecruitmentCardReward {
						character = currentChar,
						cardIndex = cardIndices[i],
					});
				}
				gameState.ProcessRewards(rewards);
			}

			// The tutorials run in a chain: MAP on the first visit, BREAKDECK on a later one, and
			// after that the normal map. Each flag is set and saved before its tutorial starts, so
			// a tutorial is shown only once.
			if ((gameState.tutorialFlags & TutorialFlag.MAP) == 0) {
				gameState.tutorialFlags |= TutorialFlag.MAP;
				gameState.Save();
				
				// Only the tutorial level is configured here, which limits the playableLevels that
				// InitializeMapViewLocationButtons can attach to buttons.
				gameState.ConfigureMapTutorialLevel();
				// Focus stays off so gamepad selection cannot move under the tutorial; TutorialEnd
				// turns it back on.
				focusHelper.enabled = false;
				tutorialDialoguesActive = true;
				tutorial.gameObject.SetActive(true);
				tutorial.StartTutorial();
			} else if ((gameState.tutorialFlags & TutorialFlag.BREAKDECK) == 0) {
				Debug.Log("Breakdeck tutorial");
				gameState.tutorialFlags |= TutorialFlag.BREAKDECK;
				gameState.Save();
				focusHelper.enabled = false;
				tutorialDialoguesActive = true;
				// Use breakdeck tutorial
				var tutorialPrefab = (Tutorial)ResourcesUtil.LoadPrefab("Tutorials/BreakdeckTutorial", typeof(Tutorial));
				// The field is replaced by a new instance under the same parent, so TutorialEnd
				// later hides this instance; the serialized one stays inactive from OnEnable.
				var parent = tutorial.transform.parent;
				tutorial = Instantiate(tutorialPrefab);
				tutorial.transform.SetParent(parent, false);
				tutorial.gameObject.SetActive(true);
				tutorial.StartTutorial();
				gameState.ConfigureAllLevels();
			} else {
				gameState.ConfigureAllLevels();
				// Focus most recently unlocked location if there are no rewards
				Waiters.Wait(0f).Then(FocusAnyLocation);
			}

			// Runs after the branch above because which Configure call ran decides which levels
			// are playable.
			InitializeMapViewLocationButtons();

			// Locked buttons are handed to the focus helper too; only their click handling
			// differs.
			focusHelper.Initialize(buttons.Cast<Selectable>());
		}

		/// <summary>
		/// Raised by the tutorial; it undoes exactly what Start switched off for the tutorial
		/// branches.
		/// </summary>
		void TutorialEnd()
		{
			tutorial.gameObject.SetActive(false);
			focusHelper.enabled = true;
			tutorialDialoguesActive = false;
			FocusAnyLocation();
		}

		/// <summary>
		/// Creates a button on every container. A button gets a levelPlayConfig and is unlocked
		/// only when a playable level matches its location id; otherwise it stays in the locked
		/// look that Initialize set.
		/// </summary>
		void InitializeMapViewLocationButtons()
		{
			var gameState = GameState.Get;
			var current = gameState.current;
			var playableLevels = gameState.playableLevels;
			for (var mapIndex = 0; mapIndex < mapLocationContainers.Count; mapIndex++)
			{
				var location = mapLocationContainers[mapIndex];

				var locationButton = Instantiate(locationButtonPrefab, location.container.transform, false);
				locationButton.Initialize(location.container, mapIndex, location.id);
				locationButton.OnClick += OnLocationSelected;

				// Snap to location when selected
				var snapIndex = mapIndex;
				UIUtils.AddEventListener(locationButton, EventTriggerType.Select,
					(BaseEventData eventData) =>
				{
					scrollSnap.SnapLocation(snapIndex);
					RumbleManager.Get.PlayDefaultForEvent(eventData);
					AudioManager.Get.PlayNextMenuSequenceClip();
				});
				buttons.Add(locationButton);

				// If several configs share a location, only the first is used.
				var levelPlayConfig = playableLevels.FirstOrDefault(c => c.locationId == location.id);
				if (levelPlayConfig == null) continue;
				// problem: this modifies the state
				levelPlayConfig.SetCharacterForPlayer(PlayerId.SINGLE, current.GetCharacterForPlayer(PlayerId.SINGLE));
				locationButton.levelPlayConfig = levelPlayConfig;

				// although locations are generally unlocked one at a time in order, some may be pre-unlocked
				locationButton.SetUnlocked(true);

				// # Add pin
				if (GameData.Get.SoloFreestyleProgressionMode && levelPlayConfig.danceMode == DanceMode.SOLO_FREESTYLE_STORY_AND_FREESTYLE)
				{
					var characterConfig = levelPlayConfig.opponentCharacterConfig;
					if (characterConfig != null)
					{
						var characterPin = Instantiate(characterPinPrefab, location.container.transform, false);
						characterPin.Bind(characterConfig);
					}
				}
				else if (levelPlayConfig.danceMode == DanceMode.FLOOR_BATTLE)
				{
					// IMPORTANT This presumes each location has the same set of opponents
					var characterConfig = GameData.Get.GetCharacterConfig(levelPlayConfig.opponentCharacterId);
					var characterState = GameState.Get.characters[characterConfig.id];

					var characterPin = Instantiate(characterPinPrefab, location.container.transform, false);
					characterPin.Bind(characterConfig);
				}
			}

			// Non-circular, so moving left from the first button stops there; disabled buttons are
			// skipped.
			UIUtils.MakeLinearNavigation(buttons, circular: false, skipDisabled: true);
		}

		/// <summary>
		/// Any open dialog turns focus off; focus and a fresh selection come back only when a
		/// dialog closes and none is left.
		/// </summary>
		void OnDialogVisibilityChanged(BaseDialog d, bool b)
		{
			Debug.LogFormat("A dialog {0}, now there's {1}", b ? "appeared" : "disappeared", BaseDialog.activeDialogues.Count);
			if (BaseDialog.activeDialogues.Any())
			{
				focusHelper.enabled = false;
			}
			else if (b == false && BaseDialog.activeDialogues.Count == 0)
			{
				focusHelper.enabled = true;
				FocusAnyLocation();
			}
		}

		/// <summary>
		/// Picks a selection in priority order: keep an existing location selection; first button
		/// when there is no global game state; the last focused location; a pending location-unlock
		/// reward (selected and animated); the last played location; the last unlocked location;
		/// finally the first button.
		/// </summary>
		void FocusAnyLocation()
		{
			if (EventSystem.current && EventSystem.current.currentSelectedGameObject
				&& EventSystem.current.currentSelectedGameObject.GetComponent<MapViewLocationButton>()) return;

			// Reads the game state through the GlobalSystem singleton, so a map opened without
			// GlobalSystem only selects the first button.
			var gameState = Singleton<GlobalSystem>.Instance != null ? Singleton<GlobalSystem>.Instance.gameState : null;
			if(gameState == null) {
				buttons[0].Select();
				return;
			}
			if(focusHelper && focusHelper.LastFocused && focusHelper.LastFocused.GetComponent<MapViewLocationButton>()) {
				focusHelper.LastFocused.GetComponent<MapViewLocationButton>().Select();
				return;
			}
			var currentRewards = gameState.currentRewards;
			if(currentRewards != null && currentRewards.Any()) {
				// Only the first unlock reward is animated; it is then marked viewed.
				var unlockReward = currentRewards.FirstOrDefault(r => r is LocationUnlockReward) as LocationUnlockReward;
				if(unlockReward != null) {
					Debug.LogFormat("MapView found a Location Unlock for {0}", unlockReward.location);
					var btn = buttons.Find(b => b.id == unlockReward.location);
					btn.Select();
					btn.AnimateUnlock(0.5f);
					unlockReward.viewed = true;
					return;
				}
			}
			
			if(gameState.currentLevelPlayConfig != null) {
				var lastPlayedId = gameState.currentLevelPlayConfig.locationId;
				if(lastPlayedId.IsDefined()) {
					var btn = buttons.Find(b => b.id == lastPlayedId);
					if(btn) {
						btn.Select();
						return;
					}
				}
			}

			var lastUnlocked = gameState.GetLastUnlockedLocation();
			if (lastUnlocked != null)
			{
				var btn = buttons.Find(b => b.id == lastUnlocked.id);
				if (btn)
				{
					btn.Select();
					return;
				}
			}

			try
			{
				buttons[0].Select();
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch (Exception)
			{
				// QA Specific: In case of an empty locations list, not crashing
			}
		}

		/// <summary>
		/// Submit is checked before cancel, so a button mapped to both acts as submit.
		/// </summary>
		void OnGamepadButtonPressed(PressedButton button, int cid)
		{
			if (!enabled) { return; }
			if (tutorialDialoguesActive) { return; }
			if (button == GameData.Get.SubmitButton)
			{
				OnSubmit();
			}
			else if (GameData.Get.IsCancel(button))
			{
				OnCancel();
			}
			else if (button == PressedButton.X)
			{
				ShowBreakdeckView();
			}
			else if (button == PressedButton.Plus || button == PressedButton.Minus)
			{
				GlobalSystem.ShowPauseScreen();
			}
		}

		/// <summary>
		/// Locks the map and shows a loading label while the breakdeck dialog asset loads, then
		/// restores everything in the completion callback.
		/// </summary>
		void ShowBreakdeckView()
		{
			// Avoid multiple opening
			if (FindObjectOfType<BreakdeckView>())
			{
				return;
			}

			breakdeckButton.enabled = false;

			var label = breakdeckButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();
			if (label)
			{
				label.text = LocalizationManager.GetTranslation("Loading/LOADING");
			}

			// Setting enabled to false runs OnDisable, which drops every static event and button
			// listener until the callback sets it true again. That in turn runs OnEnable, which
			// resubscribes and hides the tutorial object.
			enabled = focusHelper.enabled = false;
			// CanvasGroups on this object stop mouse interaction, which the focus helper does not
			// cover.
			GetComponents<CanvasGroup>().Each(cg => cg.interactable = false);

			Waiters.Wait(0f).Then(() =>
			{
				StartCoroutine(GlobalSystem.Instance.ShowDialogAssetAsync("breakdeck", "BreakdeckView", () =>
				{
					enabled = focusHelper.enabled = true;
					GetComponents<CanvasGroup>().Each(cg => cg.interactable = true);
					if (label)
					{
						label.text = LocalizationManager.GetTranslation("Breakdeck").ToUpper();
					}

					breakdeckButton.enabled = true;
				}));
			});
		}

		/// <summary>
		/// Uses the current selection when there is one, even if it is not a location button, in
		/// which case it returns null; only with nothing selected does it fall back to the last
		/// focused location.
		/// </summary>
		MapViewLocationButton GetFocusedLocation()
		{
			return EventSystem.current.currentSelectedGameObject
				? EventSystem.current.currentSelectedGameObject.GetComponent<MapViewLocationButton>()
				: focusHelper.LastFocused as MapViewLocationButton;
		}

		void SelectFocusedLocation()
		{
			if (!focusHelper.enabled) { return; }
			var location = GetFocusedLocation();
			if (location) location.Click();
		}

		/// <summary>
		/// A locked location gets the locked sound and rumble only; an unlocked one with a level
		/// commits it and asks for confirmation.
		/// </summary>
		void OnLocationSelected(MapViewLocationButton button)
		{
			var gameState = GameState.Get;
			// cache the selected level playconfig once for the session, but only if it is playable
			var locationState = gameState.locations[button.id];
			if (locationState == null) return;
			if (!locationState.unlocked) 
			{
				AudioManager.Get.PlaySoundEffect("FK_GAME_SFX_LOCKED_MENU_ITEM");
				RumbleManager.Get.Play(RumbleTrigger.DisabledMenu);
			}
			else if (button.levelPlayConfig != null)
			{
				Debug.Log("Location " + button.id + " Selected");
				scrollSnap.SnapLocation(button.index);
				gameState.currentLevelPlayConfig = button.levelPlayConfig;
				// Input stays off while the popup is open; its first callback turns input back on,
				// and its second sends "Next" to the global state machine.
				enabled = focusHelper.enabled = false;
				// Temporarily deselect it to avoid interactions when this button is disabled
				EventSystem.current.SetSelectedGameObject(null);
				GlobalSystem.ShowDialog<BuskingConfirmPopup>(
					() => { enabled = focusHelper.enabled = true; },
					() => { GlobalSystem.Instance.GlobalFSM.SendEvent("Next"); });
			}
		}

		/// <summary>
		/// Public so the back button can call it as well as the gamepad.
		/// </summary>
		public void OnCancel()
		{
			// ignore cancel input while in a dialog
			if (!focusHelper.enabled) { return; }

			// Close open dialogues first if any.
			if (BaseDialog.activeDialogues.Count > 0)
			{
				// Each cancel closes only the first active dialog.
				BaseDialog.activeDialogues[0].Close();
			}
			else
			{
				GlobalSystem.Instance.GlobalFSM.SendEvent("Back");
			}
		}

		public void OnSubmit()
		{
			if (!focusHelper.enabled) { return; }
			SelectFocusedLocation();
		}

		/// <summary>
		/// Plays the unlock animation for a random location's button without changing GameState;
		/// the reward object exists only locally.
		/// </summary>
		public void DEBUGGING_UnlockRandomLocation()
		{
			var location = GameData.Get.RandomLocationId();
			var reward = new LocationUnlockReward {location = location};
			var btn = this.buttons.Find(b => b.id == reward.location);
			btn.Select();
			btn.AnimateUnlock(0.5f);
			reward.viewed = true;
			Debug.LogFormat("Mock: Unlocking {0}", location);
		}
	}
}
