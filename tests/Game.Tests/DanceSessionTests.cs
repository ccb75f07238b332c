using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using UnityEngine;
using Xunit;

// J11: a dance session runs: presses become moves, the song's cues drive the session, the HUD shows it.
[Collection("Game")]
public class DanceSessionTests
{
	[Fact]
	public void PressesOnTheBeatBecomeMovesUntilTheSongEnds()
	{
		var cues = new List<string>();
		System.Action started = () => cues.Add("start"), chorus = () => cues.Add("chorus"), ended = () => cues.Add("end");
		System.Action<bool> chorusEnd = b => cues.Add("chorus end");
		System.Action<PlayerId> round = p => cues.Add("round");
		Dance.OnSongStarted += started; Dance.OnChorusBegan += chorus; Dance.OnChorusEnded += chorusEnd; Dance.OnSongEnded += ended; Dance.OnRoundStart += round;
		try
		{
			using (var scene = DanceScene.Build<SoloFreestyleDance>(more: s => s.hud.AddComponent<HideDuringDialog>()))
			{
				var changes = new List<string>();
				scene.Begin();
				var player = scene.player;
				player.animationController.OnSequenceChanged += s => changes.Add(s.name);
				DanceScene.RunUntil(() => !player.muteInput, 4f);
				// The pause screen hides the HUD while it is open; the score display keeps counting once it closes.
				Menus.Tap("Pause");
				Menus.Frames(3);
				Menus.Tap("Pause");
				Assert.Equal("Ready", player.currentSequence.name);
				Assert.Equal(new[] { "start", "round" }, cues);
				Assert.True(player.scoring.keepingScore);

				DanceScene.Beats("A", 2);
				var moveName = scene.hud.GetComponentInChildren<MoveNameDisplay>(true);
				Assert.Equal("NoogieToprock", player.currentSequence.name);
				Assert.Equal("TOPROCK", moveName.MoveName.text);
				Assert.Equal("TOPROCK", scene.hud.GetComponentInChildren<CrowdRequestDisplay>(true).categoryLabel.text);

				DanceScene.Beats("B", 2);
				Engine.Run(0.5f);
				Assert.Equal("NoogieShuffle", player.currentSequence.name);
				Assert.Equal("SHUFFLE", moveName.MoveName.text);
				// From Toprock the graph's path runs through a transition built by the animation controller.
				Assert.Equal("TRANSITION.NoogieToprock", changes[changes.IndexOf("NoogieToprock") + 1]);
				Assert.Equal("NoogieShuffle", changes[changes.Count - 1]);

				DanceScene.RunUntil(() => cues.Contains("end"), 24f);
				Engine.Step();
				Assert.Equal(new[] { "start", "round", "chorus", "chorus end", "end" }, cues);
				Assert.True(scene.dance.resultsDialog.gameObject.activeSelf);
				Assert.False(moveName.gameObject.activeInHierarchy);
				Assert.Equal(player.scoring.GetTotalScore().ToString("N0"), scene.hud.GetComponentInChildren<PlayerScoreDisplay>(true).Value.text);
			}
		}
		finally { Dance.OnSongStarted -= started; Dance.OnChorusBegan -= chorus; Dance.OnChorusEnded -= chorusEnd; Dance.OnSongEnded -= ended; Dance.OnRoundStart -= round; }
	}

