// Stand-in for Rewired: ReInput, its players and controllers, advancing input state once a frame.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		internal static InputManager manager;
		static bool subscribed;

		public static bool isReady { get; private set; }
		public static PlayerHelper players { get; } = new PlayerHelper();
		public static ControllerHelper controllers { get; } = new ControllerHelper();

		internal static void Setup(InputManager m)
		{
			manager = m;
			players.Build(m.players, m.actions);
			isReady = true;
			if (!subscribed)
			{
				subscribed = true;
				Engine.PreUpdate += Tick;
			}
		}

		internal static void Shutdown()
		{
			manager = null;
			isReady = false;
			players.Build(new List<string>(), new List<string>());
		}

		// Once per frame, before any Update: the host's latest button and axis values become this frame's.
		static void Tick()
		{
			if (!isReady) return;
			foreach (var p in players.AllPlayers) p.Advance(Time.unscaledDeltaTime);
		}

		public sealed class PlayerHelper
		{
			readonly List<Player> list = new List<Player>();
			Player system;

			internal void Build(List<string> names, List<string> actions)
			{
				list.Clear();
				var acts = actions ?? new List<string>();
				for (int i = 0; i < (names?.Count ?? 0); i++) list.Add(new Player(i, names[i], acts, true));
				system = new Player(9999999, "System", acts, false);
			}

			public int playerCount => list.Count;
			public int allPlayerCount => list.Count + (system != null ? 1 : 0);
			public IList<Player> Players => list.AsReadOnly();
			public IList<Player> AllPlayers => (system != null ? list.Concat(new[] { system }) : list).ToList().AsReadOnly();
			public Player SystemPlayer => system;

			public Player GetPlayer(int playerId)
			{
				if (!isReady) { Debug.LogError("Rewired is not initialized."); return null; }
				if (playerId == system.id) return system;
				if (playerId < 0 || playerId >= list.Count) { Debug.LogError("Rewired: no player with id " + playerId); return null; }
				return list[playerId];
			}

			public Player GetPlayer(string name)
			{
				var p = AllPlayers.FirstOrDefault(x => x.name == name);
				if (p == null) Debug.LogError("Rewired: no player named " + name);
				return p;
			}

			public IList<Player> GetPlayers(bool includeSystemPlayer = false) { return includeSystemPlayer ? AllPlayers : Players; }
			public Player GetSystemPlayer() { return system; }
		}

		public sealed class ControllerHelper
		{
			/// <summary>
			/// Lists only joysticks assigned to some player, system player included, whereas
			/// Rewired lists every joystick connected to the system.
			/// </summary>
			public IList<Joystick> Joysticks => players.AllPlayers.SelectMany(p => p.controllers.Joysticks).ToList().AsReadOnly();
			public int joystickCount => Joysticks.Count;
			public Joystick GetJoystick(int joystickId) { return Joysticks.FirstOrDefault(j => j.id == joystickId); }
			public T GetController<T>(int controllerId) where T : Controller { return Joysticks.OfType<T>().FirstOrDefault(j => j.id == controllerId); }
		}
	}
}
