/*
 * Holds the game's tuning data: location, character and dance-mode tables, scoring constants,
 * colours, move-category art and battle timings, loaded once from resources through
 * CachingResources and reached through the static Get property. The lookup helpers scan the config
 * arrays in order and return the first match, or null when none matches. The random pickers draw a
 * uniform index into the character and location arrays. CrownsForScore turns a score into a crown
 * count from 1 to 5, using crownScoreThresholds shifted by difficulty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EnumArray;

namespace com.galrarex
{
	public class GameData : ScriptableObject
	{
		/// <summary>
		/// Private without SerializeField, so Unity does not save it with the asset; the getter
		/// creates a fresh AchievementConfig on first use and reuses it after that.
		/// </summary>
		private AchievementConfig achievementConfig;

		public AchievementConfig AchievementConfig
		{
			get
			{
				if (achievementConfig == null)
				{
					achievementConfig = new AchievementConfig();
				}
				return achievementConfig;
			}
		}

		[Header("Location Data")]
		public LocationConfig[] locationConfig;

		[Header("Character Data")]
		public CharacterConfig[] characterConfig;

		//Dance Mode Config
		[Header("Dance Modes")]
		public DanceModeConfig[] danceModeConfig;

		[Header("Card Art Config")]
		public CommonCardArtConfig commonCardArtConfig;

		/// <summary>
		/// Static cache shared by all callers: Get loads the asset on first access and returns the
		/// same instance afterwards. If Load yields null, the ?? makes the next access try loading
		/// again.
		/// </summary>
		private static GameData gameData;
		public static GameData Get
		{
			get { return gameData ?? (gameData = Load()); }
		}

		/* --Configurables-- */
		[Header("Static Configurables")]
		public Color HighlightColor;
		public int MaxStamina;
		public float StaminaDrainValue;
		public float StaminaBurnValue;

		public float BattleBarPadding;
		public float BattleRatio;
		public int CharacterRecruitmentSteps;
		public int CharacterMoveCards;

		// how long should they be stunned for after a fall
		public float FallRecoveryTime;

		// No longer configurable: the only sane use case is when this is true.
		[Obsolete("Can we agree this is always true now?")]
		public bool SoloFreestyleProgressionMode;

		public bool DoChorusGame;
		public bool DoChorusTester;
		public bool DoInfiniteDebugLoop;

		public bool InstructionsEnabled;

		/* thresholds */
		public float ChorusAccuracyThreshold;

		public float FreezeFailThreshold;
		public float PowerFailThreshold;

		public float FlipCooldownTime;

		public float FastFrameRate;

		public bool PracticeModeOnMap;

		/* -bonuses- */
		[Header("Scoring")]
		public float topRockBaseScore;
		public float downRockBaseScore;
		public float powerBaseScore;
		public float freezeBaseScore;
		public float flipBaseScore;

		public int MaxFlowInBeats;
		public int MaxFlowPauseInBeats;

		public float FlowDecayPercent;
		public float FlowBonusScore;
		public float HoldBonus;
		public float PoseBonus;
		public float ReversalBonus;
		public float PowerSpeedBonus;
		public float PowerStrobeBonus;
		public float NewMoveBonus;
		public float ComboBonus4Move;
		public float ComboBonus3Move;
		public float HopBonus;
		public float TauntBonus;
		public float ChorusTargetBonus;
		public float ChorusFastTapBonus;
		public float chorusGradeBonus;
		public float CrowdRequestBonus2Sec;
		public float CrowdRequestBonus4Sec;
		public float CrowdRequestBonus6Sec;
		public float CrowdRequestBonus8Sec;

		[Header("Musicality Scoring")]
		public float funkBonusThreshold = 0.25f;

		public int ComboWindowInBeats;

		public float PowerMoveBonusMultiplier;
		public float FreezeMoveBonusMultiplier;

		// how much does the burn meter go up by when you hit it 
		public float BurnBonus;
		public float rhythmBonus1;
		public float rhythmBonus2;

		[Header("Player Colors")]
		public Color p1Color;

		public Color p2Color;

		[Header("Solo Freesyle Scoring")]
		public float[] crownScoreThresholds;

		[Header("Crowd Settings")]
		public int MaxCrowd;

		public long CrowdResetTime;
		public float crowdLevel1Bonus;
		public float crowdLevel2Bonus;
		public float crowdLevel3Bonus;

		[Header("Busking Scoring")]
		public float accuracyGradeC;
		public float accuracyGradeB;
		public float accuracyGradeA;

		[Header("Busking Target Scores")]
		public float partialScorePercentage;

		//Busking Targets
		public int tapTargetScore;
		public int fastTapTargetScore;
		public int altTapTargetScore;
		public int fastAltTapTargetScore;
		public int holdTargetScore;
		public int poseTargetScore;
		public int flickTargetScore;
		public int powerTargetScore;

		[Header("Busking Target Colors")]
		public Color targetEnabledColor;

		public Color targetDisabledColor;
		public Color targetCorrectColor;
		public Color targetWrongColor;
		public Color targetPartialColor;

		/// <summary>
		/// Filters on each config's enabled flag and returns a new list on every call.
		/// </summary>
		public List<CharacterConfig> GetEnabledCharacters()
		{
			return characterConfig.Where(c => c.enabled).ToList();
		}

		/// <summary>
		/// Ids for which IsDefined is false return null before any search; otherwise this returns
		/// the first config whose id matches, or null.
		/// </summary>
		public CharacterConfig GetCharacterConfig(CharacterId id)
		{
			if (!id.IsDefined())
			{
				return null;
			}
			return characterConfig.FirstOrDefault(c => c.id == id);
		}

		public LocationConfig GetLocationConfig(LocationId id)
		{
			if (!id.IsDefined())
			{
				return null;
			}
			return locationConfig.FirstOrDefault(l => l.id == id);
		}

		/// <summary>
		/// Returns the first config with a matching id, or null if none matches.
		/// </summary>
		public DanceModeConfig GetDanceModeConfig(DanceMode id)
		{
			return danceModeConfig.FirstOrDefault(d => d.id == id);
		}

		/* -Card Configuration- */
		[Header("Control Scheme")]
		public ButtonPatternConfig buttonPatternConfig;

		public List<ButtonPatternConfig> availablePatternConfigs;

		private static GameData Load()
		{
			return CachingResources.Load<GameData>("GameData");
		}

		/// <summary>
		/// Determines grade given score and difficulty.
		/// e.g. the first star is awarded if you have any best (5) score on a beginner routine
		/// </summary>
		public int CrownsForScore(float score, RoutineDifficulty difficulty)
		{
			// FindLastIndex takes the last threshold the score reaches, or -1 if it reaches none.
			// The difficulty's integer value is then subtracted and the result clamped to 1..5.
			// For example, with thresholds {0,100,200,300,400,500,600}, a score of 350 gives index
			// 3; at a difficulty of integer value 1 that yields 2 crowns, and a score below every
			// threshold still yields 1.
			var findLastIndex = Array.FindLastIndex(crownScoreThresholds, threshold => score >= threshold);
			return Mathf.Clamp(findLastIndex - (int) difficulty, 1, 5);
		}

		public CharacterId RandomCharacterId()
		{
			// Random.Range with int bounds excludes the upper bound, so the index is 0..Length-1.
			// On an empty array Range returns 0 and the indexing throws.
			return characterConfig[UnityEngine.Random.Range(0, characterConfig.Length)].id;
		}

		public LocationId RandomLocationId()
		{
			return locationConfig[UnityEngine.Random.Range(0, locationConfig.Length)].id;
		}

		/// <summary>
		/// Deferred LINQ query over every character, including disabled ones; it is evaluated each
		/// time it is enumerated.
		/// </summary>
		public IEnumerable<CharacterId> AllCharacterIds()
		{
			return characterConfig.Select(config => config.id);
		}

		/// <summary>
		/// These arrays are indexed by the integer value of MoveCategory. The initialiser's length
		/// of four only applies to new assets; a saved asset restores its own stored array.
		/// </summary>
		[Header("Move Category Art")]
		[EnumIndexedArray(typeof(MoveCategory))]
		public Color[] MoveCategoryColors = new Color[4];

		[EnumIndexedArray(typeof(MoveCategory))]
		public Sprite[] MoveCategoryIcons = new Sprite[4];

		[EnumIndexedArray(typeof(MoveCategory))]
		public Sprite[] MoveCategoryIconsFramed = new Sprite[4];

		[EnumIndexedArray(typeof(MoveCategory))]
		public Sprite[] MoveCategoryIconsFramedRotated = new Sprite[4];

		public Color GetColorForMoveCategory(MoveCategory c)
		{
			return this.MoveCategoryColors[(int) c];
		}

		public Sprite GetIconForMoveCategory(MoveCategory c, bool rotated = false)
		{
			return this.MoveCategoryIcons[(int) c];
		}

		/// <summary>
		/// Picks the rotated framed set when rotated is true and the upright framed set otherwise,
		/// then indexes it by category.
		/// </summary>
		public Sprite GetFramedIconForMoveCategory(MoveCategory c, bool rotated = false)
		{
			var icons = rotated ? MoveCategoryIconsFramedRotated : MoveCategoryIconsFramed;
			return icons[(int) c];
		}

		/// <summary>
		/// These initialisers only supply defaults for a new asset; values saved in the GameData
		/// asset replace them when it loads.
		/// </summary>
		[Header("Battle Settings")]
		public float burnIncrement = 0.0625f;

		public float burnDecrement = 0.1f;
		public float burnMeterTapThreshold = 0.2f;
		public float burnMeterFreezeTime = 1.5f;

		public float burnChargeDuration = 2f;
		public float burnTravelDuration = 2f;
		public float burnBurstDuration = 1f;

		public float shieldDuration = 2f;
		public float shieldCooldown = 2f;

		/// <summary>
		/// Fixed button roles: B submits and A cancels; IsCancel also treats Esc as cancel.
		/// </summary>
		public PressedButton SubmitButton
		{
			get
			{
				return PressedButton.B;
			}
		}

		public PressedButton CancelButton
		{
			get
			{
				return PressedButton.A;
			}
		}

		public bool IsCancel(PressedButton b)
		{
			return b == this.CancelButton || b == PressedButton.Esc;
		}
	}
}
