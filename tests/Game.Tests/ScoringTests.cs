using System.Linq;
using com.galrarex;
using UnityEngine;
using Xunit;
using S = com.galrarex.Statistic.StatisticType;

// J12: scoring: a known run of moves gives the score GameData's values make.
[Collection("Game")]
public class ScoringTests
{
	// Toprock, Shuffle, Kick on the beat: base points by category times Noogie's toprock stat, a new-move bonus
	// each, the on-beat taps, the "Step Up" combo, the crowd's toprock request, the round's flow bonus.
	[Fact]
	public void AKnownRunOfMovesScoresByTheGameDataValues()
	{
		var gd = GameData.Get;
		using (var scene = DanceScene.Build<SoloFreestyleDance>())
		{
			scene.Begin();
			var player = scene.player;
			DanceScene.RunUntil(() => !player.muteInput, 4f);
			DanceScene.Beats("A", 2);
			DanceScene.Beats("B", 2);
			DanceScene.Beats("X", 2);
			DanceScene.RunUntil(() => scene.dance.resultsDialog.gameObject.activeSelf, 22f);
			var st = player.stats;
			float V(S t) => st.Get(t).value;
			Assert.Equal(V(S.BASE_SCORE) * gd.topRockBaseScore * player.config.topRockStat / gd.topRockBaseScore, V(S.TOPROCK_SCORE));
			Assert.True(V(S.BASE_SCORE) > 0);
			Assert.Equal(3 * gd.NewMoveBonus, V(S.FLAVOR_SCORE));
			Assert.Equal(3, V(S.FUNK_ONBEAT_INPUTS));
			Assert.Equal(3 * gd.rhythmBonus2, V(S.FUNK_SCORE));
			Assert.Equal(gd.ComboBonus3Move, V(S.COMBO_SCORE));
			Assert.Equal(gd.FlowBonusScore, V(S.FLOW_BONUS_SCORE));
			Assert.Equal(gd.CrowdRequestBonus2Sec, V(S.FIRE_SCORE));
			Assert.Equal(V(S.TOPROCK_SCORE) + V(S.FLAVOR_SCORE) + V(S.FUNK_SCORE) + V(S.COMBO_SCORE) + V(S.FLOW_BONUS_SCORE) + V(S.FIRE_SCORE), V(S.TOTAL_SCORE));
			Assert.Equal(gd.CrownsForScore(V(S.TOTAL_SCORE), GameState.Get.current.routine.difficulty), V(S.RANK));
		}
	}

	// The same run with the "Step Up" combo turned off scores no combo.
	[Fact]
	public void ADisabledComboIsNotScored()
	{
		using (var scene = DanceScene.Build<SoloFreestyleDance>())
		{
			var player = scene.player;
			var combo = player.config.data.combos.Single(c => c.comboName == "Step Up");
			combo.enabled = false;
			try
			{
				scene.Begin();
				DanceScene.RunUntil(() => !player.muteInput, 4f);
				DanceScene.Beats("A", 2);
				DanceScene.Beats("B", 2);
				DanceScene.Beats("X", 2);
				Engine.Run(2f);
				Assert.True(player.stats.Get(S.FLAVOR_SCORE).value >= 3 * GameData.Get.NewMoveBonus);
				Assert.Equal(0, player.stats.Get(S.COMBO_SCORE).value);
			}
			finally
			{
				combo.enabled = true;
			}
		}
	}

	// A strobe pays PowerStrobeBonus, and the results breakdown values the strobe count at that same bonus.
	[Fact]
	public void AStrobeIsPaidAndBrokenDownAtThePowerStrobeBonus()
	{
		using (var scene = DanceScene.Build<SoloFreestyleDance>())
		{
			scene.Begin();
			var player = scene.player;
			DanceScene.RunUntil(() => !player.muteInput, 4f);
			player.SetStrobeEffect(true);
			player.scoring.ProcessFMetrics();
			Assert.Equal(1, player.stats.Get(S.STROBE_COUNT).value);
			Assert.Equal(GameData.Get.PowerStrobeBonus, player.stats.Get(S.STROBE_SCORE).value);
			player.SetStrobeEffect(false);
		}
	}

	// Crowns: the highest threshold reached less the routine's difficulty, kept within 1..5: a score at a threshold
	// gets one crown more than just under it, a harder routine one less, and no score gets under one crown.
	[Fact]
	public void CrownsForScoreStepsAtEachThresholdAndStaysWithinOneToFive()
	{
		var gd = GameData.Get;
		var t = gd.crownScoreThresholds;
		float at = t[3];
		Assert.Equal(gd.CrownsForScore(at - 0.5f, 0) + 1, gd.CrownsForScore(at, 0));
		Assert.Equal(gd.CrownsForScore(at, 0) - 1, gd.CrownsForScore(at, (RoutineDifficulty)1));
		Assert.Equal(1, gd.CrownsForScore(t[0] - 1, 0));
		Assert.Equal(1, gd.CrownsForScore(at, (RoutineDifficulty)9));
		Assert.InRange(gd.CrownsForScore(t[t.Length - 1] * 100, 0), 1, 5);
	}
}
