/*
 * Checks the booted game's global services: the global system is ready, its audio manager and FSM
 * sit under it, and it uses the Rewired rumble manager and gamepad adapter. It also checks that
 * the metronome ticks at its set rate, that pausing stops scaled-time waits but not real-time
 * ones, and that loading a scene schedules one deep clean about a second later. Each test reads
 * the shared fixture's log only from a mark taken at its start, so lines from earlier tests don't
 * count.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using com.galrarex;
using com.galrarex.platform.desktop;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Xunit;

// J1: start-up and global services.
[Collection("Game")]
public class StartUpTests
{
	readonly GameFixture game;

	public StartUpTests(GameFixture game) { this.game = game; }

	[Fact]
	public void BootBringsUpTheGlobalServices()
	{
		var system = GlobalSystem.Instance;
		Assert.True(system.isReady);
		Assert.True(game.LoadCompleteRaised);
		Assert.True(system.isAssetBundleManagerReady);
		Assert.NotNull(GameState.Get);
		Assert.Contains("Log: No save file, that's ok! Should be in new game state.", game.Log);
		Assert.Same(system.transform, system.audioManager.transform.parent);
		Assert.Same(system.transform, system.GlobalFSM.transform.parent);
		Assert.True(system.GlobalFSM.gameObject.activeInHierarchy);
		Assert.IsType<RewiredRumbleManager>(system.rumbleManager);
		Assert.NotNull(Object.FindObjectOfType<RewiredGamepadInputAdapter>());

		var metronome = system.metronome;
		Assert.Equal(4, metronome.steps);
		Assert.Equal(0.5f, metronome.TimePerBeat);
		int ticks = 0;
		Metronome.MetronomeEvent count = m => ticks++;
		metronome.OnTick += count;
		// At 0.5 s a beat, 2 s of engine time gives 2 / 0.5 = 4 ticks; the handler is removed
		// before the assert so it counts only this window.
		Engine.Run(2f);
		metronome.OnTick -= count;
		Assert.Equal(4, ticks);
		Assert.DoesNotContain(game.Log, l => l.StartsWith("Exception"));
	}

	const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

	/// <summary>
	/// Runs the callback once the given wait finishes, so a flag shows which kind of wait has
	/// elapsed.
	/// </summary>
	static IEnumerator After(object wait, Action then)
	{
		yield return wait;
		then();
	}

	[Fact]
	public void PausingStopsScaledTimeButNotRealTime()
	{
		var system = GlobalSystem.Instance;
		bool scaled = false, real = false, raised = false;
		Action<bool> onPause = paused => raised = paused;
		GlobalSystem.OnPause += onPause;
		system.StartCoroutine(After(new WaitForSeconds(0.5f), () => scaled = true));
		system.StartCoroutine(After(new WaitForSecondsRealtime(0.5f), () => real = true));
		try
		{
			// Pausing before any engine time passes leaves both 0.5 s waits pending; OnPause hands
			// over the new paused value, which sets raised.
			system.Paused = true;
			Assert.True(raised);
			Engine.Run(1f);
			Assert.True(real);
			Assert.False(scaled);
		}
		finally
		{
			// Unpausing in finally keeps a failed assert from leaving the shared global system
			// paused for later tests.
			system.Paused = false;
			GlobalSystem.OnPause -= onPause;
		}
		// Scaled time stood still during the pause, so 0.6 s more covers the whole 0.5 s scaled
		// wait.
		Engine.Run(0.6f);
		Assert.True(scaled);
	}

	[Fact]
	public void ASceneLoadCleansASecondLaterAndACallInTheCoolDownIsDropped()
	{
		var system = GlobalSystem.Instance;
		var working = typeof(GlobalSystem).GetField("_deepCleanWorking", Private);
		// Steps up to 600 frames while a clean from an earlier load is running or queued, so the
		// counts below see only this scene load.
		for (int i = 0; i < 600 && ((bool)working.GetValue(system) || system.IsInvoking("DeepClean")); i++) Engine.Step();
		int mark = game.Log.Count;
		Func<int> cleans = () => game.Log.Skip(mark).Count(l => l.Contains("Cleaning unused resources after scene load"));

		SceneManager.LoadScene("CleanProbe", LoadSceneMode.Additive);
		// Runs of 0.9 s and then 0.2 s bracket the one-second delay: no clean by 0.9 s, exactly
		// one by 1.1 s.
		Engine.Run(0.9f);
		Assert.Equal(0, cleans());
		Engine.Run(0.2f);
		Assert.Equal(1, cleans());
		// A direct call within the cool-down adds no second "Cleaning" line, though the deep clean
		// still logs that it is done.
		system.DeepClean();
		Engine.Run(0.5f);
		Assert.Equal(1, cleans());
		Assert.Contains(game.Log.Skip(mark), l => l.Contains("Deep clean done"));
		// Unloading the probe scene keeps it out of later tests.
		SceneManager.UnloadSceneAsync("CleanProbe");
		Engine.Step();
	}
}