	// Held downrock with no taps loses mojo beat by beat; at none the dancer falls, the upkeep failure costs the
	// round's flow bonus, and the fall recovers to standing. Draining stamina stops at 0 and reports it.
	[Fact]
	public void RunningOutOfMojoFallsAndStaminaDrainsToEmpty()
	{
		using (var scene = DanceScene.Build<SoloFreestyleDance>())
		{
			scene.Begin();
			var player = scene.player;
			DanceScene.RunUntil(() => !player.muteInput, 4f);
			var fell = false;
			player.OnUpkeepFailure += () => fell = player.currentSequence == player.controlMap.fallDown;
			player.commandController.SendMoveCommand(player.controlMap.DownrockSlowTap);
			DanceScene.RunUntil(() => fell, 4f);
			Assert.True(fell);
			Assert.Equal(1, player.stats.Get(Statistic.StatisticType.UPKEEP_FAILURE_COUNT).value);
			Engine.Run(GameData.Get.FallRecoveryTime + 0.1f);
			Assert.Same(player.controlMap.standing, player.currentSequence);

			int depleted = 0;
			player.StaminaDepleted += () => depleted++;
			player.Stamina = 2 * GameData.Get.StaminaDrainValue;
			player.drainStamina = true;
			Engine.Run(0.3f);
			Assert.Equal(0f, player.Stamina);
			Assert.True(depleted > 0);
			player.drainStamina = false;

			DanceScene.RunUntil(() => !player.scoring.keepingScore, 4f);
			Assert.Equal(0, player.stats.Get(Statistic.StatisticType.FLOW_BONUS_COUNT).value);
			Assert.Equal(1, player.stats.Get(Statistic.StatisticType.FLOW_BONUS_OPPORTUNITIES).value);
			DanceScene.RunUntil(() => scene.dance.resultsDialog.gameObject.activeSelf, 4f);
		}
	}

	// A new move list leaves the dancer with no move until one plays; a hold, a pose or a reverse meanwhile does nothing.
	[Fact]
	public void HoldPoseAndReverseWithNoMoveDoNothing()
	{
		using (var scene = DanceScene.Build<SoloFreestyleDance>())
		{
			var animation = scene.player.animationController;
			animation.SetMoveList(scene.player.moveList);
			foreach (var type in new[] { CommandType.HOLD, CommandType.POSE, CommandType.REVERSE })
				animation.ExecuteCommand(new Command { type = type, enabled = true });
			Assert.Null(animation.currentSequence);
		}
	}

	// A crowd of four fans cheers the moves, and the moves still score.
	[Fact]
	public void MovesScoreBeforeASmallCrowd()
	{
		using (var scene = DanceScene.Build<SoloFreestyleDance>(more: s => Object.DestroyImmediate(s.roots.Find(r => r.name == "Crowd").transform.GetChild(0).gameObject)))
		{
			scene.Begin();
			DanceScene.RunUntil(() => !scene.player.muteInput, 4f);
			DanceScene.Beats("A", 2);
			Engine.Run(0.5f);
			Assert.True(scene.player.scoring.GetTotalScore() > 0);
		}
	}

	// The Corner's song dances a second round after its first chorus: the HUD hides the flow display as the first
	// round ends and shows it as the second begins, where downrock held with no taps still shows the flow failure.
	[Fact]
	public void TheFlowFailureStillShowsInTheSecondRound()
	{
		using (var scene = DanceScene.Build<SoloFreestyleDance>(location: LocationId.CORNER))
		{
			int rounds = 0;
			System.Action<PlayerId> count = p => rounds++;
			Dance.OnRoundStart += count;
			try
			{
				scene.Begin();
				var player = scene.player;
				var flow = scene.hud.GetComponentInChildren<FlowDisplay>(true);
				DanceScene.RunUntil(() => rounds == 2 && !player.muteInput, 40f);
				Assert.True(flow.gameObject.activeInHierarchy);
				bool failed = false, shown = false;
				player.OnUpkeepFailure += () => { failed = true; shown = flow.GetComponentsInChildren<FlowFailureVisual>().Any(); };
				DanceScene.Beats("A", 2);
				var pad = Rewired.ReInput.players.GetPlayer(0);
				pad.SetAxis("Vertical", -1);
				Engine.Run(0.15f);
				pad.SetAxis("Vertical", 0);
				DanceScene.RunUntil(() => failed, 6f);
				Assert.True(failed);
				Assert.True(shown);
			}
			finally
			{
				Dance.OnRoundStart -= count;
			}
		}
	}
}
