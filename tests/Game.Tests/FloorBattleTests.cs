using System;
using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using UnityEngine;
using Xunit;

// J14: floor battle: a randomizer picks who starts, the player and the AI take turns at the song's round ends, the
// sideline dancer charges and throws burns, the battle bar runs the clock, and the higher score wins.
[Collection("Game")]
public class FloorBattleTests
{
	readonly GameFixture game;

	public FloorBattleTests(GameFixture game) { this.game = game; }

	// Player and AI alternate over the song's four rounds (the AI dances by itself), the battle bar's clock counts the
	// track down, and at the end the results name the higher score's dancer, who takes the winning pose.
	[Fact]
	public void TheDancersTakeTurnsUntilTheSongEndsAndTheHigherScoreWins()
	{
		var scene = BattleScene.Build(true);
		var battle = (FloorBattleDance)scene.dance;
		var dancers = new List<Character>();
		Action<PlayerId> round = p => dancers.Add(battle.dancingCharacter);
		Dance.OnRoundStart += round;
		try
		{
			Start(scene, true);
			Character player = scene.player, ai = battle.opponentCharacter;
			var aiMoves = new List<MoveCategory>();
			ai.animationController.OnSequenceChanged += s => { if (battle.dancingCharacter == ai) aiMoves.Add(s.category); };
			var clock = new List<string>();
			for (float t = 0; t < 24f && !battle.resultsDialog.gameObject.activeSelf; t += 0.5f)
			{
				if (battle.dancingCharacter == player) DanceScene.Tap("A");
				Engine.Run(0.5f - (battle.dancingCharacter == player ? Engine.FrameTime : 0f));
				if (clock.LastOrDefault() != battle.battleBar.clock.text) clock.Add(battle.battleBar.clock.text);
			}
			Engine.Run(0.2f);

			Assert.Equal(new[] { player, ai, player, ai }, dancers);
			Assert.Contains(aiMoves, c => c != MoveCategory.NONE);
			float p = player.scoring.GetTotalScore(), o = ai.scoring.GetTotalScore();
			Assert.True(p > 0 && o > 0 && p != o);
			Assert.Equal(new[] { "0:20", "0:10", "0:01" }, clock.Where(c => c == "0:20" || c == "0:10" || c == "0:01"));
			Assert.Equal(o.ToString("N0"), battle.battleBar.opponentScoreDisplay.text);
			Character winner = p > o ? player : ai, loser = p > o ? ai : player;
			Assert.Contains(winner.config.name + "</color> wins!", Summary(battle));
			Assert.Equal(winner.controlMap.what.name, winner.currentSequence.name);
			Assert.Equal(loser.controlMap.standing.name, loser.currentSequence.name);
		}
		finally
		{
			Dance.OnRoundStart -= round;
			BattleScene.Dispose(scene);
		}
	}

	// On the sideline the player's on-beat taps fill the burn meter; once full, a press during the charge is ignored,
	// and once charged a press throws the burn, which hits the dancing AI (a burn of no category always hits): it falls, the thrower's success shows, and the
	// meter starts filling again. All within the AI's first round, with the shipped tuning; the landed burn scores.
	[Fact]
	public void OnBeatTapsFillTheBurnMeterAndTheChargedBurnFellsTheDancer()
	{
		var gd = GameData.Get;
		var scene = BattleScene.Build(false);
		try
		{
			var battle = Start(scene, false);
			Character player = scene.player, ai = battle.opponentCharacter;
			DanceScene.RunUntil(() => player.commandController is SidelineController, 3f);
			var burn = new[] { battle.playerBurnController, battle.opponentBurnController }.Single(b => b.slider.gameObject.activeSelf);
			DanceScene.Beats("A", 3);
			Assert.Equal(0.75f, burn.slider.value, 3);
			Assert.False(burn.burnChargeIndicator.activeSelf);
			DanceScene.Tap("A");
			Assert.Equal(1f, burn.slider.value, 3);
			Assert.True(burn.burnChargeIndicator.activeSelf);
			DanceScene.Tap("A");
			Engine.Run(gd.burnChargeDuration);
			Assert.True(burn.burnChargeIndicator.activeSelf);

			DanceScene.Tap("A");
			Assert.False(burn.burnChargeIndicator.activeSelf);
			// The AI may be in downrock, whose fall raises no OnFall, so the fall is read from its sequence; the meter
			// empties as the burn lands.
			DanceScene.RunUntil(() => ai.currentSequence == ai.controlMap.fall && burn.slider.value == 0, 3f);
			Assert.Same(ai.controlMap.fall, ai.currentSequence);
			Assert.Equal(ai, battle.dancingCharacter);
			Assert.Equal(0f, burn.slider.value);
			Assert.True(battle.playerBurnController.burnMsgLabel.gameObject.activeInHierarchy);
			Assert.True(player.stats.Get(Statistic.StatisticType.BATTLE_BURN_SCORE).value > 0);
		}
		finally
		{
			BattleScene.Dispose(scene);
		}
	}

	// A tie is no win for the player: the results call a draw and the opponent takes the winning pose. Once the player
	// is on, the song is moved to its last half second, before anybody has scored.
	[Fact]
	public void ATieIsADrawAndTheOpponentTakesTheWinningPose()
	{
		var scene = BattleScene.Build(true);
		try
		{
			var battle = Start(scene, true);
			Character player = scene.player, ai = battle.opponentCharacter;
			DanceScene.RunUntil(() => player.commandController is DanceController, 4f);
			AudioManager.Get.SeekMusicTo(19.5f);
			DanceScene.RunUntil(() => battle.resultsDialog.gameObject.activeSelf, 4f);
			Engine.Step();
			Assert.Equal(0f, player.scoring.GetTotalScore());
			Assert.Equal(0f, ai.scoring.GetTotalScore());
			Assert.Equal("Draw!", Summary(battle));
			Assert.Equal(ai.controlMap.what.name, ai.currentSequence.name);
			Assert.Equal(player.controlMap.standing.name, player.currentSequence.name);
		}
		finally
		{
			BattleScene.Dispose(scene);
		}
	}

	// The randomizer's coin flip, seeded as the scene loads, gave the first round to the player or the AI.
	static FloorBattleDance Start(DanceScene scene, bool playerStarts)
	{
		var battle = (FloorBattleDance)scene.dance;
		scene.Begin(false);
		DanceScene.RunUntil(() => battle.dancingCharacter != null, 6f);
		Assert.Equal(playerStarts ? scene.player : battle.opponentCharacter, battle.dancingCharacter);
		return battle;
	}

	static string Summary(FloorBattleDance battle)
	{
		return battle.resultsDialog.GetComponentInChildren<MultiplayerSummaryPanel>(true).resultText.text;
	}
}
