/*
 * Sets up the main menu once GlobalSystem is ready. It applies the saved language, shows the
 * buttons and wires their navigation, submenus and highlight colours, and routes submit from
 * clicks or gamepad to state machine events or the pause screen. A save without the BASICS
 * tutorial flag locks multiplayer and hides extras. The background video starts after the asset
 * bundle manager is ready and is paused or resumed with the component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.galrarex.rumble;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.galrarex {
	public class MainMenu : MonoBehaviour
	{
		[UnityNotNull]
		public Button storyButton, multiplayerButton, optionsButton, extrasButton;
		[UnityNotNull]
		public MultiplatformVideoPlayer videoPlayer;
		[UnityNotNull]
		public Image background;
		[UnityNotNull]
		public GamepadFocusHelper focusHelper;
		[UnityNotNull]
		public GameObject videoFallback;

		/// <summary>
		/// This is the parent of storyButton. It stays hidden from Awake until Initialize, so the
		/// buttons cannot be used before they are wired.
		/// </summary>
		private GameObject buttonGroup;

		/// <summary>
		/// These buttons stay selectable, but submit on them plays a locked sound and rumble, and
		/// they never take the highlight colour.
		/// </summary>
		public List<Button> disabledButtons = new List<Button>();

		/// <summary>
		/// This is set only once the video starts, so OnEnable and OnDisable do not pause or
		/// unpause the player before then.
		/// </summary>
		private bool initialized;

		public bool videoEnabled = true;

		private void Awake() {
			buttonGroup = storyButton.transform.parent.gameObject;
			buttonGroup.SetActive(false);

			videoFallback.SetActive(!videoEnabled);
			videoPlayer.gameObject.SetActive(videoEnabled);
			background.gameObject.SetActive(videoEnabled);
		}

		private void Start() {
			if (!Singleton<GlobalSystem>.Instance.isReady) {
                Debug.Log("Global System not ready");
				// Initialize unsubscribes itself at its end, so this deferred call runs once.
				GlobalSystem.OnGlobalSystemLoadComplete += Initialize;
			}
			else {
                Debug.Log("Global System ready");
				Initialize();
			}
		}

		private void Initialize() {
			Debug.LogFormat("{0} Initializing...", this);

			var languageCode = GameState.Get.languageCode;

			// The language changes only when the saved code is non-empty and differs from the
			// current language.
			if (!string.IsNullOrEmpty(languageCode) && !languageCode.Equals(I2.Loc.LocalizationManager.CurrentLanguage)) {
				Singleton<Localization>.Instance.ChangeLanguage(languageCode);
			}

			buttonGroup.SetActive(true);
			var selectables = new List<Button>() { storyButton, multiplayerButton, optionsButton, extrasButton };

			// disable/remove specific for new game
			if ((GameState.Get.tutorialFlags & TutorialFlag.BASICS) == 0) {
				Debug.Log("new game");
				//disable multiplayer button
				multiplayerButton.interactable = false;
				disabledButtons.Add(multiplayerButton);

				// remove extras from selectables list
				selectables.Remove(extrasButton);
				extrasButton.gameObject.SetActive(false);
			}

			// Navigation is built after extras is removed, so moving through the buttons skips it.
			UIUtils.MakeLinearNavigation(selectables);

			foreach (var b in selectables) {
				// A click calls OnSubmit with the default cid of -1.
				b.onClick.AddListener(()=>OnSubmit());

				//define submenus
				var submenus = b.gameObject
					.GetComponentsInChildren<Transform>()
					.Where(t => t.CompareTag("Submenu")).Select(t => t.gameObject).ToList();

				// Children tagged "Submenu" start hidden and are shown only while their button is
				// selected.
				if(submenus.Count > 0) {
					b.AddSelectEventListenerGroup((isSelected, _, __) => submenus.Each(g => g.SetActive(isSelected)));
					submenus.Each(g=>g.SetActive(false));
				}

				// change color on select
				b.AddEventListener(EventTriggerType.Select, evt => {
					// Locked buttons keep their colour but still rumble and play the menu sound on
					// select.
					if(!disabledButtons.Contains(b)) {
						var label = b.gameObject.GetComponentInChildren<TextMeshProUGUI>();
						label.color = GameData.Get.HighlightColor;
					}

					RumbleManager.Get.PlayDefaultForEvent(evt);
					AudioManager.Get.PlayNextMenuSequenceClip();
				});

				// change color on deselect
				b.AddEventListener(EventTriggerType.Deselect, evt => {
					var label = b.gameObject.GetComponentInChildren<TextMeshProUGUI>();
					label.color = Color.grey;
				});
			}

			// Index 0 is always storyButton, since it is never removed.
			selectables[0].Select();

			if(videoEnabled) {
				StartCoroutine(WaitForAssetBundleManager());
			}

			GlobalSystem.OnGlobalSystemLoadComplete -= Initialize;
		}

		private IEnumerator WaitForAssetBundleManager() {
			yield return new WaitUntil(()=>Singleton<GlobalSystem>.Instance.isAssetBundleManagerReady);
            yield return new WaitForSecondsRealtime(0.25f);
			InitializeVideo();
		}

		private void InitializeVideo() {
			Debug.LogFormat("VIDEO Playing now t={0}", Time.time);
			// Setting the video as first sibling draws it behind the other children.
			videoPlayer.transform.SetAsFirstSibling();
			videoPlayer.gameObject.SetActive(true);
			videoPlayer.enabled = true;
			initialized = true;
			// After a 0.25s delay, the background fades to zero alpha over 0.25s and is then
			// deactivated, revealing the video.
			background.DOColor (new Color (1f, 1f, 1f, 0f), 0.25f).SetDelay (0.25f).OnComplete (() => {
				background.gameObject.SetActive (false);
			});
		}
		
		private void OnEnable() {
			if (initialized) {
				Debug.LogFormat("MainMenu::OnEnable / initialized, unpausing");
				videoPlayer.Pause(false);
			}

			GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
		}
		
		private void OnDisable() {
			if (initialized) {
				videoPlayer.Pause(true);
			}
			
			GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
		}
		
		private void OnGamepadButtonPressed(PressedButton button, int cid) {
			if(button == GameData.Get.SubmitButton) {
				OnSubmit(cid);
			}
		}

		public void OnSubmit(int cid = -1) {
			Button b = null;

			try {
				// If nothing is selected, this falls back to the focus helper's last focused
				// object. Any exception is swallowed and leaves b null.
				b = UIUtils.GetSelectedComponent<Button>(EventSystem.current) ?? focusHelper.LastFocused.GetComponent<Button>();
				Debug.Log(string.Format("Submit() with button={0}", b));
			} catch(Exception) {

			}

			// A null or locked button gets the locked sound and a rumble on the controller that
			// pressed.
			if (!b || disabledButtons.Contains(b)) {
				AudioManager.Get.PlaySoundEffect("FK_GAME_SFX_LOCKED_MENU_ITEM", 0f);
				RumbleManager.Get.Play(cid, RumbleTrigger.DisabledMenu);
				return;
			}

			if (b == storyButton) {
				// Without the BASICS tutorial flag, story starts a new game; otherwise it
				// continues with "Next".
				if ((GameState.Get.tutorialFlags & TutorialFlag.BASICS) == 0) {
					Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("NewGame");
				} else {
					Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Next");
				}
			} else if (b == multiplayerButton) {
				Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Multiplayer");
			} else if (b == optionsButton) {
				// Disabling this component also pauses the video and drops the gamepad
				// subscription while the pause screen is open. The callback re-enables both
				// components.
				enabled = focusHelper.enabled = false;
                GlobalSystem.ShowPauseScreen(() => {
					enabled = focusHelper.enabled = true;
				});
			} else if (b == extrasButton) {
				Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Extras");
			}
		}
	}
}
