/*
 * Tests the results dialog that follows a dance. AfterSoloDance saves the game state's tutorial
 * flags, awarded cards and unlocked locations and characters. It builds a solo dance scene, makes
 * a dancer with RewardsScene.Dancer, generates and processes that dancer's rewards, then gives the
 * statistics and rewards to the scene's results dialog before the test body runs. Its finally
 * restores what it saved, so later tests in the shared "Game" collection start from the same save.
 * The bodies press "B" through each panel and check that the flow's active state goes from "Dance"
 * to "Map" on the last press. The battle theory instead instantiates the battle results prefab
 * directly with two dancers.
 */
using System;
using System.Linq;
using com.galrarex;
using DarkTonic.MasterAudio;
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

	// A solo dance from the map, loaded by the flow's dance state, ended as SoloFreestyleDance.EndDance ends it: rewards
	// processed, statistics and rewards handed to the results dialog the dance scene holds, which is then shown; the
	// body presses through it.
	static void AfterSoloDance(float score, string[] movesDone, TutorialFlag flags, Action<ResultsDialog, StatisticsConfig> body)
	{
		var gs = GameState.Get;
		var wasFlags = gs.tutorialFlags;
		var cards = gs.GetAllCards().Where(c => c.awarded).ToArray();
		// Locations and characters go into one object list so a single Contains check serves both
		// when restoring; anything unlocked during the test, such as a recruited opponent, is
		// locked again.
		var unlocked = gs.locations.Values.Where(l => l.unlocked).Cast<object>().Concat(gs.characters.Values.Where(c => c.unlocked)).ToList();
		// The map's own tutorial reward, given on the way to the dance, is not the one under test.
		gs.tutorialFlags |= TutorialFlag.BASICS_REWARD;
		using (var scene = DanceScene.Build<SoloFreestyleDance>())
		{
			// The test's flags are set only after the scene is built, so reward generation sees
			// them rather than the flags the map left.
			gs.tutorialFlags = flags;
			var stats = Dancer(CharacterId.NOOGIE, score);
			var dialog = scene.dance.resultsDialog;
			try
			{
				// Rewards are processed here, before the dialog opens, so cards are already
				// awarded and characters already unlocked when the body runs.
				gs.ProcessRewards(gs.GenerateSoloFreestyleRewards(gs.currentLevelPlayConfig, stats, movesDone));
				dialog.SetStatistics(stats);
				dialog.SetRewards(gs.currentRewards);
				dialog.gameObject.SetActive(true);
				// 1.5 s gives the dialog time to show its first panel, the crowns.
				Engine.Run(1.5f);
				body(dialog, stats);
			}
			finally
			{
				gs.tutorialFlags = wasFlags;
				SetCards(gs, cards);
				gs.locations.Values.Each(l => l.unlocked = unlocked.Contains(l));
				gs.characters.Values.Each(c => c.unlocked = unlocked.Contains(c));
				DestroyAll(stats.character);
			}
		}
	}

	static string Flow() { return GlobalSystem.Instance.GlobalFSM.ActiveStateName; }

	[Fact]
	public void ResultsStepThroughCrownsDetailsAndCardRewardsThenGoOn()
	{
		// Only log lines written after this mark are checked for exceptions at the end.
		int mark = game.Log.Count;
		var gs = GameState.Get;
		// With no cards listed, every card is locked, so every card shown later comes from this
		// run.
		SetCards(gs);
		AfterSoloDance(1100, new[] { "NoogieToprock", "NoogieWindmill" }, TutorialFlag.NEW, (dialog, stats) =>
		{
			// The crown count comes from the RANK that Dancer set from CrownsForScore(1100,
			// routine difficulty).
			int crowns = (int)stats.Get(Statistic.StatisticType.RANK).value;
			Assert.True(crowns > 0);
			var crown = dialog.GetComponentInChildren<ResultsCrownPanel>();
			Assert.Equal("\"Studio Freestyle\"", crown.trackName.text);
			// The line must be one of the crown count's localized results; with 2 crowns that is
			// Crown2Result_0 or Crown2Result_1.
			Assert.Contains(crown.resultText.text, Enumerable.Range(0, crowns).Select(i => I2.Loc.LocalizationManager.GetTranslation("Results/Crown" + crowns + "Result_" + i)));
			// Lit medals are the white images, one for each crown.
			Assert.Equal(crowns, crown.medalView.GetComponentsInChildren<Image>().Count(i => i.color == Color.white));

			Press("B", 1.5f);
			var details = dialog.GetComponentInChildren<ResultsDetailsPanel>();
			Assert.True(details.gameObject.activeSelf);
			Assert.True(dialog.bg.activeSelf);
			Assert.Equal("Noogie", details.playerNames[0].text);
			var summary = details.summaryViews[0].rowContainer.GetComponentsInChildren<ResultDetailRow>();
			Assert.Equal(new[] { "      TOTAL SCORE", "      DIFFERENT MOVES" }, summary.Select(r => r.descriptionLabel.text));
			// Dancer's TOTAL_SCORE of 1100 is shown with a group separator, and its
			// UNIQUE_MOVE_COUNT of 2 is shown as "2".
			Assert.Equal(new[] { "1,100", "2" }, summary.Select(r => r.valueLabel.text));
			var breakdown = details.detailsViews[0].rowContainer.GetComponentsInChildren<ResultDetailRow>(true);
			Assert.Equal("      CROWD REQUESTS MET", breakdown[1].descriptionLabel.text);
			// 3 out of 4 comes from Dancer's ACHIEVED and TOTAL crowd request counts.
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
			// Scribbles stays locked because one of the four cards is still unawarded.
			Assert.False(gs.characters[CharacterId.SCRIBBLES].unlocked);

			// One move card a press, for the two new moves done.
			Press("B", 1f);
			var moves = dialog.moveCardMoment;
			Assert.True(moves.gameObject.activeSelf);
			Assert.Equal("2 new move cards!", moves.title.text);
			// The first press shows only one card; the next press adds the second.
			Assert.Single(moves.GetComponentsInChildren<CharacterMoveCardView>());
			Press("B", 1f);
			Assert.Equal(new[] { "Toprock", "Windmill" },
				moves.GetComponentsInChildren<CharacterMoveCardView>().Select(v => v.Model.GetConfig().moveName));
			Assert.Equal("2", moves.counterLabel.text);
			Assert.All(gs.GetMoveCardsForCharacter(CharacterId.NOOGIE), c => Assert.True(c.awarded));

			// The flow stays in Dance while the dialog is open; the press after the last panel
			// leads to Map.
			Assert.Equal("Dance", Flow());
			Press("B", 1f);
			Assert.Equal("Map", Flow());
		});
		Assert.DoesNotContain(game.Log.Skip(mark), l => l.StartsWith("Exception"));
	}

	[Fact]
	public void WithNoCardsEarnedBothRewardMomentsAreSkipped()
	{
		SetCards(GameState.Get);
		// A score of 300, no moves and the basics reward already given earn no cards.
		AfterSoloDance(300, new string[0], TutorialFlag.BASICS_REWARD, (dialog, stats) =>
		{
			// Only two panels, the crowns and the details, so two presses reach Map.
			Assert.Equal(2, dialog.panels.Count);
			Press("B", 1f);
			Assert.True(dialog.GetComponentInChildren<ResultsDetailsPanel>().gameObject.activeSelf);
			Press("B", 1f);
			Assert.Equal("Map", Flow());
			Assert.False(dialog.recruitCardMoment.gameObject.activeSelf);
			Assert.False(dialog.moveCardMoment.gameObject.activeSelf);
		});
	}

	[Fact]
	public void TheLastRecruitCardRecruitsTheOpponentAndAPressSkipsTheReveal()
	{
		var gs = GameState.Get;
		// With three of Scribbles's four recruit cards already held, the card this run earns is
		// the last one.
		SetCards(gs, Recruit(CharacterId.SCRIBBLES, 0), Recruit(CharacterId.SCRIBBLES, 1), Recruit(CharacterId.SCRIBBLES, 2));
		AfterSoloDance(6000, new string[0], TutorialFlag.BASICS_REWARD, (dialog, stats) =>
		{
			Assert.True(stats.Get(Statistic.StatisticType.RANK).value >= 3);
			// Scribbles is already unlocked here because AfterSoloDance processed the rewards
			// first.
			Assert.True(gs.characters[CharacterId.SCRIBBLES].unlocked);
			Press("B", 0.6f);
			// These two presses pass the crown and details panels and reach the recruit moment.
			Press("B", 0.6f);
			var recruit = dialog.recruitCardMoment;
			Assert.Equal("New crew member!", recruit.title.text);
			// The name stays hidden while the reveal plays; the next press skips to its end.
			Assert.False(recruit.characterNameLabel.gameObject.activeSelf);
			Press("B", 1f);
			Assert.True(recruit.characterNameLabel.gameObject.activeSelf);
			Assert.All(recruit.GetComponentsInChildren<CharacterRecruitmentCardView>(), v => Assert.Equal(Color.white, v.recruitCharacterSprite.color));
			Assert.Equal("Scribbles", recruit.characterNameLabel.text);
			Assert.Equal("Dance", Flow());
			Press("B", 1f);
			Assert.Equal("Map", Flow());
		});
	}

	// A floor battle hands both dancers' statistics over and no rewards (FloorBattleDance.EndBattle).
	[Theory]
	[InlineData(3000, true)]
	[InlineData(2000, false)]
	public void TheBattleSummaryNamesTheWinnerOrADraw(float opponentScore, bool opponentWins)
	{
		// With the opponent ahead, the text names the opponent in a colour tag built from p2Color;
		// equal scores of 2000 give a draw.
		var expected = opponentWins ? "<#" + ColorUtility.ToHtmlStringRGB(GameData.Get.p2Color) + ">Scribbles</color> wins!" : "Draw!";
		var gs = GameState.Get;
		var level = gs.currentLevelPlayConfig;
		// The level is swapped for the solo level and restored in finally.
		gs.currentLevelPlayConfig = SoloLevel();
		var playlist = new GameObject("DancePlaylist").AddComponent<PlaylistController>();
		var player = Dancer(CharacterId.NOOGIE, 2000);
		var opponent = Dancer(CharacterId.SCRIBBLES, opponentScore);
		var dialog = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/BattleResultsDialog")).GetComponent<ResultsDialog>();
		try
		{
			dialog.SetStatistics(player, opponent);
			dialog.gameObject.SetActive(true);
			Engine.Run(0.2f);
			Assert.Equal(expected, dialog.GetComponentInChildren<MultiplayerSummaryPanel>().resultText.text);
		}
		finally
		{
			gs.currentLevelPlayConfig = level;
			DestroyAll(dialog, player.character, opponent.character, playlist);
		}
	}
}
