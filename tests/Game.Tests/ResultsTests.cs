using System;
using System.Linq;
using com.galrarex;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static RewardsScene;

// J21: results and rewards.
[Collection("Game")]
public class ResultsTests
{
	readonly GameFixture game;

	public ResultsTests(GameFixture game) { this.game = game; }

	// Ends a solo dance as SoloFreestyleDance.EndDance does: rewards processed, statistics and rewards handed to the
	// results dialog the dance scene holds, which is then shown; the body presses through it.
	static void AfterSoloDance(float score, string[] movesDone, TutorialFlag flags, Action<ResultsDialog, StatisticsConfig> body)
	{
		var gs = GameState.Get;
		var level = gs.currentLevelPlayConfig;
		var wasFlags = gs.tutorialFlags;
		var playlist = new GameObject("DancePlaylist").AddComponent<PlaylistController>();
		gs.currentLevelPlayConfig = SoloLevel();
		gs.tutorialFlags = flags;
		var flow = SwapFlow();
		var stats = Dancer(CharacterId.NOOGIE, score);
		var dialog = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/ResultsDialog")).GetComponent<ResultsDialog>();
		try
		{
			gs.ProcessRewards(gs.GenerateSoloFreestyleRewards(gs.currentLevelPlayConfig, stats, movesDone));
			dialog.SetStatistics(stats);
			dialog.SetRewards(gs.currentRewards);
			dialog.gameObject.SetActive(true);
			Engine.Run(1.5f);
			body(dialog, stats);
		}
		finally
		{
			SetFlow(flow);
			gs.currentLevelPlayConfig = level;
			gs.tutorialFlags = wasFlags;
			gs.characters[CharacterId.SCRIBBLES].unlocked = false;
			DestroyAll(dialog, stats.character, playlist);
		}
	}

	static string Flow() { return GlobalSystem.Instance.GlobalFSM.ActiveStateName; }

	[Fact]
	public void ResultsStepThroughCrownsDetailsAndCardRewardsThenGoOn()
	{
		var gs = GameState.Get;
		SetCards(gs);
		AfterSoloDance(4200, new[] { "NoogieToprock", "NoogieWindmill" }, TutorialFlag.NEW, (dialog, stats) =>
		{
			int crowns = (int)stats.Get(Statistic.StatisticType.RANK).value;
			Assert.True(crowns > 0);
			var crown = dialog.GetComponentInChildren<ResultsCrownPanel>();
			Assert.Equal("\"Studio Jam\"", crown.trackName.text);
			Assert.Contains(crown.resultText.text, Enumerable.Range(0, crowns).Select(i => I2.Loc.LocalizationManager.GetTranslation("Results/Crown" + crowns + "Result_" + i)));
			Assert.Equal(crowns, crown.medalView.GetComponentsInChildren<Image>().Count(i => i.color == Color.white));

			Press("B", 1.5f);
			var details = dialog.GetComponentInChildren<ResultsDetailsPanel>();
			Assert.True(details.gameObject.activeSelf);
			Assert.True(dialog.bg.activeSelf);
			Assert.Equal("Noogie", details.playerNames[0].text);
			var summary = details.summaryViews[0].rowContainer.GetComponentsInChildren<ResultDetailRow>();
			Assert.Equal(new[] { "      TOTAL SCORE", "      DIFFERENT MOVES" }, summary.Select(r => r.descriptionLabel.text));
			Assert.Equal(new[] { "4,200", "2" }, summary.Select(r => r.valueLabel.text));
			var breakdown = details.detailsViews[0].rowContainer.GetComponentsInChildren<ResultDetailRow>(true);
			Assert.Equal("      CROWD REQUESTS MET", breakdown[1].descriptionLabel.text);
			Assert.Equal("3", breakdown[1].valueLabel.text);
			Assert.Equal("OUT OF 4", breakdown[1].secondaryLabel.text);

			// The tutorial reward: all but one of the opponent's recruit cards.
			Press("B", 1f);
			var recruit = dialog.recruitCardMoment;
			Assert.True(recruit.gameObject.activeSelf);
			Assert.False(details.gameObject.activeSelf);
			Assert.Equal("3 recruit cards earned!", recruit.title.text);
			Assert.Equal(new[] { true, true, true, false }, gs.GetRecruitmentCardsForCharacter(CharacterId.SCRIBBLES).Select(c => c.awarded));
			Assert.Equal(4, recruit.GetComponentsInChildren<CharacterRecruitmentCardView>().Length);
			Assert.False(gs.characters[CharacterId.SCRIBBLES].unlocked);

			// One move card a press, for the two new moves done.
			Press("B", 1f);
			var moves = dialog.moveCardMoment;
			Assert.True(moves.gameObject.activeSelf);
			Assert.Equal("2 new move cards!", moves.title.text);
			Assert.Single(moves.GetComponentsInChildren<CharacterMoveCardView>());
			Press("B", 1f);
			Assert.Equal(new[] { "Toprock", "Windmill" },
				moves.GetComponentsInChildren<CharacterMoveCardView>().Select(v => v.Model.GetConfig().moveName));
			Assert.Equal("2", moves.counterLabel.text);
			Assert.All(gs.GetMoveCardsForCharacter(CharacterId.NOOGIE), c => Assert.True(c.awarded));

			Assert.Equal("Results", Flow());
			Press("B", 1f);
			Assert.Equal("Map", Flow());
		});
		System.IO.File.WriteAllLines("/tmp/agents/results/log.txt", game.Log);
		Assert.DoesNotContain(game.Log, l => l.StartsWith("Exception"));
	}
}
