using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using Rewired;
using com.galrarex;

/// <summary>
/// Each button is a single bit, so a set of held buttons fits in one value.
/// </summary>
public enum PressedButton {
	None    = 0,
	A       = 1 << 0,
	B       = 1 << 1,
	X       = 1 << 2,
	Y       = 1 << 3,
	L       = 1 << 4,
	R       = 1 << 5,
	ZL       = 1 << 6,
	ZR       = 1 << 7,
	Plus    = 1 << 8,
	Minus    = 1 << 9,
	Esc    = 1 << 10,
	Up      = 1 << 11,
	Down    = 1 << 12,
	Left    = 1 << 13,
	Right   = 1 << 14,
	StickL  = 1 << 15,
	StickR  = 1 << 16,
	Clockwise = 1 << 17,
	CounterClockwise = 1 << 18,
	StickLUp = 1 << 19,
	StickLDown = 1 << 20,
	StickLLeft = 1 << 21,
	StickLRight = 1 << 22,
	StickRUp = 1 << 23,
	StickRDown = 1 << 24,
	StickRLeft = 1 << 25,
	StickRRight = 1 << 26
}
public class RewiredActionState
{
	public bool A;
	public bool B;
	public bool X;
	public bool Y;
	
	public bool RB;
	public bool LB;
	

	public bool Pause;
	public bool Strobe;
    public bool Escape;

    public Vector2 Direction;
};

/*
 * Handles input for a single Gamepad. Does the processing for:
 *  - Mapping the raw button presses to our own set of Button enums
 *  - Triggering button press handling events (the simple cases)
 * 
 * Since we're using Unity's UI system for most 2D screens, whenever we encounter a button status that Unity
 * knows how to deal with natively (directionals, confirm, cancel), we send the message from the Gamepad
 * to Unity's EventSystem, rather than having our own handlers. Otherwise we use the OnClick* methods of
 * individual GameObjects.
 * 
 * The GamepadInput script can automatically handle initial button presses w/o having any other scripts
 * set up.
 *
 * It can also automatically handle key repeats.
 * Each GamepadInput can support one key repeater for per button.
 * The key repeat settings currently set the repeat to start out intially with about a 250ms delay
 * between repeats, ramping down to only about an 80ms delay between repeats after 15s of the button
 * continuously being down.
 * A subclass's RepeatButtonsMask sets which buttons (if any) will automatically
 * repeat.
 * RepeatAccelerates sets whether the repeat accelerates or has a constant delay.
 * 
 * Works better as a dedicated object in the scene with the rest of the various input handlers.
 */
public class GamepadInput : MonoBehaviour
{
	/// <summary>
	/// The events start with empty handlers, so Invoke needs no null check.
	/// </summary>
	public static event Action<PressedButton, int> OnGamepadButtonPressed = (b, i) => { };
	public static event Action<PressedButton, int> OnGamepadButtonStateChange = (b, i) => { };
	public static event Action<Vector2, int> OnAnalogStickStateChange = (v, i) => { };

	// Always handles A, B, X, Y as a group
	public const PressedButton ABXY_BUTTONS = PressedButton.A | PressedButton.B | PressedButton.X | PressedButton.Y;
	public const PressedButton ALL_DIGITAL_BUTTONS =
			PressedButton.A | PressedButton.B | PressedButton.X | PressedButton.Y |
			PressedButton.StickL | PressedButton.StickR |
			PressedButton.L | PressedButton.R | PressedButton.ZL | PressedButton.ZR |
			PressedButton.Plus;

	protected class InputRepeatData {
		public long firstRepeatTime;
		public long lastRepeatTime;

		public InputRepeatData() {
			firstRepeatTime = 0;
			lastRepeatTime = 0;
		}
	}

	protected const int MAX_SUPPORTED_CONTROLLERS = 2;
	/// <summary>
	/// This holds one bitmask of held buttons per controller id. Ids at or past the array length
	/// are ignored by ConvertPress.
	/// </summary>
	protected PressedButton[] pressed = new PressedButton[9];       // Which buttons were pressed most recently

	protected EventSystem eventSystem;

	/// <summary>
	/// These values are in DateTime ticks of 100 ns. That gives 0.66 s before repeating, a constant
	/// 180 ms, a ramp from 250 ms to about 80 ms, and a ramp length of 1.5 s.
	/// </summary>
	public const long HOLD_BEFORE_REPEATING = 6600000;
	public const long REPEAT_DELAY_CONSTANT = 1800000;
	public const long REPEAT_DELAY_START = 2500000;
	public const long REPEAT_DELAY_END = 799999;
	public const long REPEAT_DELAY_RAMPUP_DURATION = 15000000;

