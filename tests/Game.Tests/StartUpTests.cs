using com.galrarex;
using com.galrarex.platform.desktop;
using UnityEngine;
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
		Engine.Run(2f);
		metronome.OnTick -= count;
		Assert.Equal(4, ticks);
		Assert.DoesNotContain(game.Log, l => l.StartsWith("Exception"));
	}
}
