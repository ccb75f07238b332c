/*
 * Tests for GameState progress: rewards, ranks, unlocks, recruitment, saving and loading.
 * NewGameAtStudio resets the shared GameState.Get to a new game set up for the studio's first
 * routine. Dance builds a scored dancer, then generates and processes its solo rewards the way a
 * finished dance would. Dispose deletes the save file and clears the level config, so no test
 * leaks progress into the next. A readable save makes Load replace the GameState.Get instance; an
 * unreadable one keeps it.
 */
using System.IO;
using System.Linq;
using com.galrarex;
using UnityEngine;
using Xunit;

// J2: player progress kept, saved and loaded.
[Collection("Game")]
public class PlayerProgressTests : System.IDisposable
{
	readonly GameFixture game;

	public PlayerProgressTests(GameFixture game) { this.game = game; }

	static string SaveFile => Path.Combine(Application.persistentDataPath, "v1_fk.sav");

	/// <summary>
	/// The first routine of the studio location, used for every rank and highscore check.
	/// </summary>
	static RoutineConfig StudioRoutine => GameData.Get.GetLocationConfig(LocationId.STUDIO).routines[0];

	// The crowns a good dance (900 points) earns by the GameData thresholds: three or more, short of five.
	static RoutineRank GoodRank => (RoutineRank)GameData.Get.CrownsForScore(900, StudioRoutine.difficulty);

	public void Dispose()
	{
		File.Delete(SaveFile);
		GameState.Get.currentLevelPlayConfig = new LevelPlayConfig();
	}

	// A new game at a solo dance in the studio, Noogie against Scribbles, the basics behind.
	static GameState NewGameAtStudio()
	{
		var gs = GameState.Get;
		gs.InitializeToNewGame();
		// With BASICS_REWARD already set, a dance earns one recruit card rather than the three the
		// first reward gives (see the recruit test).
		gs.tutorialFlags = TutorialFlag.BASICS | TutorialFlag.BASICS_REWARD;
		gs.currentLevelPlayConfig = new LevelPlayConfig { danceMode = DanceMode.SOLO_FREESTYLE, locationId = LocationId.STUDIO, opponentCharacterId = CharacterId.SCRIBBLES, routine = StudioRoutine };
		gs.current.SetCharacterForPlayer(PlayerId.SINGLE, CharacterId.NOOGIE);
		return gs;
	}

	// A solo dance ended with this score: its rewards generated and processed, as SoloFreestyleDance.EndDance does.
	static void Dance(GameState gs, float score, params string[] moves)
	{
		// The dancer's object is destroyed in finally even when reward processing throws.
		var stats = RewardsScene.Dancer(CharacterId.NOOGIE, score);
		try { gs.ProcessRewards(gs.GenerateSoloFreestyleRewards(gs.current, stats, moves)); }
		finally { Object.Destroy(stats.character.gameObject); }
	}

	[Fact]
	public void ProgressComesBackFromTheSaveFile()
	{
		var gs = NewGameAtStudio();
		gs.UnlockFirstPlayer(CharacterId.NOOGIE);
		Dance(gs, 900, "NoogieWindmill");
		gs.tutorialFlags |= TutorialFlag.INTRO;
		gs.musicVolume = 0.4f;
		gs.sfxVolume = 0.3f;
		gs.SetHasSeen("epilogue");
		gs.Save();
		Assert.True(File.Exists(SaveFile));

		// Load builds a new GameState, so gs is stale afterwards and every check reads
		// GameState.Get.
		gs.Load();
		var loaded = GameState.Get;
		Assert.NotSame(gs, loaded);
		Assert.Equal(GoodRank, loaded.GetRoutineRank(StudioRoutine.id));
		Assert.Equal(900f, loaded.GetRoutineHighscore(StudioRoutine.id));
		Assert.Equal(new[] { CharacterId.NOOGIE }, loaded.GetUnlockedCharacters().Select(c => c.id));
		Assert.Equal(new[] { CharacterId.SCRIBBLES }, loaded.GetLockedCharacters().Select(c => c.id));
		// The 900-point dance unlocked CORNER besides the STUDIO the new game starts with.
		Assert.Equal(new[] { LocationId.STUDIO, LocationId.CORNER }, loaded.GetUnlockedLocations().Select(l => l.id));
		Assert.True(loaded.GetMoveCard(CharacterId.NOOGIE, "NoogieWindmill").awarded);
		Assert.Equal(1, loaded.GetRecruitmentProgress(CharacterId.SCRIBBLES));
		Assert.Equal(CharacterId.SCRIBBLES, loaded.lastPartialRecruit);
		Assert.Equal(TutorialFlag.BASICS | TutorialFlag.BASICS_REWARD | TutorialFlag.INTRO, loaded.tutorialFlags);
		Assert.Equal(0.4f, loaded.musicVolume);
		Assert.Equal(0.3f, loaded.sfxVolume);
		Assert.True(loaded.HasSeen("epilogue"));
	}