	protected Dictionary<ulong, InputRepeatData> repeatData;

	protected virtual void Awake () {
		eventSystem = FindObjectOfType<EventSystem> ();
		InitializeRepeat ();
	}

	public void RegisterEventSystem(EventSystem es) {
		eventSystem = es;
	}

	protected void SendGamepadButtonPressedEvent(PressedButton b, int cid) {
		OnGamepadButtonPressed.Invoke(b, cid);
	}

	protected void SendGamepadButtonStateChangeEvent(PressedButton state, int cid) {
		OnGamepadButtonStateChange.Invoke(state, cid);
	}

	protected void SendAnalogStickStateEvent(Vector2 state, int cid) {
		OnAnalogStickStateChange.Invoke(state, cid);
	}

	// Used to handle both initial pushes and repeating
	private void ConvertPress(PressedButton stateButtons, PressedButton input, PressedButton button, 
	                          Action<int> action, int cid) {
		if (cid >= pressed.Length)
			return;
		// A held button acts only on the up-to-down edge, through LogPress. A released button
		// clears its bit and repeat timing, and broadcasts the state every call even if nothing
		// changed.
		if (stateButtons != 0 && ((stateButtons & input) != 0)) {
			Debug.LogFormat ("press {0} on controller {1} / {2}", button, cid, pressed.Length);
			LogPress (button, action, cid);
		} else {
			pressed [cid] = pressed [cid] & ~button;
			RepeatClear (button, cid);
			SendGamepadButtonStateChangeEvent(pressed[cid], cid);
		}
	}

	protected void LogPress(PressedButton button, Action<int> action, int cid) {
		// With no event system the press is not recorded, so it is tried again on the next call.
		if (eventSystem == null) {
			eventSystem = FindObjectOfType<EventSystem> ();
			if (eventSystem == null) {
				Debug.LogWarning ("Unable to find event system");
				return;
			}
		}
		if ((pressed [cid] & button) == 0) {
			pressed [cid] |= button;
			action.Invoke (cid);
			SendGamepadButtonStateChangeEvent(pressed[cid], cid);
		}
	}

	protected void SendDirectionalPressToEventSystem(MoveDirection moveDirection, int cid) {
		if (eventSystem == null) {
			return;
		}
		// The move goes to the currently selected UI object, and the event carries the controller
		// id.
		ExecuteEvents.Execute<IMoveHandler>(eventSystem.currentSelectedGameObject, new ControllerAxisEventData<IMoveHandler>(eventSystem, cid) {moveDir = moveDirection}, ExecuteEvents.moveHandler);
	}

	protected void PerformUpPress(int cid) {
		SendGamepadButtonPressedEvent(PressedButton.Up, cid);
		SendDirectionalPressToEventSystem(MoveDirection.Up, cid);
	}

	protected void PerformDownPress(int cid) {
		SendGamepadButtonPressedEvent(PressedButton.Down, cid);
		SendDirectionalPressToEventSystem(MoveDirection.Down, cid);
	}

	protected void PerformLeftPress(int cid) {
		SendGamepadButtonPressedEvent(PressedButton.Left, cid);
		SendDirectionalPressToEventSystem(MoveDirection.Left, cid);
	}

	protected void PerformRightPress(int cid) {
		SendGamepadButtonPressedEvent(PressedButton.Right, cid);
		SendDirectionalPressToEventSystem(MoveDirection.Right, cid);
	}

	protected void PerformAPress(int cid) {
		SendGamepadButtonPressedEvent(PressedButton.A, cid);

		if (eventSystem == null) {
			return;
		}
		// Sent to this component's own GameObject, not the selected UI object.
		ExecuteEvents.Execute<ICancelHandler>(gameObject, new ControllerBaseEventData<ICancelHandler>(eventSystem, cid), ExecuteEvents.cancelHandler);
	}

	protected void PerformBPress(int cid) {
		SendGamepadButtonPressedEvent(PressedButton.B, cid);

		if (eventSystem == null) {
			return;
		}
		ExecuteEvents.Execute<ISubmitHandler>(gameObject, new ControllerBaseEventData<ISubmitHandler>(eventSystem, cid), ExecuteEvents.submitHandler);
	}

	protected void PerformXPress(int cid) {
		SendGamepadButtonPressedEvent(PressedButton.X, cid);
	}

