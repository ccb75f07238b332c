using System;
using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using UnityEngine;
using Xunit;
using S = com.galrarex.Statistic.StatisticType;

// J13: solo freestyle: the song's cues run a dance round and the chorus; at the end the total is ranked in crowns,
// the rewards land in GameState and the results dialog opens with the statistics.
[Collection("Game")]
public class SoloFreestyleTests
{
	readonly GameFixture game;

	public SoloFreestyleTests(GameFixture game) { this.game = game; }

	// Played well (on-beat taps through the round, then the chorus's beats after its one-bar lead-in) the shipped
	// song and thresholds give more than one crown; left alone, one.
	[Theory]
	[InlineData(0, 0)]
	[InlineData(4, 32)]
	[InlineData(0, 0, false)]
	public void ASessionRunsItsRoundsAndEndsRankedWithRewardsAndResults(int beats, int chorusBeats, bool chorusGame = true)
	{
		var cues = new List<string>();
		Action<PlayerId> round = p => cues.Add("round");
		Action chorus = () => cues.Add("chorus");
		Action<bool> chorusEnd = b => cues.Add("chorus end");
		Dance.OnRoundStart += round; Dance.OnChorusBegan += chorus; Dance.OnChorusEnded += chorusEnd;
		try
		{
			// A chorus game that starts inactive is one the dance cannot find: the chorus cues run without it.
			using (var scene = DanceScene.Build<SoloFreestyleDance>(more: s => s.roots.Find(r => r.name == "ChorusGame").SetActive(chorusGame)))
			{
				int mark = game.Log.Count;
				var gs = GameState.Get;
				var routine = gs.currentLevelPlayConfig.routine;
				RoutineRank oldRank = gs.GetRoutineRank(routine.id);
				float oldHigh = gs.GetRoutineHighscore(routine.id);
				scene.Begin();
				var player = scene.player;
				DanceScene.RunUntil(() => !player.muteInput, 4f);
				DanceScene.Beats("A", beats);
				DanceScene.Beats("B", beats);
				DanceScene.RunUntil(() => cues.Contains("chorus"), 5f);
				Engine.Run(2f);
				DanceScene.Beats("B", chorusBeats);
				DanceScene.RunUntil(() => scene.dance.resultsDialog.gameObject.activeSelf, 24f);

				Assert.Equal(new[] { "round", "chorus", "chorus end" }, cues);
				float total = player.stats.Get(S.TOTAL_SCORE).value;
				int crowns = (int)player.stats.Get(S.RANK).value;
				Assert.True(total > 0);
				Assert.Equal(GameData.Get.CrownsForScore(total, routine.difficulty), crowns);
				Assert.Equal(chorusBeats > 0, crowns > 1);
				Assert.Equal((RoutineRank)Math.Max((int)oldRank, crowns), gs.GetRoutineRank(routine.id));
				Assert.Equal(Math.Max(oldHigh, total), gs.GetRoutineHighscore(routine.id));
				Assert.True(gs.currentRewards.All(r => r.processed));
				Assert.True(scene.dance.resultsDialog.gameObject.activeSelf);
				Engine.Run(0.2f);
				var crownPanel = scene.dance.resultsDialog.GetComponentInChildren<ResultsCrownPanel>();
				Assert.Equal("\"" + routine.routineName + "\"", crownPanel.trackName.text);
				Assert.DoesNotContain(game.Log.Skip(mark), l => l.StartsWith("Exception"));
			}
		}
		finally
		{
			Dance.OnRoundStart -= round; Dance.OnChorusBegan -= chorus; Dance.OnChorusEnded -= chorusEnd;
		}
	}
}
