using System;
using System.Collections.Generic;
using com.galrarex;
using Rewired;
using UnityEngine;

// The dance scene with its input (J20): the solo dance started and taking input, a record of the commands the
// dancer runs, the touch input the scene holds; fingers on the screen, pad buttons held and the pad stick turned.
class InputScene : IDisposable
{
	public readonly DanceScene dance;
	public readonly List<Command> commands = new List<Command>();

	public Character Player => dance.player;

	public InputScene()
	{
		dance = DanceScene.Build<SoloFreestyleDance>();
		dance.Begin();
		DanceScene.RunUntil(() => !Player.muteInput, 4f);
		Engine.Step();
		Player.animationController.OnCommandExecuted += c => commands.Add(c);
	}

	// The touch input the scene holds beside the dancer, joined to the dancer's controller; the scene's camera is the main one.
	public InputGesture AddTouchInput()
	{
		UnityEngine.Object.FindObjectOfType<com.galrarex.BattleCamera>().gameObject.tag = "MainCamera";
		var touch = Player.gameObject.AddComponent<InputGesture>();
		Player.commandController.RegisterInput(touch);
		Engine.Step();
		return touch;
	}

	// One finger down, still for a frame, lifted where it went down.
	public static void TapAt(Vector2 position)
	{
		foreach (var phase in new[] { TouchPhase.Began, TouchPhase.Stationary, TouchPhase.Ended })
		{
			Input.SetTouches(new Touch { fingerId = 0, position = position, phase = phase });
			Engine.Step();
		}
		Input.SetTouches();
	}

	// A pad button held (or the stick pushed to the value given) for the given time, then let go.
	public static void Hold(string action, float seconds, float value = 1f)
	{
		var pad = ReInput.players.GetPlayer(0);
		pad.SetAxis(action, value);
		Engine.Run(seconds);
		pad.Release(action);
		Engine.Step();
	}

	// The pad's stick turned through a full circle from right, 15 degrees a frame (towards up when the step is positive), then let go.
	public static void TurnStick(int step)
	{
		var pad = ReInput.players.GetPlayer(0);
		for (int deg = 0; Mathf.Abs(deg) <= 360; deg += step)
		{
			float a = deg * Mathf.Deg2Rad;
			pad.SetAxis("Horizontal", Mathf.Cos(a));
			pad.SetAxis("Vertical", Mathf.Sin(a));
			Engine.Step();
		}
		pad.SetAxis("Horizontal", 0f);
		pad.SetAxis("Vertical", 0f);
		Engine.Step();
	}

	public void Dispose()
	{
		Input.SetTouches();
		dance.Dispose();
		foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>())
			if (go.name.StartsWith("GestureTrail") || go.name.StartsWith("GestureTap")) UnityEngine.Object.Destroy(go);
		Engine.Step();
	}
}

// The pad input a dancer's controller adds (InputGamepad) on its own, with what it sends out: its commands and inputs
// as "B" or "HOLD (1.0, 0.0)", the patterns it matched or missed, and the buttons it accepted.
class PadInput : IDisposable
{
	public readonly InputGamepad pad;
	public readonly List<string> sent = new List<string>();
	public readonly List<bool> patterns = new List<bool>();
	public readonly List<PressedButton> accepted = new List<PressedButton>();
	readonly Action<bool> onPattern;
	readonly Action<PressedButton, int> onAccepted;

	public PadInput()
	{
		pad = new GameObject("PadInput").AddComponent<InputGamepad>();
		pad.OnInput += (t, v) => sent.Add(t + " " + v);
		pad.OnDirectCommand += t => sent.Add(t.ToString());
		onPattern = p => patterns.Add(p);
		onAccepted = (b, cid) => accepted.Add(b);
		InputGamepad.OnPattern += onPattern;
		InputBase.OnAcceptedInput += onAccepted;
		Engine.Step();
	}

	public void Dispose()
	{
		InputGamepad.OnPattern -= onPattern;
		InputBase.OnAcceptedInput -= onAccepted;
		UnityEngine.Object.Destroy(pad.gameObject);
		Engine.Step();
	}
}
