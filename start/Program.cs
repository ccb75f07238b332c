// The host's part: what the Unity player and the first scene do, run headless on the stand-in engine.
// Usage: dotnet run --project start -- <seconds> [persistentDataPath]
// Standard input scripts button presses, one a line: "<time in seconds> <PressedButton name>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

static class Program
{
	// How long a scripted press holds its button down.
	const float PressSeconds = 0.1f;

	static int Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 5f;
		Application.persistentDataPath = Path.GetFullPath(args.Length > 1 ? args[1] : "save");
		var presses = ReadPresses(Console.IsInputRedirected ? Console.In : TextReader.Null);

		GamepadInput.OnGamepadButtonPressed += (b, cid) => Debug.Log($"Button pressed: {b} on controller {cid}");

		// The first scene: the initializer that boots the global system, and the UI event system.
		new GameObject("EventSystem").AddComponent<EventSystem>();
		new GameObject("FloorKidsInitializer").AddComponent<FloorKidsInitializer>();

		int next = 0;
		var held = new List<(float until, Action release)>();
		int frames = Mathf.RoundToInt(seconds / Engine.FrameTime);
		for (int f = 0; f < frames && !Engine.QuitRequested; f++)
		{
			float now = Time.realtimeSinceStartup;
			for (; next < presses.Count && presses[next].time <= now; next++)
			{
				var release = Press(presses[next].button);
				if (release != null) held.Add((now + PressSeconds, release));
			}
			held.RemoveAll(h => { if (h.until > now) return false; h.release(); return true; });
			Engine.Step();
		}
		if (!Engine.QuitRequested) Application.Quit();
		Engine.Run(0);
		return 0;
	}

	static List<(float time, string button)> ReadPresses(TextReader input)
	{
		var list = new List<(float, string)>();
		string line;
		while ((line = input.ReadLine()) != null)
		{
			var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length < 2) continue;
			list.Add((float.Parse(parts[0], CultureInfo.InvariantCulture), parts[1]));
		}
		list.Sort((a, b) => a.Item1.CompareTo(b.Item1));
		return list;
	}

	// Presses the pad's control for a PressedButton name on the first player; returns its release.
	static Action Press(string button)
	{
		if (!ReInput.isReady)
		{
			Debug.LogWarning($"Press of {button} dropped: no input manager yet");
			return null;
		}
		var player = ReInput.players.GetPlayer(0);
		switch (button)
		{
			case "Up": return Axis(player, RewiredGamepadInputAdapter.AXIS_VERTICAL, 1);
			case "Down": return Axis(player, RewiredGamepadInputAdapter.AXIS_VERTICAL, -1);
			case "Left": return Axis(player, RewiredGamepadInputAdapter.AXIS_HORIZONTAL, -1);
			case "Right": return Axis(player, RewiredGamepadInputAdapter.AXIS_HORIZONTAL, 1);
		}
		string action;
		switch (button)
		{
			case "A": action = RewiredGamepadInputAdapter.ACTION_A; break;
			case "B": action = RewiredGamepadInputAdapter.ACTION_B; break;
			case "X": action = RewiredGamepadInputAdapter.ACTION_X; break;
			case "Y": action = RewiredGamepadInputAdapter.ACTION_Y; break;
			case "L": action = RewiredGamepadInputAdapter.ACTION_LB; break;
			case "R": action = RewiredGamepadInputAdapter.ACTION_RB; break;
			case "Plus": action = RewiredGamepadInputAdapter.ACTION_PAUSE; break;
			case "StickL": action = RewiredGamepadInputAdapter.ACTION_STROBE; break;
			case "Esc": action = RewiredGamepadInputAdapter.ACTION_ESCAPE; break;
			default:
				Debug.LogWarning($"No pad control for {button}");
				return null;
		}
		player.Press(action);
		return () => player.Release(action);
	}

	static Action Axis(Player player, string axis, float value)
	{
		player.SetAxis(axis, value);
		return () => player.SetAxis(axis, 0);
	}
}
