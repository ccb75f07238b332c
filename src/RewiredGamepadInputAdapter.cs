using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

/// <summary>
/// The GamepadInput fed by Rewired: each frame every Rewired player's actions are read into a
/// RewiredActionState and turned into presses, repeats and state events, with the player's id as
/// the controller id.
///
/// Actions read, by name: buttons "A", "B", "X", "Y", "LB", "RB", "Pause", "Strobe", "Escape";
/// axes "Horizontal" and "Vertical" (stick and D-pad alike). Past half way an axis also presses
/// Up, Down, Left or Right, which repeat while held so menus can be scrolled.
/// </summary>
public class RewiredGamepadInputAdapter : GamepadInput
{
	public const string ACTION_A = "A";
	public const string ACTION_B = "B";
	public const string ACTION_X = "X";
	public const string ACTION_Y = "Y";
	public const string ACTION_LB = "LB";
	public const string ACTION_RB = "RB";
	public const string ACTION_PAUSE = "Pause";
	public const string ACTION_STROBE = "Strobe";
	public const string ACTION_ESCAPE = "Escape";
	public const string AXIS_HORIZONTAL = "Horizontal";
	public const string AXIS_VERTICAL = "Vertical";

	// Below this length the stick counts as centred; past DIRECTION_THRESHOLD on an axis it presses
	// that direction.
	const float DEAD_ZONE = 0.2f;
	const float DIRECTION_THRESHOLD = 0.5f;

	readonly Dictionary<int, Vector2> lastDirection = new Dictionary<int, Vector2>();

	protected override PressedButton RepeatButtonsMask {
		get { return PressedButton.Up | PressedButton.Down | PressedButton.Left | PressedButton.Right; }
	}

	void Update() {
		if (!ReInput.isReady)
			return;

		foreach (Player player in ReInput.players.Players) {
			if (player.id < 0 || player.id >= pressed.Length)
				continue;
			Process(Read(player), player.id);
		}
	}

	static RewiredActionState Read(Player player) {
		var state = new RewiredActionState {
			A = player.GetButton(ACTION_A),
			B = player.GetButton(ACTION_B),
			X = player.GetButton(ACTION_X),
			Y = player.GetButton(ACTION_Y),
			LB = player.GetButton(ACTION_LB),
			RB = player.GetButton(ACTION_RB),
			Pause = player.GetButton(ACTION_PAUSE),
			Strobe = player.GetButton(ACTION_STROBE),
			Escape = player.GetButton(ACTION_ESCAPE),
			Direction = new Vector2(player.GetAxis(AXIS_HORIZONTAL), player.GetAxis(AXIS_VERTICAL))
		};
		if (state.Direction.magnitude < DEAD_ZONE)
			state.Direction = Vector2.zero;
		return state;
	}

	void Process(RewiredActionState state, int cid) {
		Button(state.A, PressedButton.A, PerformAPress, cid);
		Button(state.B, PressedButton.B, PerformBPress, cid);
		Button(state.X, PressedButton.X, PerformXPress, cid);
		Button(state.Y, PressedButton.Y, PerformYPress, cid);
		Button(state.LB, PressedButton.L, PerformLeftButtonPress, cid);
		Button(state.RB, PressedButton.R, PerformRightButtonPress, cid);
		Button(state.Pause, PressedButton.Plus, PerformPlusButtonPress, cid);
		Button(state.Strobe, PressedButton.StickL, PerformLeftStickPress, cid);
		Button(state.Escape, PressedButton.Esc, PerformEscButtonPress, cid);

		Vector2 d = state.Direction;
		Button(d.y > DIRECTION_THRESHOLD, PressedButton.Up, PerformUpPress, cid);
		Button(d.y < -DIRECTION_THRESHOLD, PressedButton.Down, PerformDownPress, cid);
		Button(d.x < -DIRECTION_THRESHOLD, PressedButton.Left, PerformLeftPress, cid);
		Button(d.x > DIRECTION_THRESHOLD, PressedButton.Right, PerformRightPress, cid);

		// The analog state goes out whenever it moves from where it was (centre at first),
		// including the return to centre.
		Vector2 last;
		lastDirection.TryGetValue(cid, out last);
		if (last != d) {
			lastDirection[cid] = d;
			SendAnalogStickStateEvent(d, cid);
		}
	}

	// A held button presses once on the way down and then repeats if it is a repeating button (the
	// repeat clock starts on the press frame); its release clears it and reports the new state.
	void Button(bool down, PressedButton button, Action<int> action, int cid) {
		if (down) {
			LogPress(button, action, cid);
			if ((pressed[cid] & button) != 0)
				RepeatHeld(button, action, cid);
		} else if ((pressed[cid] & button) != 0) {
			pressed[cid] &= ~button;
			RepeatClear(button, cid);
			SendGamepadButtonStateChangeEvent(pressed[cid], cid);
		}
	}
}
