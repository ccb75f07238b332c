/*
 * Holds the player's saved progress (settings, routine ranks and high scores, character and
 * location states, card collections) and applies gameplay results to it. The Generate*Rewards
 * methods turn a finished dance into Reward objects. ProcessRewards applies them in passes,
 * queuing follow-up unlocks, and then writes the state to disk through a lazily created save
 * strategy. Load either swaps a deserialized instance into GlobalSystem.Instance.gameState or
 * initializes this one as a new game. After deserialization, OnDeserialization rebuilds the
 * dictionaries and adds states for configured characters or locations missing from the save.
 * ConfigureAllLevels and ConfigureMapTutorialLevel fill the unsaved playableLevels list, and
 * achievements go through a lazily created Steam-backed strategy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Versioning;
using System.Text;
using com.galrarex;
using UnityEngine;

namespace com.galrarex
{
/// <summary>
/// BinaryFormatter writes every field not marked NonSerialized, including the hidden backing fields
/// of the characters and locations auto-properties. Implementing IDeserializationCallback makes the
/// formatter call OnDeserialization once the whole object graph is rebuilt.
/// </summary>
[Serializable]
public class GameState : IDeserializationCallback
{
  public string languageCode = string.Empty;
  /// <summary>
  /// Bit flags. BASICS_REWARD is set the first time GenerateSoloFreestyleRewards hands out the
  /// tutorial batch of recruitment cards, so that batch is given only once.
  /// </summary>
  public TutorialFlag tutorialFlags;
  /// <summary>
  /// Character that most recently received a recruitment card. ConfigureAllLevels and
  /// ConfigureMapTutorialLevel prefer it as the next opponent.
  /// </summary>
  public CharacterId lastPartialRecruit;
  public bool instructionsEnabled;
  /// <summary>
  /// ValidateState treats a musicVolume of exactly 0 as unset, so a saved value of 0 is replaced on
  /// load.
  /// </summary>
  public float musicVolume, sfxVolume, audioLatency;
  /// <summary>
  /// Maps a key to a seen flag. A missing key reads as not seen.
  /// </summary>
  Dictionary<string, bool> watched;

  /// <summary>
  /// Both arrays are indexed by (int)RoutineId and get 34 slots on a new game. Ids outside that
  /// range read as INCOMPLETE and 0 through the getters below.
  /// </summary>
  RoutineRank[] routineRankings;
  float[] routineHighscores;

  List<CharacterRecruitmentCardState> recruitmentCards;
  List<CharacterMoveCardState> moveCards;
  /// <summary>
  /// Still built for a new game and returned by GetAllCards and GetComboCardsForCharacter, but left
  /// out of the breakdeck ordering and numbering.
  /// </summary>
  [Obsolete] List<CharacterComboCardState> comboCards;

  /// <summary>
  /// These three fields are not saved, so they are null after a load until ConfigureAllLevels or
  /// ConfigureMapTutorialLevel, ProcessRewards or AbortDance, or the current property assigns them.
  /// </summary>
  [NonSerialized] public List<LevelPlayConfig> playableLevels;
  [NonSerialized] public LevelPlayConfig currentLevelPlayConfig;
  [NonSerialized] public List<Reward> currentRewards;

  /// <summary>
  /// BinaryFormatter builds objects without running constructors or field initializers, so this log
  /// appears only for instances created in code, never for loaded ones.
  /// </summary>
  public GameState()
  {
    Debug.Log("<color='yellow'>NEW GameState</color>");
  }

  /// <summary>
  /// Always reads the instance held by GlobalSystem. After Load replaces that instance, the object
  /// Load was called on is no longer the one Get returns.
  /// </summary>
  public static GameState Get { get { return GlobalSystem.Instance.gameState; } }

  /// <summary>
  /// Keyed by character id. Built from config in InitializeToNewGame, or restored from the save and
  /// then topped up by ValidateState.
  /// </summary>
  public Dictionary<CharacterId, CharacterState> characters
  {
    get;
    private set;
  }

  public Dictionary<LocationId, LocationState> locations
  {
    get;
    private set;
  }

  public LevelPlayConfig current { get
  {
    // Creates a default config on first access. This matters after a load, because the backing
    // field is not saved.
    return currentLevelPlayConfig ?? (currentLevelPlayConfig = new LevelPlayConfig());
  } }

  /// <summary>
  /// Called by the formatter after the full graph is read, before Load hands the object back.
  /// </summary>
  public void OnDeserialization(object sender)
  {
    Debug.Log("<color='yellow'>Deserialized!</color>");
    // Dictionary restores its entries in its own deserialization callback, and callbacks run in no
    // guaranteed order. Calling both explicitly here fills them before ValidateState uses
    // ContainsKey and Add on them.
    characters.OnDeserialization(sender);
    locations.OnDeserialization(sender);
    ValidateState();
  }

  ~GameState()
  {
    // Logs whether the collected instance is still the global one, which shows when a replaced
    // GameState is released.
    Debug.LogFormat("<color='yellow'>DELETE GameState</color> {0} this={1}", languageCode, (this == Get));
  }

  public void Cleanup()
  {
    // Only cleans up a saver that was already created. It does not create one just to clean it.
    if (_saver != null) _saver.Cleanup();
  }

  /// <summary>
  /// Reconciles a loaded save with current config. Each configured character or location missing
  /// from the dictionaries gets a fresh state, so entries added to config after the save was
  /// written still appear. Existing entries are kept untouched.
  /// </summary>
  void ValidateState()
  {
    Debug.LogFormat("<color='yellow'>Validating GameState.</color>");
    var characterConfig = GameData.Get.characterConfig;
    var locationConfig = GameData.Get.locationConfig;
    foreach (var cc in characterConfig)
    {
      if (!characters.ContainsKey(cc.id))
        characters.Add(cc.id, CharacterState.CreateFor(cc));
    }
    foreach (var lc in locationConfig)
    {
      if (!locations.ContainsKey(lc.id))
        locations.Add(lc.id, LocationState.CreateFor(lc));
    }
    // A zero music volume is read as an unset or old save and reset to the defaults, which also
    // overwrites sfxVolume.
    if(musicVolume == 0)
    {
      musicVolume = 1.0f;
      sfxVolume = 0.9f;
    }
  }

  /// <summary>
  /// Builds a complete fresh state from GameData config. Every collection is created here, so the
  /// card and dictionary queries below assume this method or a successful load ran first.
  /// </summary>
  public void InitializeToNewGame()
  {
    Debug.Log("Initializing GameState to new game state.");
    watched = new Dictionary<string, bool>();
    currentLevelPlayConfig = new LevelPlayConfig();
    playableLevels = new List<LevelPlayConfig>();
    instructionsEnabled = true;
    tutorialFlags = TutorialFlag.NEW;
    // 34 slots, one per RoutineId value used as an index by the rank and score methods.
    routineHighscores = new float[34];
    routineRankings = new RoutineRank[34];
    var characterConfig = GameData.Get.characterConfig;
    var locationConfig = GameData.Get.locationConfig;
    // ToDictionary throws if two config entries share an id.
    characters = characterConfig.Select(CharacterState.CreateFor).ToDictionary(c => c.id);
    locations = locationConfig.Select(LocationState.CreateFor).ToDictionary(l => l.id);
    recruitmentCards = CharacterRecruitmentCardState.CreateAll().ToList();
    moveCards = CharacterMoveCardState.CreateAll().ToList();
    comboCards= CharacterComboCardState.CreateAll().ToList();
    currentRewards = new List<Reward>();
    musicVolume = 1.0f;
    sfxVolume = 0.9f;
    audioLatency = 0f;
    languageCode = string.Empty;
    // Numbers recruitment and move cards 1, 2, 3… in breakdeck order. The order comes from
    // BreakdeckCardOrdering, so a change to that comparer renumbers cards in new games.
    GetOrderedBreakdeckCards().Each((moveCard, i) => moveCard.uniqueCardNumber = i + 1);
    DEBUGGING_LogUnlockedCharacters();
    GameData.Get.characterConfig.Each(cc => cc.Dispose());
    GlobalSystem.Instance.DeepClean();
  }

  /// <summary>
  /// Yields recruitment, then combo, then move cards, each group in list order.
  /// </summary>
  public IEnumerable<BaseCharacterCardState> GetAllCards()
  {
    return recruitmentCards.Cast<BaseCharacterCardState>().Concat(comboCards.Cast<BaseCharacterCardState>()).Concat(moveCards.Cast<BaseCharacterCardState>());
  }

  /// <summary>
  /// Combo cards are excluded. OrderBy is a stable sort, so cards the comparer ranks equal keep
  /// their list order.
  /// </summary>
  public IOrderedEnumerable<BaseCharacterCardState> GetOrderedBreakdeckCards()
  {
    return recruitmentCards.Cast<BaseCharacterCardState>().Concat(moveCards.Cast<BaseCharacterCardState>()).OrderBy(c => c, new BreakdeckCardOrdering());
  }

  /* Snapshot methods */
  public IEnumerable<CharacterRecruitmentCardState> GetRecruitmentCardsForCharacter(CharacterId characterId, bool onlyAwarded = false)
  {
    // The query is deferred, so it reflects awards made after it is built but before it is
    // enumerated.
    var e = recruitmentCards.Where((card) => card.characterId == characterId);
    if (onlyAwarded) e = e.Where((card) => card.awarded);
    return e;
  }

  /// <summary>
  /// Counts awarded recruitment cards for the character. ProcessRewards compares this with
  /// CharacterCardArtConfig.RECRUIT_CARDS_TOTAL to decide when the character is fully recruited.
  /// </summary>
  public int GetRecruitmentProgress(CharacterId characterId)
  {
    return recruitmentCards.Count((card) => card.characterId == characterId && card.awarded);
  }

  /// <summary>
  /// Scans the result of GetLockedCharacters and returns the one with the most awarded recruitment
  /// cards. The comparison is strict, so on a tie the first in dictionary order wins. An empty list
  /// returns CharacterId.NONE, because maxRecruits starts at -1 and is never beaten.
  /// </summary>
  public CharacterId GetMostRecruitedCharacter()
  {
    var unlockedCharacters = this.GetLockedCharacters();
    CharacterId mostRecruited = CharacterId.NONE;
    int maxRecruits = -1;
    for (int i = 0; i < unlockedCharacters.Count; i++)
    {
      var nextId = unlockedCharacters[i].id;
      var progress = GetRecruitmentProgress(nextId);
      if( progress > maxRecruits )
      {
        maxRecruits = progress;
        mostRecruited = nextId;
      }
    }
    return mostRecruited;
  }

  /// <summary>
  /// Returns the indexInGroup of each unawarded recruitment card for the character. These are the
  /// values reward generation draws from.
  /// </summary>
  public IEnumerable<int> GetRemainingRecruitCardIndices(CharacterId characterId)
  {
    return recruitmentCards.Where(c => c.characterId == characterId && c.awarded == false).Select(c => c.indexInGroup);
  }

  public IEnumerable<CharacterMoveCardState> GetMoveCardsForCharacter(CharacterId characterId, bool onlyAwarded = false)
  {
    var e = moveCards.Where((card) => card.characterId == characterId);
    if (onlyAwarded) e = e.Where((card) => card.awarded);
    return e;
  }

  /// <summary>
  /// Every unawarded move card of any character. This is the pool used by
  /// WeightedRandomMoveCardProvider.
  /// </summary>
  public IEnumerable<CharacterMoveCardState> GetLockedMoveCards()
  {
    return moveCards.Where((card) => !card.awarded);
  }

  public CharacterMoveCardState GetMoveCard(CharacterId characterId, string sequenceId)
  {
    // List.Find returns null when no card of that character has this sequence id.
    return moveCards.Find((card) => card.characterId == characterId && card.sequenceId == sequenceId);
  }

  public IEnumerable<CharacterComboCardState> GetComboCardsForCharacter(CharacterId characterId, bool onlyAwarded = false)
  {
    var e = comboCards.Where((card) => card.characterId == characterId);
    if (onlyAwarded) e = e.Where((card) => card.awarded);
    return e;
  }

  public CharacterRecruitmentCardState GetCardStateForReward(CharacterRecruitmentCardReward reward)
  {
    // Returns null when no card matches the character and index.
    return recruitmentCards.Find((card) => card.characterId == reward.character && card.indexInGroup == reward.cardIndex);
  }

  /// <summary>
  /// The reward index counts positions among this character's move cards in list order.
  /// ElementAtOrDefault gives null when the index is past the end.
  /// </summary>
  public CharacterMoveCardState GetCardStateForReward(CharacterMoveCardReward reward)
  {
    // for now, sequences are given an index and we just grab it directly by this index
    // this will be revisited in future.
    return moveCards.Where(card => card.characterId == reward.character).ElementAtOrDefault(reward.cardIndex);
  }

  public LocationState GetLastUnlockedLocation()
  {
    var unlocked = this.GetUnlockedLocations();
    if (unlocked == null) return null;
    // Sorts with LocationState's own comparison. LastOrDefault returns null when nothing is
    // unlocked.
    unlocked.Sort();
    return unlocked.LastOrDefault();
  }

  public List<LocationState> GetUnlockedLocations()
  {
    return locations.Values.Where(l => l.unlocked).ToList();
  }

  /// <summary>
  /// A character counts as unlocked only when its state is unlocked and its config is enabled.
  /// </summary>
  public List<CharacterState> GetUnlockedCharacters()
  {
    var gd = GameData.Get;
    return characters.Values.Where(c =>
    {
      var config = gd.GetCharacterConfig(c.id);
      return (c.unlocked && config.enabled);
    }).ToList();
  }

  public List<CharacterState> GetLockedCharacters()
  {
    // Everything not in GetUnlockedCharacters, so unlocked characters whose config is disabled
    // also land here.
    return characters.Values.Except(GetUnlockedCharacters()).ToList();
  }

  public int GetTotalCollectedCrowns()
  {
    try
    {
      // Sums each routine's rank converted by RoutineExtensions.ToInt. Any exception, such as a
      // null array before initialization, is logged and counted as 0 crowns.
      return routineRankings
        .Sum(RoutineExtensions.ToInt);
    }
    catch(Exception e)
    {
      Debug.LogError("Problem getting total crowns." + e.Message);
      return 0;
    }
  }

  public RoutineRank GetRoutineRank(RoutineId id)
  {
    try
    {
      // An out-of-range id falls back to INCOMPLETE instead of throwing.
      return routineRankings[(int)id];
    }
    catch (IndexOutOfRangeException)
    {
      return RoutineRank.INCOMPLETE;
    }
  }

  public float GetRoutineHighscore(RoutineId id)
  {
    try
    {
      // An out-of-range id reads as a 0 high score.
      return routineHighscores[(int)id];
    }
    catch (IndexOutOfRangeException)
    {
      return 0f;
    }
  }

  public float GetHighestScore()
  {
    return routineHighscores.Max();
  }

  /// <summary>
  /// A key that was never set reads as false. DEBUGGING_SetWinConditions stores false explicitly
  /// for a key.
  /// </summary>
  public bool HasSeen(string key) { return watched.ContainsKey(key) && watched[key]; }

  /// <summary>
  /// The indexer adds the key or overwrites it, so repeated calls are harmless.
  /// </summary>
  public void SetHasSeen(string key) { watched[key] = true; }

  /// <summary>
  /// True when every routine of the UN location is ranked FIVECROWNS or higher, which relies on the
  /// rank enum's ordering. A location with no routines passes.
  /// </summary>
  public bool IsWinCondition() { return GameData.Get.GetLocationConfig(LocationId.UN).routines.All(rconfig => GetRoutineRank(rconfig.id) >= RoutineRank.FIVECROWNS); }

  public void UpdateLocationPlayCount(LocationId id)
  {
    // Undefined ids are ignored, so the dictionary lookup below only sees defined locations.
    if (!id.IsDefined())
      return;

    Debug.Log("Update Location Play Count " + id);
    var locstate = locations[id];
    locstate.playCount++;
    // Checks the global instance's current config and stores a Unix timestamp only for RHYTHM
    // plays.
    if(Get.current.danceMode == DanceMode.RHYTHM) { locstate.lastBuskingPlay = TimeUtils.GetUnixTimestamp(); Debug.Log("Last busking play logged " + TimeUtils.UnixTimeStampToDateTime(locstate.lastBuskingPlay)); }
  }

  public void AbortDance()
  {
    // Discards any pending rewards by replacing the list, so nothing from the abandoned dance is
    // applied.
    currentRewards = new List<Reward>();
  }

  /// <summary>
  /// Rebuilds playableLevels with one level per unlocked location, then gives levels locked
  /// opponents. Outside solo freestyle progression it also turns some levels into floor battles.
  /// With no unlocked locations the list is left empty.
  /// </summary>
  public void ConfigureAllLevels()
  {
    playableLevels = new List<LevelPlayConfig>();

    //configure a play in each location
    var locations = GetUnlockedLocations();
    if (locations.Count == 0)
    {
      UnityEngine.Debug.LogWarning("No unlocked locations.");
      return;
    }

    foreach (var location in locations)
    {
      var levelPlayConfig = new LevelPlayConfig()
      {
        locationId = location.id,
        danceMode = GameData.Get.SoloFreestyleProgressionMode ? DanceMode.SOLO_FREESTYLE : DanceMode.RHYTHM
      };
      playableLevels.Add(levelPlayConfig);
    }

    //assign the player characters to these locations
    var opponents = characters.Values.Where(c => !c.unlocked).Select(c => c.id).ToList();

    // The opponent list uses the raw unlocked flag. After the shuffle, lastPartialRecruit is moved
    // to the front if it is still locked, so it is paired first.
    opponents.Shuffle();
    if (opponents.Remove(lastPartialRecruit))
      opponents.Insert(0, lastPartialRecruit);

    Debug.Log("Last recruitment card given to " + lastPartialRecruit);

    var levelIndicies = Enumerable.Range(0, playableLevels.Count).ToList();
    levelIndicies.Shuffle();

    // The last playable level's index is moved to the front. This pairs lastPartialRecruit with
    // the last unlocked location in enumeration order.
    if(levelIndicies.Remove(playableLevels.Count - 1))
      levelIndicies.Insert(0, playableLevels.Count - 1);

    // Pairs up to the shorter of the two lists. For example, with 4 levels and 2 locked
    // characters, only the levels at levelIndicies[0] and [1] get opponents. The rest keep
    // whatever opponent LevelPlayConfig starts with.
    for (int i = Math.Min(levelIndicies.Count, opponents.Count), k = 0; k < i; ++k)
    {
      var currentLevel = playableLevels[levelIndicies[k]];
      currentLevel.opponentCharacterId = opponents[k];
      Debug.Log(currentLevel.opponentCharacterId + " assigned to " + currentLevel.locationId);
    }

    //setup some number of random freestyle vs dance battles! but only if this isn't solo freestyle mode.
    if (!GameData.Get.SoloFreestyleProgressionMode)
    {
      var nonPlayableCharacters = GetLockedCharacters();
      float battleRatio = GameData.Get.BattleRatio;
      // Rounds up. For example, 5 locations at a ratio of 0.3 gives ceil(1.5) = 2 battles. A ratio
      // of 0 or less still gives exactly one battle.
      int battleCount = battleRatio > 0 ? (int)Mathf.Ceil(locations.Count * battleRatio) : 1;

      // When every character is unlocked, battles fall back to unlocked characters, so a battle
      // opponent can be one the player already owns.
      if (nonPlayableCharacters == null || nonPlayableCharacters.Count == 0)
      {
        nonPlayableCharacters = GetUnlockedCharacters();
      }

      if (nonPlayableCharacters == null || nonPlayableCharacters.Count == 0)
      {
        Debug.Log("No characters available for battle");
        battleCount = 0;
        //nothing more to do for shuffle mode in this case, we are already done!
      }
      else if (battleCount > nonPlayableCharacters.Count)
      {
        battleCount = nonPlayableCharacters.Count;
      }

      // Shuffling playableLevels picks which levels become battles. It also overrides opponents
      // assigned above for those levels.
      playableLevels.Shuffle();
      nonPlayableCharacters.Shuffle();

      // battleCount is capped at the number of battle characters, so each battle gets a distinct
      // character and the index stays in range.
      for (int i = 0; i < battleCount; ++i)
      {
        var currentLevel = playableLevels[i];
        currentLevel.danceMode = DanceMode.FLOOR_BATTLE;
        currentLevel.opponentCharacterId = nonPlayableCharacters[i].id;
      }
    }
  }

  /// <summary>
  /// Unlocks the starting character and awards all of its recruitment cards, then sets a random
  /// locked character as the opponent in currentLevelPlayConfig.
  /// </summary>
  public void UnlockFirstPlayer(CharacterId cid)
  {
    Debug.LogFormat("Unlocking initial character {0}", cid);
    characters[cid].unlocked = true;
    GetRecruitmentCardsForCharacter(cid).Each(c => c.Award());

    //assign some random opponent!
    var locked = GetLockedCharacters();
    currentLevelPlayConfig.opponentCharacterId = locked.RandomInRange().id;
  }

  /* Configure the map level for tutorial. */
  public void ConfigureMapTutorialLevel()
  {
    // create a solo freestyle against the character that we last unlocked
    var levelPlayConfig  = new LevelPlayConfig()
    {
      locationId = LocationId.STUDIO,
      danceMode = DanceMode.SOLO_FREESTYLE
    };

    //ensure that studio is unlocked so that new locations don't show up in main menu
    locations[levelPlayConfig.locationId].unlocked = true;

    // assume the player is picking noogie:
    var playerCharacterId = current.GetCharacterForPlayer(PlayerId.SINGLE);
    // Falls back to NOOGIE when no character has been chosen for the single player yet.
    if (!playerCharacterId.IsDefined()) 
      playerCharacterId = CharacterId.NOOGIE;

    // The tutorial level only gets a player character here. The studio location was forced
    // unlocked just above.
    levelPlayConfig.SetCharacterForPlayer(PlayerId.SINGLE, playerCharacterId);

    // The opponent must differ from the player. When the last partial recruit is undefined or is
    // the player's own character, the locked character with the most recruitment progress is used
    // instead.
    if (lastPartialRecruit.IsDefined() && lastPartialRecruit != playerCharacterId)
      levelPlayConfig.opponentCharacterId = lastPartialRecruit;
    else
      levelPlayConfig.opponentCharacterId = GetMostRecruitedCharacter();

    Debug.Log("Map tutorial set up for location:" + levelPlayConfig.locationId + ", character:" + levelPlayConfig.opponentCharacterId);

    // Replaces the whole list, so the tutorial level is the only playable level.
    playableLevels = new List<LevelPlayConfig>() { levelPlayConfig };
  }

  /// <summary>
  /// Gives every UN routine five crowns so IsWinCondition passes, and stores epilogue as explicitly
  /// unseen.
  /// </summary>
  public void DEBUGGING_SetWinConditions()
  {
    GameData.Get.GetLocationConfig(LocationId.UN).routines.Each(rconfig =>
    {
      routineRankings[(int)rconfig.id] = RoutineRank.FIVECROWNS;
    });
    watched["epilogue"] = false;
  }

  /* Achievements! */
  public interface IAchievementStrategy
  {
    /// <summary>
    /// Implemented by SteamAchievementStrategy and BaseAchievementStrategy. Award returns whether
    /// the award was accepted, and IsAwarded reports the stored state.
    /// </summary>
    void Load();
    bool Award(AchievementId id);
    bool IsAwarded(AchievementId id);
    void DEBUGGING_ResetAchievements();
  }

  /// <summary>
  /// Does no work. Award always returns true and IsAwarded always false.
  /// </summary>
  class BaseAchievementStrategy : IAchievementStrategy
  {
    bool ready;

    public BaseAchievementStrategy()
    {
    }

    void IAchievementStrategy.Load()
    {
    }

    bool IAchievementStrategy.Award(AchievementId id)
    {
      return true;
    }

    public bool IsAwarded(AchievementId id)
    {
      return false;
    }

    public void DEBUGGING_ResetAchievements()
    {
    }
    
  }

  class SteamAchievementStrategy : IAchievementStrategy
  {
    /// <summary>
    /// The Steam callback handles are kept in fields so the finalizer can dispose them.
    /// </summary>
    Steamworks.Callback<Steamworks.UserStatsReceived_t> userStatsReceivedCallback;
    Steamworks.Callback<Steamworks.UserAchievementStored_t> userAchievementStoredCallback;
    Steamworks.Callback<Steamworks.UserStatsStored_t> userStatsStoredCallback;
    /// <summary>
    /// Filled when stats arrive and bumped on each stored achievement.
    /// IncrementUnlockedAchievements uses them to detect the final achievement.
    /// </summary>
    uint totalAchievements = 0;
    uint unlockedAchievements = 0;

    public SteamAchievementStrategy()
    {
    }

    /// <summary>
    /// Does nothing until Steamworks is initialized. Otherwise it registers the three result
    /// callbacks first and then calls RequestCurrentStats, whose UserStatsReceived result triggers
    /// the count of unlocked achievements. Achievement queries made before that result arrives can
    /// fail.
    /// </summary>
    public void Load()
    {
      if (!SteamManager.Initialized)
      {
        Debug.LogWarningFormat("{0} unable to initialize, Steamworks not ready.", this);
        return;
      }

      userStatsReceivedCallback = Steamworks.Callback<Steamworks.UserStatsReceived_t>.Create(userStatsReceived => {
        if (userStatsReceived.m_eResult != Steamworks.EResult.k_EResultOK)
        {
          Debug.LogErrorFormat("Steamworks failed to load user stats: {0}", userStatsReceived.m_eResult);
          return;
        }
        CountUnlockedAchievements();
    });

      userAchievementStoredCallback = Steamworks.Callback<Steamworks.UserAchievementStored_t>.Create(userAchievementStored => {
        Debug.LogFormat("Steamworks successfully stored achievement {0}", userAchievementStored.m_rgchAchievementName);
        IncrementUnlockedAchievements();
      });

      userStatsStoredCallback = Steamworks.Callback<Steamworks.UserStatsStored_t>.Create((userStatsStored) =>
      {
        if (userStatsStored.m_eResult != Steamworks.EResult.k_EResultOK)
        {
          Debug.LogErrorFormat("Steamworks failed to store user stats: {0}", userStatsStored.m_eResult);
        }
      });

      Steamworks.SteamUserStats.RequestCurrentStats();
    }

    ~SteamAchievementStrategy()
    {
      if (userAchievementStoredCallback != null) userAchievementStoredCallback.Dispose();
      if (userStatsReceivedCallback != null) userStatsReceivedCallback.Dispose();
      if (userStatsStoredCallback != null) userStatsStoredCallback.Dispose();
    }

    /// <summary>
    /// Returns false when Steam is not ready, or when GetAchievement fails because stats are not
    /// loaded or the name is unknown. The Steam API name is the enum member's name.
    /// </summary>
    public bool IsAwarded(AchievementId id)
    {
      if (!SteamManager.Initialized)
      {
        return false;
      }

      var achieved = false;
      if (!Steamworks.SteamUserStats.GetAchievement(id.ToString(), out achieved))
      {
        Debug.LogError("Achievements not loaded properly");
        return false;
      }

      return achieved;
    }

    public bool Award(AchievementId id)
    {
      if (!SteamManager.Initialized)
      {
        Debug.LogWarningFormat("{0} Skipping achievement award, Steamworks not ready.", this);
        return false;
      }      

      // SetAchievement only changes the local copy of the stats. StoreStats then uploads it, and a
      // successful store raises UserAchievementStored, which counts toward ALL_ACHIEVEMENTS. The
      // method returns true once SetAchievement succeeds, whatever StoreStats later reports.
      if (!Steamworks.SteamUserStats.SetAchievement(id.ToString()))
      {
        Debug.LogErrorFormat("Steamworks failed to set achievement {0}. May not be fully loaded or achievement may not be found.", id);
        return false;
      }
      Steamworks.SteamUserStats.StoreStats();
      return true;
    }

    /// <summary>
    /// Queries every AchievementId name and adds each unlocked one to unlockedAchievements.
    /// totalAchievements comes from Steam's own count.
    /// </summary>
    void CountUnlockedAchievements()
    {
      totalAchievements = Steamworks.SteamUserStats.GetNumAchievements();
      var achievementNames = Enum.GetNames(typeof(AchievementId));

      bool unlocked;
      foreach (var a in achievementNames)
      {
        Steamworks.SteamUserStats.GetAchievement(a, out unlocked);
        if (unlocked) ++unlockedAchievements;
      }
      Debug.LogFormat("Unlocked {0}/{1} achievements at launch time.", unlockedAchievements, totalAchievements);
    }

    void IncrementUnlockedAchievements()
    {
      // I have to say, the way I'm doing this is the laziest possible thing I could think to do... but steamworks doesn't seem to
      // have much info about when the 'ALL_ACHIEVEMENTS' achievement has been done (it may not be possible, but I haven't really looked).
      // alternately, i think this is less error prone than storing the number of unlocked achievements at game save.
      ++unlockedAchievements;
      // Fires when the count reaches one less than Steam's total, which means every achievement
      // but one is unlocked. totalAchievements is a uint, so if stats were never counted it is 0
      // and the subtraction wraps, which prevents a match.
      if (unlockedAchievements == totalAchievements - 1)
      {
        Debug.LogFormat("Unlocked all achievements - bravo, you get the platinum!");
        GameState.Get.ProcessAchievement(AchievementId.ALL_ACHIEVEMENTS);
      }
    }

    /// <summary>
    /// ResetAllStats(true) clears achievements as well as stats. Load then re-registers the
    /// callbacks and requests fresh stats.
    /// </summary>
    public void DEBUGGING_ResetAchievements()
    {
      Debug.Log("Clearing all stats on Steamworks...");
      Steamworks.SteamUserStats.ResetAllStats(true);
      Load();
    }
  }

  /// <summary>
  /// Not saved, so a loaded GameState creates its strategy again on first use. RegisterAchievements
  /// must be called on it before queries can succeed.
  /// </summary>
  [NonSerialized] IAchievementStrategy _achievementManager;
  public IAchievementStrategy AchievementManager { get {
    if (_achievementManager != null) return _achievementManager;
    _achievementManager = new SteamAchievementStrategy();
    return _achievementManager;
  } }

  public void RegisterAchievements()
  {
    AchievementManager.Load();
  }

  public bool HasAchievement(AchievementId id)
  {
    return AchievementManager.IsAwarded(id);
  }

  /// <summary>
  /// Feeds one tracked value into the achievement's validator and awards the achievement once the
  /// validator passes. Already awarded achievements and floor-battle levels are skipped, so their
  /// values are never updated.
  /// </summary>
  public bool UpdateAchievement (AchievementId id, int index, int value)
  {
    if (HasAchievement(id))
      return false;

    if (current.danceMode == DanceMode.FLOOR_BATTLE)
      return false;

    var achievement = GameData.Get.AchievementConfig.achievements[id];
    achievement.UpdateValue(index, value);

    if (achievement.Validate())
    {
      UnityEngine.Debug.LogFormat("<color=green>Unlock id:{0} name:{1}</color>", (int)id, id);
      return AchievementManager.Award(id);
    }
    return false;
  }

  /// <summary>
  /// Checks the config-level validator and awards on success. Returns false when the achievement is
  /// already held or fails validation.
  /// </summary>
  public bool ProcessAchievement(AchievementId id)
  {
    if(HasAchievement(id))
      return false;

    if(GameData.Get.AchievementConfig.Validate(id))
    {
      UnityEngine.Debug.LogFormat("<color=green>Unlock id:{0} name:{1}</color>", (int)id, id);
      return AchievementManager.Award(id);
    }
    return false;
  }

  public void ProcessAchievementsByCategory<T>() where T : AchievementValidator
  {
    // Runs ProcessAchievement for each configured validator of type T, so one category is
    // evaluated at a time.
    foreach(var achievement in GameData.Get.AchievementConfig.achievements.Values.OfType<T>())
    {
      ProcessAchievement(achievement.id);
    }
  }

  public void DEBUGGING_ResetAchievements()
  {
    AchievementManager.DEBUGGING_ResetAchievements();
  }

  public void DEBUGGING_TestAwardAchievement(AchievementId id = AchievementId.ALL_MOVE_CARDS_BIZZY)
  {
    AchievementManager.Award(id);
  }

  /* Rewards! */

  public void ProcessRewards(IEnumerable<Reward> rewards)
  {
    // Applies a batch of rewards, then saves. Follow-up rewards (a location unlock or a completed
    // recruitment) are collected in additions, because adding to currentRewards while it is being
    // iterated would throw. Each loop pass appends the previous pass's additions and skips
    // processed rewards, so only new ones run. The loop stops on a pass that adds nothing.
    // currentRewards ends up holding both the given and the derived rewards.
    Debug.Log("GameState Processing rewards...");
    currentRewards = rewards.ToList();
    // ToList never returns null, so this returns early only for an empty batch, and an empty batch
    // is not saved.
    if (currentRewards == null || currentRewards.Count == 0) return;

    WeightedRandomMoveCardProvider proviewdMoveCards = new WeightedRandomMoveCardProvider(current.GetCharacterForPlayer(PlayerId.SINGLE), GetLockedMoveCards());
    List<Reward> additions = new List<Reward>();

    do
    {
      currentRewards.AddRange(additions);
      additions.Clear();
      foreach (var reward in currentRewards)
      {
        if (reward.processed == true) continue;

        if (reward is NewRankReward)
        {
          NewRankReward rankReward = (NewRankReward)reward;
          // The new rank is stored before crowns are summed, so the unlock check below already
          // counts it.
          routineRankings[(int)rankReward.routineId] = rankReward.rank;

          // unlock levels which are qualified.
          var crowns = GetTotalCollectedCrowns();
          foreach (var loc in GameData.Get.locationConfig)
          {
            var state = locations[loc.id];
            if (state.unlocked) continue;
            // A location unlocks when total crowns reach its unlockLevel. UN also needs every
            // configured character unlocked and enabled. Two rank rewards in one batch can queue
            // the same location twice, and the second application only sets the flag again.
            if (crowns >= loc.unlockLevel)
            {
              if ( loc.id != LocationId.UN || (loc.id == LocationId.UN && Get.GetUnlockedCharacters().Count == GameData.Get.characterConfig.Length))
              {
                LocationUnlockReward locationReward = new LocationUnlockReward();
                locationReward.location = loc.id;
                additions.Add(locationReward);
              }
            }
          }
          rankReward.processed = true;

        }
        else if (reward is HighScoreReward)
        {
          HighScoreReward highScoreReward = (HighScoreReward)reward;
          // Overwrites the stored score. The generators only emit this reward when the new score
          // is higher.
          routineHighscores[(int)highScoreReward.routineId] = highScoreReward.score;
          highScoreReward.processed = true;

        }
        else if (reward is CharacterRecruitmentCardReward)
        {
          CharacterRecruitmentCardReward recruitmentReward = (CharacterRecruitmentCardReward)reward;
          CharacterRecruitmentCardState cardState = GetCardStateForReward(recruitmentReward);
          cardState.Award();

          var recruitProgress = GetRecruitmentProgress(recruitmentReward.character);
          // Reaching RECRUIT_CARDS_TOTAL awarded cards queues a CharacterRecruitedReward, which
          // unlocks the character in the next pass.
          if (recruitProgress >= CharacterCardArtConfig.RECRUIT_CARDS_TOTAL)
          {
            CharacterRecruitedReward recruitedReward = new CharacterRecruitedReward();
            recruitedReward.character = recruitmentReward.character;
            additions.Add(recruitedReward);
          }

          // Recorded even when this card completes the recruitment, so the next level setup still
          // favours this character.
          lastPartialRecruit = recruitmentReward.character;
          recruitmentReward.processed = true;

        }
        else if (reward is CharacterMoveCardReward)
        {
          CharacterMoveCardReward moveReward = (CharacterMoveCardReward)reward;
          CharacterMoveCardState cardState = GetCardStateForReward(moveReward);
          cardState.Award();
          moveReward.processed = true;

        }
        else if (reward is LocationUnlockReward)
        {
          LocationUnlockReward locationReward = (LocationUnlockReward)reward;
          locations[locationReward.location].unlocked = true;

          locationReward.processed = true;

        }
        else if (reward is CharacterRecruitedReward)
        {
          CharacterRecruitedReward recruitedReward = (CharacterRecruitedReward)reward;
          characters[recruitedReward.character].unlocked = true;

          // check if we've unlocked the venue.
          var venue = Get.locations[LocationId.UN];
          var crowns = GetTotalCollectedCrowns();
          // Recruiting the last character can satisfy UN's condition when the crowns already
          // suffice. The rank branch would not recheck this, so it is checked here too.
          if (!venue.unlocked && crowns >= venue.GetConfig().unlockLevel)
          {
            // are all the characters unlocked?
            if (Get.GetUnlockedCharacters().Count == GameData.Get.characterConfig.Length)
            {
              LocationUnlockReward locationReward = new LocationUnlockReward();
              locationReward.location = venue.id;
              additions.Add(locationReward);
            }
          }

          recruitedReward.processed = true;
        }
        else
        {
          // An unknown reward type aborts the whole batch before Save, and rewards already applied
          // stay in memory unsaved.
          throw new NotImplementedException(string.Format("Reward type {0} should have been handled in ProcessRewards()", reward.GetType().Name));
        }
      }
    }
    while (additions.Count > 0);

    Save();
  }

  public IEnumerable<Reward> GenerateBattleRewards(CharacterId opponent, bool win, StatisticsConfig stats)
  {
    if (!win || opponent == CharacterId.NONE)
      yield break;

    /* nothing else to do here right now... */
    yield break;
  }

  /// <summary>
  /// This is a lazy iterator: nothing below runs, and tutorialFlags is not changed, until the
  /// result is enumerated. ProcessRewards enumerates it once via ToList. The card rewards come
  /// first, then the rank reward, then the high score reward.
  /// </summary>
  public IEnumerable<Reward> GenerateSoloFreestyleRewards(LevelPlayConfig level, StatisticsConfig stats, IEnumerable<string> executedSequenceNames)
  {
    Debug.Log("Generate SoloFreestyle rewards.");
    var routineId = current.routine.id;
    // The RANK statistic is a float, truncated to int and then cast to the rank enum.
    RoutineRank newRank = (RoutineRank)(int)stats.Get(Statistic.StatisticType.RANK).value;
    RoutineRank oldRank = GetRoutineRank(routineId);
    var characterId = level.GetCharacterForPlayer(PlayerId.SINGLE);

    {
      foreach (var sequenceId in executedSequenceNames)
      {
        var card = GetMoveCard(characterId, sequenceId);
        // Skips sequences without a card for this character and cards already awarded. Cards are
        // awarded only later, in ProcessRewards, so a name repeated in executedSequenceNames
        // yields the same card twice.
        if (card == null || card.awarded)
          continue;
        yield return new CharacterMoveCardReward(card);
      }
    }
    var opponent = level.opponentCharacterId;

    if (opponent.IsDefined())
    {
      // The first rewarded solo freestyle with an opponent sets the flag and gives all but the
      // last remaining recruitment card. For example, 4 remaining indices yield 3 cards, leaving
      // one to earn. Count - 1 is -1 on an empty list, so the loop then does nothing.
      if ( (tutorialFlags & TutorialFlag.BASICS_REWARD) == 0)
      {
        tutorialFlags |= TutorialFlag.BASICS_REWARD;
        Debug.LogFormat("Adding Tutorial Reward: ");
        var recruitCardsAvailableToUnlock = GetRemainingRecruitCardIndices(opponent).ToList();
        for (var i = 0; i < recruitCardsAvailableToUnlock.Count - 1; ++i )
          yield return new CharacterRecruitmentCardReward() { character = opponent, cardIndex = recruitCardsAvailableToUnlock[i] };
      }
      else if (newRank >= RoutineRank.THREECROWNS)
      {      
        Debug.LogFormat("Attempting to add Recruit Card with your opponent {0}", opponent);
        var remainingRecruitCardIndices = GetRemainingRecruitCardIndices(opponent).ToList();
        if( remainingRecruitCardIndices.Count > 0) {
          // Three or more crowns give one random remaining card. The picked index is removed so
          // that a five-crown bonus draws a different card.
          var index = remainingRecruitCardIndices.RandomInRange();
          yield return new CharacterRecruitmentCardReward() { character = opponent, cardIndex = index };
          remainingRecruitCardIndices.Remove(index);
          Debug.LogFormat("Added one, {0} left", remainingRecruitCardIndices.Count);
        }
        if (newRank == RoutineRank.FIVECROWNS && remainingRecruitCardIndices.Count > 0)
        {
          Debug.LogFormat("Add additional bonus card for 5 crowns on opponent {0}", opponent);
          var index = remainingRecruitCardIndices.RandomInRange();
          yield return new CharacterRecruitmentCardReward() { character = opponent, cardIndex = index };
          Debug.LogFormat("Added bonus, {0} left", remainingRecruitCardIndices.Count - 1);
        }
      }
    }

    // The rank and high score rewards are only emitted on improvement, so ProcessRewards never
    // lowers either one.
    if ( newRank > oldRank)
      yield return new NewRankReward(routineId, newRank);

    //just use total player score, since there's only one player.
    var score = stats.Get(Statistic.StatisticType.TOTAL_SCORE).value;
    if (score > GetRoutineHighscore(routineId))
      yield return new HighScoreReward(routineId, score);

  }

  public IEnumerable<Reward> GenerateBuskingRewards(StatisticsConfig stats)
  {
    // Busking uses its own rank and accuracy statistics. The accuracy value is stored as the
    // routine's high score.
    var rank = (RoutineRank)(int)stats.Get(Statistic.StatisticType.BUSKING_RANK).value;
    var score = stats.Get(Statistic.StatisticType.BUSKING_ACCURACY).value;
    var routineId = current.routine.id;

    if (rank > GetRoutineRank(routineId))
      yield return new NewRankReward(routineId, rank);

    if (score > GetRoutineHighscore(routineId))
      yield return new HighScoreReward(routineId, score);
  }

  /// <summary>
  /// Sums the first (int)rank entries. For example, rank 3 gives 0 + 1 + 1 = 2 cards, and any rank
  /// of 5 or above gives the full 5.
  /// </summary>
  static int MoveCardsForRank(RoutineRank rank)
  {
    // one more move card per rank-up, after F.
    return new int[] { 0, 1, 1, 1, 2 }.Take((int)rank).Sum();
  }

  /* DEBUGGING! */
  public void DEBUGGING_UnlockAllCards()
  {
    recruitmentCards.Each(c => c.Award());
    moveCards.Each(c => c.Award());
  }

  public void DEBUGGING_RandomCards(float unlockedWeight = 0.5f)
  {
    GetOrderedBreakdeckCards().Each(c =>
    {
      // Each breakdeck card is set awarded with probability unlockedWeight, clamped to the 0 to 1
      // range. Cards already awarded can become unawarded.
      c.awarded = UnityEngine.Random.value < Mathf.Clamp01(unlockedWeight);
    });
  }

  public void DEBUGGING_RewardRandomRecruitCard()
  {
    ProcessRewards(DEBUGGING_GetRandomRecruitCard());
  }

  public void DEBUGGING_RewardRandomMoveCards(int count)
  {
    ProcessRewards(DEBUGGING_GetRandomMoveCards(count));
  }

  public void DEBUGGING_CompleteRecruitmentOfCurrentOpponent()
  {
    ProcessRewards(DEBUGGING_GetRemainingRecruitCardsOfCurrentOpponent());
  }

  public List<Reward> DEBUGGING_GetRemainingRecruitCardsOfCurrentOpponent()
  {
    var opponent = current.opponentCharacterId;
    if (!opponent.IsDefined())
    {
      Debug.Log("No current opponent, not awarding any recruit cards.");
      return new List<Reward>();
    }

    return GetRemainingRecruitCardIndices(opponent).Select(index => new CharacterRecruitmentCardReward() { cardIndex = index, character = opponent }).Cast<Reward>().ToList();
  }

  public List<Reward> DEBUGGING_GetRandomRecruitCard()
  {
    // Only the character comes from the picked card. The index is a new random value from 0 to 3,
    // since Random.Range with ints excludes the upper bound.
    var cardState = GetRecruitmentCardsForCharacter(GameData.Get.RandomCharacterId()).ToList().RandomInRange();
    var reward = new CharacterRecruitmentCardReward()
    {
      character = cardState.characterId,
      cardIndex = UnityEngine.Random.Range(0, 4)
    };
    return new List<Reward>() { reward };
  }

  public List<Reward> DEBUGGING_GetRandomMoveCards(int count)
  {
    var proviewdMoveCards = new WeightedRandomMoveCardProvider(CharacterId.NONE, GetLockedMoveCards());
    var rewards = new List<Reward>();
    for (int i = 0; i < count; ++i)
    {
      // Each draw removes the card from the provider, so the rewards are distinct. The loop stops
      // early with fewer rewards once the pool runs out.
      var card = proviewdMoveCards.GetMoveCard();
      if (card == null)
      {
        Debug.LogError("Ran out of cards to reward!");
        return rewards;
      }
      var reward = new CharacterMoveCardReward(card);
      rewards.Add(reward);
    }
    return rewards;
  }

  public void DEBUGGING_LogUnlockedCharacters()
  {
    var sb = new System.Text.StringBuilder();
    sb.Append("- Unlocked characters: ");
    foreach ( var c in this.GetUnlockedCharacters())
    {
      sb.Append(c.id);
      sb.Append(", ");
    }
    UnityEngine.Debug.Log(sb.ToString());
  }

  public void DEBUGGING_UnlockToVenue()
  {
    // unlock all locations below level 70
    locations.Values.Each(l =>
    {
      // Unlocks every location whose unlockLevel is below 70, then sets ranks for the routines.
      if(l.GetConfig().unlockLevel < 70)
      {
        l.unlocked = true;
      }
    });

    var count = 0;
    for( var i = 0; i < this.routineRankings.Length; ++i)
    {
      // count goes up by 5 for each routine set to five crowns. It starts at 0, so the first 13
      // routines get FIVECROWNS and all later ones are reset to INCOMPLETE.
      if ( count < 65) 
      {
        count += 5;
        this.routineRankings[i] = RoutineRank.FIVECROWNS;
      }
      else
      {
        this.routineRankings[i] = RoutineRank.INCOMPLETE;
      }
    }

    // Rebuilds the level list so newly unlocked locations are playable, then saves the result.
    ConfigureAllLevels();

    Save();
  }

  #region Save/Load
  /// <summary>
  /// Load returns false with a null destination when nothing usable was read. The caller then
  /// starts a new game.
  /// </summary>
  public interface ISaveFileStrategy
  {
    bool Load(out GameState destination);
    bool Save(GameState gameState);
    void Cleanup();
  }

  class SteamSaveFileStrategy : ISaveFileStrategy
  {
    public SteamSaveFileStrategy()
    {      
    }

    internal string DataPathFullFilename { get { return String.Empty; } }

    bool ISaveFileStrategy.Load(out GameState destination)
    {
      var filename = DataPathFullFilename;
      try
      {
        Debug.Log("TODO Load save");
        destination = new GameState();
        return true;
      }
      catch (Exception exc)
      {
        Debug.LogError("Couldn't load PlayerData:");
        Debug.LogException(exc);
        DeleteOutdatedSave(filename);
        destination = null;
        return false;
      }
    }

    bool ISaveFileStrategy.Save(GameState gameState)
    {
      try
      {        
        Debug.Log("TODO Save success.");
        return true;
      }
      catch (Exception exc)
      {
        Debug.LogErrorFormat("Couldn't save PlayerData to {0}:", DataPathFullFilename);
        Debug.LogException(exc);
        return false;
      }
    }

    void ISaveFileStrategy.Cleanup()
    {

    }

    void DeleteOutdatedSave(string path)
    {
      try
      {
        Debug.Log("TODO DeleteOutdatedSave");
      }
      catch (Exception exc)
      {
        Debug.LogWarning("Unable to delete error-causing save:");
        Debug.LogException(exc);
      }
    }
  }

  /// <summary>
  /// Saves the whole GameState with BinaryFormatter to a single file in Unity's persistentDataPath.
  /// </summary>
  class UnityFilesystemSaveFileStrategy : ISaveFileStrategy
  {
    public UnityFilesystemSaveFileStrategy()
    {
      Debug.Log("Ctor UnityFilesystemSaveFileStrategy");
    }

    /// <summary>
    /// The schema version is part of the file name, currently v1_fk.sav. Raising
    /// SAVE_SCHEMA_VERSION makes Load look for a new file and ignore the older one.
    /// </summary>
    internal string DataPathFullFilename { get { return Path.Combine(Application.persistentDataPath, String.Format("v{0}_{1}", SAVE_SCHEMA_VERSION, BASE_FILENAME)); } }

    ~UnityFilesystemSaveFileStrategy()
    {
      Debug.Log("Destroy UnityFilesystemSaveFileStrategy");
    }

    bool ISaveFileStrategy.Load(out GameState destination)
    {
      var filename = DataPathFullFilename;
      try
      {
        Debug.LogFormat("Trying to load save file from {0}", filename);
        // A missing file is the normal first-run case, not an error.
        if (!File.Exists(filename))
        {
          Debug.Log("No save file, that's ok! Should be in new game state.");
          destination = null;
          return false;
        }
        using (Stream s = new FileStream(filename, FileMode.Open, FileAccess.Read))
        {
          BinaryFormatter f = new BinaryFormatter();
          // Deserializing runs GameState.OnDeserialization before this cast returns, so the result
          // is already validated against config.
          destination = (GameState)f.Deserialize(s);
        }
        Debug.Log("GameState Load Success.");
        return true;
      }
      catch (Exception exc)
      {
        Debug.LogError("Couldn't load PlayerData:");
        Debug.LogException(exc);
        // A file that fails to deserialize or cast is deleted, so later launches do not fail on it
        // again.
        DeleteOutdatedSave(filename);
        destination = null;
        return false;
      }
    }

    bool ISaveFileStrategy.Save(GameState gameState)
    {
      try
      {
        // FileMode.Create truncates an existing file. A save that fails partway can leave a
        // partial file, which the next Load would then delete.
        using (Stream s = new FileStream(DataPathFullFilename, FileMode.Create, FileAccess.Write))
        {
          BinaryFormatter f = new BinaryFormatter();
          f.Serialize(s, gameState);
        }
        Debug.Log("Save success.");
        return true;
      }
      catch (Exception exc)
      {
        Debug.LogErrorFormat("Couldn't save PlayerData to {0}:", DataPathFullFilename);
        Debug.LogException(exc);
        return false;
      }
    }

    void ISaveFileStrategy.Cleanup()
    {

    }

    void DeleteOutdatedSave(string path)
    {
      try
      {
        // Failures are logged and swallowed, so Load still reports false as usual.
        File.Delete(path);
      }
      catch (Exception exc)
      {
        Debug.LogWarning("Unable to delete error-causing save:");
        Debug.LogException(exc);
      }
    }
  }

  [NonSerialized] ISaveFileStrategy _saver;
  /// <summary>
  /// Created lazily because the field is NonSerialized, so a loaded instance has no saver until
  /// first use.
  /// </summary>
  public ISaveFileStrategy saver
  {
    get
    {
      if (_saver != null) return _saver;
      _saver = new UnityFilesystemSaveFileStrategy();
      return _saver;
    }
  }

  /// <summary>
  /// Call this on the current instance. On success, the loaded object replaces the global state and
  /// this object is left unchanged, so callers must read GameState.Get afterwards. On failure this
  /// object is reset to a new game.
  /// </summary>
  public void Load()
  {
    GameState save;
    if (saver.Load(out save))
    {
      GlobalSystem.Instance.gameState = save;
    }
    else
    {
      InitializeToNewGame();
    }
  }

  public void Save()
  {
    saver.Save(this);
  }

  const string BASE_FILENAME = "fk.sav";
  const int SAVE_SCHEMA_VERSION = 1;

  #endregion

  /// <summary>
  /// Hands out move cards without repeats, drawing from a circular walk over the available cards.
  /// Cards of the character passed as moreLikely consume two steps of the walk when landed on, so
  /// how often each card comes up depends on its position and on those favoured cards.
  /// </summary>
  class WeightedRandomMoveCardProvider
  {
    private readonly LinkedList<CharacterMoveCardState> collection;
    private readonly CharacterId moreLikely;
    /// <summary>
    /// Kept at twice the card count. It is the exclusive upper bound of the random step count.
    /// </summary>
    private int doubleLength;

    public WeightedRandomMoveCardProvider(CharacterId moreLikely, IEnumerable<CharacterMoveCardState> availableCards)
    {
      this.moreLikely = moreLikely;
      this.collection = new LinkedList<CharacterMoveCardState>();
      this.doubleLength = 0;
      foreach( var card in availableCards)
      {
        collection.AddLast(card);
        doubleLength += 2;
      }
    }

    public CharacterMoveCardState GetMoveCard()
    {
      // Returns null once every card has been handed out.
      if (doubleLength <= 0 || collection.First == null)
        return null;

      var index = UnityEngine.Random.Range(0, doubleLength);
      var node = collection.First;
      for (int i = 0; i < index; ++i)
      {
        // Wraps to the first node because the step count can reach twice the list length. For
        // example, with A favoured, B and C plain, steps 0 to 5 pick A, B, C, A, A and B. The
        // starting node is never checked.
        node = node.Next ?? collection.First;
        if (node.Value.characterId == moreLikely)
          ++i;
      }

      var card = node.Value;
      // Removes the chosen node and shrinks the bound by 2, keeping doubleLength at twice the
      // remaining count.
      doubleLength -= 2;
      collection.Remove(node);
      return card;
    }
  }

}
}
