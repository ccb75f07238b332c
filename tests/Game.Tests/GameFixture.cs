using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The engine is static and single-threaded: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The booted game, shared by every test that needs it: the game keeps static state, so it boots once.
public class GameFixture
{
	public readonly List<string> Log = new List<string>();
	public bool LoadCompleteRaised;

	public GameFixture()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Debug.Echo = false;
		Application.logMessageReceived += (message, stack, type) => Log.Add(type + ": " + message);
		GlobalSystem.OnGlobalSystemLoadComplete += () => LoadCompleteRaised = true;

		// What the first scene holds.
		new GameObject("EventSystem").AddComponent<EventSystem>();
		new GameObject("FloorKidsInitializer").AddComponent<FloorKidsInitializer>();
		Engine.Run(0.1f);
		SelectScenes.RegisterScenes();
	}
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture> { }
