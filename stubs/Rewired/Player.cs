// Stand-in for Rewired: Player, its actions' button/axis state frame by frame, its joysticks and vibration.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public sealed class Player
	{
		class ActionState
		{
			public float host, latched, current, previous;
		}

		const float Threshold = 0.5f;
		readonly List<string> actionNames;
		readonly Dictionary<string, ActionState> states = new Dictionary<string, ActionState>();
		readonly HashSet<string> unknown = new HashSet<string>();

		internal Player(int id, string name, List<string> actions, bool isPlaying)
		{
			this.id = id;
			this.name = name;
			descriptiveName = name;
			this.isPlaying = isPlaying;
			actionNames = actions;
			controllers = new ControllerHelper();
		}

		public int id { get; }
		public string name { get; }
		public string descriptiveName { get; set; }
		public bool isPlaying { get; set; }
		public ControllerHelper controllers { get; }

		ActionState State(string action, bool host = false)
		{
			if (action == null) return null;
			if (states.TryGetValue(action, out var s)) return s;
			if (actionNames.Count > 0 && !actionNames.Contains(action))
			{
				if (unknown.Add(action)) Debug.LogError(string.Format("Rewired: no action named '{0}'", action));
				return null;
			}
			if (!host) return null;
			return states[action] = new ActionState();
		}

		ActionState State(int actionId)
		{
			if (actionId >= 0 && actionId < actionNames.Count) return State(actionNames[actionId]);
			Debug.LogError("Rewired: no action with id " + actionId);
			return null;
		}

		static float Cur(ActionState s) { return s == null ? 0f : s.current; }
		static float Prev(ActionState s) { return s == null ? 0f : s.previous; }

		// Host side (the device): set what the controller reports; it is seen from the next frame on.
		// A press released before that frame still reads as pressed for one frame.
		public void SetAxis(string action, float value)
		{
			var s = State(action, true);
			if (s == null) return;
			s.host = value;
			if (Mathf.Abs(value) > Threshold) s.latched = value;
		}

		public void SetButton(string action, bool pressed) { SetAxis(action, pressed ? 1f : 0f); }
		public void Press(string action) { SetButton(action, true); }
		public void Release(string action) { SetButton(action, false); }

		internal void Advance(float dt)
		{
			foreach (var s in states.Values)
			{
				s.previous = s.current;
				s.current = s.host != 0f || s.latched == 0f ? s.host : s.latched;
				s.latched = 0f;
			}
			foreach (var j in controllers.Joysticks) j.Advance(dt);
		}

		public bool GetButton(string action) { return Cur(State(action)) > Threshold; }
		public bool GetButtonDown(string action) { var s = State(action); return Cur(s) > Threshold && Prev(s) <= Threshold; }
		public bool GetButtonUp(string action) { var s = State(action); return Cur(s) <= Threshold && Prev(s) > Threshold; }
		public bool GetNegativeButton(string action) { return Cur(State(action)) < -Threshold; }
		public bool GetNegativeButtonDown(string action) { var s = State(action); return Cur(s) < -Threshold && Prev(s) >= -Threshold; }
		public bool GetNegativeButtonUp(string action) { var s = State(action); return Cur(s) >= -Threshold && Prev(s) < -Threshold; }
		public float GetAxis(string action) { return Cur(State(action)); }
		/// <summary>
		/// Gives the same value as GetAxis here, whereas Rewired's GetAxis applies the action's
		/// dead zone and sensitivity and GetAxisRaw skips them.
		/// </summary>
		public float GetAxisRaw(string action) { return Cur(State(action)); }
		public float GetAxisPrev(string action) { return Prev(State(action)); }
		public Vector2 GetAxis2D(string xAction, string yAction) { return new Vector2(GetAxis(xAction), GetAxis(yAction)); }

		public bool GetButton(int actionId) { return Cur(State(actionId)) > Threshold; }
		public bool GetButtonDown(int actionId) { var s = State(actionId); return Cur(s) > Threshold && Prev(s) <= Threshold; }
		public bool GetButtonUp(int actionId) { var s = State(actionId); return Cur(s) <= Threshold && Prev(s) > Threshold; }
		public float GetAxis(int actionId) { return Cur(State(actionId)); }
		public Vector2 GetAxis2D(int xActionId, int yActionId) { return new Vector2(GetAxis(xActionId), GetAxis(yActionId)); }

		public bool GetAnyButton() { return states.Values.Any(s => s.current > Threshold); }
		public bool GetAnyButtonDown() { return states.Values.Any(s => s.current > Threshold && s.previous <= Threshold); }

		// Vibration goes to every joystick the player has.
		public void SetVibration(int motorIndex, float motorLevel, float duration = 0f, bool stopOtherMotors = false)
		{
			foreach (var j in controllers.Joysticks) j.SetVibration(motorIndex, motorLevel, duration, stopOtherMotors);
		}

		public void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors) { SetVibration(motorIndex, motorLevel, 0f, stopOtherMotors); }

		public void StopVibration()
		{
			foreach (var j in controllers.Joysticks) j.StopVibration();
		}

		public override string ToString() { return name; }

		public sealed class ControllerHelper
		{
			readonly List<Joystick> joysticks = new List<Joystick>();

			public IList<Joystick> Joysticks => joysticks.AsReadOnly();
			public int joystickCount => joysticks.Count;
			/// <summary>
			/// Always false here, so a player never owns a keyboard or mouse; in Rewired these
			/// report whether one is assigned to the player.
			/// </summary>
			public bool hasKeyboard => false;
			public bool hasMouse => false;
			public bool ContainsController(Controller controller) { return controller is Joystick j && joysticks.Contains(j); }

			// Host side: connect a gamepad to this player, or take it away.
			public Joystick AddJoystick(string name = "Gamepad")
			{
				var j = new Joystick(name);
				joysticks.Add(j);
				return j;
			}

			public void RemoveJoystick(Joystick joystick)
			{
				if (joysticks.Remove(joystick)) joystick.isConnected = false;
			}
		}
	}
}