	protected void PerformYPress(int cid) {
		SendGamepadButtonPressedEvent(PressedButton.Y, cid);
	}

	protected void PerformLeftButtonPress(int cid) {
		SendGamepadButtonPressedEvent(PressedButton.L, cid);
	}

	protected void PerformRightButtonPress(int cid) {
		SendGamepadButtonPressedEvent(PressedButton.R, cid);
	}

	protected void PerformLeftStickPress(int cid) {
		SendGamepadButtonPressedEvent(PressedButton.StickL, cid);
	}

    protected void PerformPlusButtonPress(int cid) {
        SendGamepadButtonPressedEvent(PressedButton.Plus, cid);
    }

    protected void PerformMinusButtonPress(int cid) {
        SendGamepadButtonPressedEvent(PressedButton.Minus, cid);
    }

	protected void PerformEscButtonPress(int cid) {
		SendGamepadButtonPressedEvent(PressedButton.Esc, cid);
	}
	// Repeat functions

	// Button mask of which buttons get their repeat handled by this script
	protected virtual PressedButton RepeatButtonsMask {
		get { return 0; }
	}

	// Whether the repeat delay accelerates or is constant
	public virtual bool RepeatAccelerates {
		get;
		set;
	}

	// encode the button and controller id together to be stored in a dictionary
	private ulong CombinedId(PressedButton b, int cid) {
		// The shift by 2 leaves room for controller ids 0 to 3. A larger id would share keys with
		// another button.
		return (((ulong) b)<<2) + (ulong) cid;
	}

	// Called at start, sets up the default repeat values.
	protected void InitializeRepeat() {
		RepeatAccelerates = true;
		repeatData = new Dictionary<ulong, InputRepeatData>();
		// Only buttons in RepeatButtonsMask get entries, for each controller id below
		// MAX_SUPPORTED_CONTROLLERS.
		foreach (PressedButton button in FlagsUtil.EnumerateSetFlagsInMask(RepeatButtonsMask)) {
			for (int cid = 0; cid < MAX_SUPPORTED_CONTROLLERS; cid++) {
				RepeatClear(button, cid);
			}

		}
	}

	// Get the time to wait before performing the next in a series of button repeats
	protected long RepeatDelay(InputRepeatData data, long now) {
		if (RepeatAccelerates) {
			if (now > data.firstRepeatTime + REPEAT_DELAY_RAMPUP_DURATION) {
				return GamepadInput.REPEAT_DELAY_END;
			} else {
				// Linearly interpolate between REPEAT_DELAY_START and REPEAT_DELAY_END over time
				float fractionCompleted = (now - data.firstRepeatTime) / (float)REPEAT_DELAY_RAMPUP_DURATION;
				return (long)(fractionCompleted * (REPEAT_DELAY_END - REPEAT_DELAY_START) + REPEAT_DELAY_START);
			}
		} else {
			return REPEAT_DELAY_CONSTANT;
		}
	}

	// Called every frame, seeing if the button should start repeating or continue repeating.
	// Performs the action associated with a button when appropriate
	protected void RepeatHeld(PressedButton button, Action<int> action, int cid) {

		if ((button & RepeatButtonsMask)==0)
			return;

		long now = System.DateTime.UtcNow.Ticks;
		var eventTupleId = CombinedId(button, cid);
		// A missing entry is created here, so the lookup below cannot throw.
		if (!repeatData.ContainsKey(eventTupleId)) {
			Debug.LogWarningFormat("Gamepad Repeat not properly initialized for controller {0}", cid);
			RepeatClear(button, cid);
		}

		InputRepeatData data = repeatData[eventTupleId];

		// If this is the first hold, start counting
		if (data.lastRepeatTime == 0) {
			data.lastRepeatTime = now;
		}
		// If not yet repeating, check if it's time to start
		else if (data.firstRepeatTime == 0) {
			if (now > data.lastRepeatTime + GamepadInput.HOLD_BEFORE_REPEATING) {
				data.firstRepeatTime = data.lastRepeatTime = now;
                action.Invoke (cid);
			}
		}
		// If already repeating, check if it's time for another repeat
		else {
			if (now > data.lastRepeatTime + RepeatDelay(data, now)) {
                data.lastRepeatTime = now;
                action.Invoke (cid);
			}
		}
	}

	// Clean up a button after release
	protected void RepeatClear(PressedButton button, int cid) {
		// A fresh entry has both times at zero, so the next hold starts counting from the
		// beginning.
		repeatData[CombinedId(button, cid)] = new InputRepeatData();
	}
}