	[Fact]
	public void AnUnreadableSaveIsDeletedAndANewGameBegins()
	{
		var gs = GameState.Get;
		gs.tutorialFlags = TutorialFlag.ALL;
		// Unreadable content makes Load delete the file, keep the same instance and reset it to
		// new-game flags, logging an error.
		File.WriteAllText(SaveFile, "not a save");
		int mark = game.Log.Count;

		gs.Load();
		Assert.Same(gs, GameState.Get);
		Assert.False(File.Exists(SaveFile));
		Assert.Equal(TutorialFlag.NEW, gs.tutorialFlags);
		Assert.Contains("Error: Couldn't load PlayerData:", game.Log.Skip(mark));
	}

	[Fact]
	public void ABetterDanceRanksScoresAndUnlocksAndAWorseOneKeepsThem()
	{
		var gs = NewGameAtStudio();
		Dance(gs, 900);
		Assert.Equal(GoodRank, gs.GetRoutineRank(StudioRoutine.id));
		Assert.Equal(900f, gs.GetRoutineHighscore(StudioRoutine.id));
		// 900 points unlocks CORNER but not UN.
		Assert.True(gs.locations[LocationId.CORNER].unlocked);
		Assert.False(gs.locations[LocationId.UN].unlocked);
		Assert.Equal(1, gs.GetRecruitmentProgress(CharacterId.SCRIBBLES));

		// A lower score yields no rewards, and the earlier rank and highscore are kept.
		Dance(gs, 300);
		Assert.Empty(gs.currentRewards);
		Assert.Equal(GoodRank, gs.GetRoutineRank(StudioRoutine.id));
		Assert.Equal(900f, gs.GetRoutineHighscore(StudioRoutine.id));
	}

	[Fact]
	public void TheFirstOpponentGivesAllButOneRecruitCardAndTheLastRecruitsThem()
	{
		var gs = NewGameAtStudio();
		// With only BASICS set, even a 300-point dance gives three of the four cards and marks
		// BASICS_REWARD. The fourth card, from the next dance, recruits the opponent.
		gs.tutorialFlags = TutorialFlag.BASICS;
		Dance(gs, 300);
		Assert.Equal(3, gs.GetRecruitmentProgress(CharacterId.SCRIBBLES));
		Assert.True((gs.tutorialFlags & TutorialFlag.BASICS_REWARD) != 0);
		Assert.False(gs.characters[CharacterId.SCRIBBLES].unlocked);

		Dance(gs, 900);
		Assert.Equal(4, gs.GetRecruitmentProgress(CharacterId.SCRIBBLES));
		Assert.True(gs.characters[CharacterId.SCRIBBLES].unlocked);
		Assert.Contains(gs.currentRewards, r => r is CharacterRecruitedReward);
	}

	[Fact]
	public void AnAchievementIsValidatedAndTheAbsentSteamServiceDeclinesIt()
	{
		var gs = NewGameAtStudio();
		var studio = GameData.Get.GetLocationConfig(LocationId.STUDIO).routines;
		Assert.False(GameData.Get.AchievementConfig.Validate(AchievementId.MASTER_STUDIO));

		// Five crowns on every studio routine satisfies MASTER_STUDIO.
		gs.ProcessRewards(studio.Select(r => new NewRankReward(r.id, RoutineRank.FIVECROWNS)).ToList());
		Assert.True(GameData.Get.AchievementConfig.Validate(AchievementId.MASTER_STUDIO));
		int mark = game.Log.Count;
		// Awarding is declined with a warning because Steamworks is not ready, even though the
		// achievement validates.
		Assert.False(gs.ProcessAchievement(AchievementId.MASTER_STUDIO));
		Assert.Contains(game.Log.Skip(mark), l => l.StartsWith("Warning:") && l.EndsWith("Skipping achievement award, Steamworks not ready."));
	}
}
