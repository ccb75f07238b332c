using System;

namespace com.galrarex {
	/**
	 * This class can be used to efficiently monitor when a user is holding down a specific button
	 * It uses OnGamepadButtonStateChange to respond only to a specific button and then triggers OnGamepadButtonHoldStateChange when that button is pressed / released
	 */
	public class GamepadInputHoldHelper : IDisposable {

		public const int ANY_CONTROLLER = -1;
		/// <summary>
		/// Starts with an empty handler, so Invoke needs no null check.
		/// </summary>
		public	event Action<PressedButton, bool> OnGamepadButtonHoldStateChange = (button, b) => { };

		protected PressedButton lastButtonsState;
		protected readonly PressedButton listenFor;
		protected readonly int listenToCid;

		public bool IsHeld {
			get;
			private set;
		}

		/// <summary>
		/// The static event holds the helper until Dispose unsubscribes it, so the finalizer runs
		/// only after that.
		/// </summary>
		~GamepadInputHoldHelper() {
			GamepadInput.OnGamepadButtonStateChange -= OnGamepadButtonStateChanged;
		}

		public void Dispose() {
			GamepadInput.OnGamepadButtonStateChange -= OnGamepadButtonStateChanged;
		}

		public GamepadInputHoldHelper(PressedButton listenFor, int cid = ANY_CONTROLLER) {
			this.listenFor = listenFor;
			this.listenToCid = cid;
			lastButtonsState = 0;
			GamepadInput.OnGamepadButtonStateChange += OnGamepadButtonStateChanged;
		}

		void OnGamepadButtonStateChanged(PressedButton newButtonsState, int cid) {
			if ((listenToCid == ANY_CONTROLLER) || (listenToCid == cid)) {
				PressedButton changed = (lastButtonsState ^ newButtonsState);
				// For a mask of several buttons, this fires only when all of them change in the
				// same update. IsHeld is true only when all are down.
				bool hasChangedIsListenFor = ((changed & listenFor) == listenFor);
				if (hasChangedIsListenFor) {
					IsHeld = ((newButtonsState & listenFor) == listenFor);
					OnGamepadButtonHoldStateChange.Invoke(listenFor, IsHeld);
				}
				lastButtonsState = newButtonsState;
			}
		}
	}
}
