/*
 * Restores UI focus for gamepad navigation when the selection leaves a known set of Selectables.
 * Initialization runs at the end of the first frame, or when called directly. It captures the
 * current EventSystem and records the last focused Selectable through Select listeners on each
 * enabled one. While enabled, a press matching RestoreFocusButtonMask calls RestoreFocusIfLost.
 * That method reselects LastFocused, or whatever RestoreFocusTo returns, when the current
 * selection is empty or outside the set.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.galrarex {
	public class GamepadFocusHelper : MonoBehaviour {
		/// <summary>
		/// Optional hook that receives the last focused Selectable and returns the one to select
		/// instead. Returning null skips the restore.
		/// </summary>
		public delegate Selectable RestoreFocusToDelegate(Selectable lastFocused);
		public RestoreFocusToDelegate RestoreFocusTo;

		public Selectable LastFocused { get; private set; }

		public T GetLastFocusedComponent<T> () where T : new () {
			return LastFocused == null ? default( T ) : LastFocused.GetComponent<T>();
		}

		public PressedButton RestoreFocusButtonMask = PressedButton.Left | PressedButton.Up | PressedButton.Right | PressedButton.Down | PressedButton.StickLLeft | PressedButton.StickLUp | PressedButton.StickLRight | PressedButton.StickLDown;
		const PressedButton HORIZONTAL_BUTTONS = PressedButton.Left | PressedButton.Right | PressedButton.StickLLeft | PressedButton.StickLRight;
		const PressedButton VERTICAL_BUTTONS = PressedButton.Up | PressedButton.Down | PressedButton.StickLUp | PressedButton.StickLDown;

		EventSystem eventSystem;
		List<Selectable> selectables;
		/// <summary>
		/// Whether the helper is initialized depends only on the captured EventSystem, not on the
		/// selectables list.
		/// </summary>
		bool initialized {
			get {
				return eventSystem != null;
			}			
		}

		public static GamepadFocusHelper AddTo(MonoBehaviour target) {
			return target.gameObject.AddComponent<GamepadFocusHelper>();
		}
		

		void Start () {
			StartCoroutine(DelayedStart());
		}

		IEnumerator DelayedStart() {
			yield return new WaitForEndOfFrame();
			Initialize();
		}

		public void Initialize () {
			Initialize(gameObject);
		}

		public void Initialize(GameObject container) {
			Initialize(container.GetComponentsInChildren<Selectable>(true));
		}

		/// <summary>
		/// The selectable list is replaced on every call. The EventSystem and the Select listeners
		/// are set up only on the first call, so later calls change which objects count as focused
		/// but add no listeners to new ones.
		/// </summary>
		public void Initialize (IEnumerable<Selectable> selectableSources) {
			selectables = selectableSources.ToList ();
			if (initialized) {
				return;
			}

			eventSystem = EventSystem.current;
			LastFocused = eventSystem.currentSelectedGameObject ? eventSystem.currentSelectedGameObject.GetComponent<Selectable> () : null;

			foreach ( var s in selectables ) {
				// Disabled components get no listener, so selecting them never updates
				// LastFocused.
				if ( !s.enabled ) { continue; }
				UIUtils.AddEventListener(s, EventTriggerType.Select, (behaviour, data) => {
					LastFocused = behaviour as Selectable;
				});
			}
		}

		void OnEnable () {
			Debug.LogFormat(this, "{0} ENABLE", this);
			GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;

			// OnEnable runs when AddTo adds the component, before Initialize can run, so the first
			// call here only logs the warning.
			RestoreFocusIfLost();
		}

		void OnDisable () {
			Debug.LogFormat(this, "{0} DISABLE", this);
			GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;

		}

		void OnGamepadButtonPressed ( PressedButton button, int cid ) {
			if ( (button & RestoreFocusButtonMask) > 0 ) {
				RestoreFocusIfLost();
			}
		}

		/// <summary>
		/// checks focus status and restores focus to a fallback GameObject if focus is lost.
		/// </summary>
		public void RestoreFocusIfLost () {
			if ( !initialized || !eventSystem ) {
				Debug.LogWarningFormat (this, "{0} used without initializing!", this);
				return;
			}

			if ( eventSystem.currentSelectedGameObject != null ) {
				var selected = UIUtils.GetSelectedComponent<Selectable>(eventSystem);
				if ( selectables.Contains( selected ) ) { return; }
			}

			Selectable restoreTarget = LastFocused;
			if (RestoreFocusTo != null) {
				restoreTarget = RestoreFocusTo(LastFocused);
			} 

			if ( !restoreTarget ) { return; }

			Debug.LogFormat(this, "{0} focusing {1}", this, restoreTarget);
			restoreTarget.Select();
		}

		public override string ToString ()
		{
			return string.Format ("[GamepadFocusHelper for {0}]", name);
		}
	}
}
