/*
 * Keeps one character's dance score by listening to input, character, round, chorus and
 * crowd-request events and writing the results into the character's statistics. While a scorable
 * move plays, Update adds a category amount every twelfth of a second to a running move score.
 * ResetCurrentMoveScoring adds that running score to the total when the move changes, fails or is
 * replaced. Power and freeze moves also grow a compounding bonus that is paid when the move is
 * left for a non-idle sequence. Other handlers pay one-off bonuses for new moves, on-beat taps,
 * holds, hops, reversals, combos, crowd requests and chorus results, and ProcessFMetrics turns the
 * gathered counts into grades scaled by ten. InitializeWithStats has to run first, because nearly
 * every path reads the character, its config or its stats.
 */
namespace com.galrarex
{
	using System.Collections;
	using System.Linq;
	using System;
	using UnityEngine;
	using System.Collections.Generic;

	public class ScoringController : MonoBehaviour
	{
		/// <summary>
		/// Every event starts with an empty delegate, so the Add methods can invoke them without a
		/// null check even when nothing subscribes.
		/// </summary>
		public event Action<float> OnUpdatedBaseScore = delegate{};
		public event Action<float> OnUpdatedTotalScore = delegate{};
		public event Action<float> OnUpdatedCurrentMoveScore = delegate{};
		public event Action<float> OnCategoryMultiplierChanged = delegate{};
		public event Action<float, int> OnFlavorBonus = delegate{};
		public event Action<float> OnFunkBonus = delegate{};
		public event Action<float> OnFlowBonus = delegate{};
		public event Action<float> OnFlyBonus = delegate{};
		public event Action<bool> OnFire = delegate{};
		public event Action<float> OnCrowdRequestBonus = delegate {};
		public event Action<float> OnComboBonus = delegate {};
		public event Action<float> OnMoveBonusUpdated = delegate { };
		public event Action<float, MoveCategory> OnScoreMoveBonus = delegate { };
		public event Action OnMoveBonusCancelled = delegate { };

		/// <summary>
		/// Gates most scoring: Update does nothing while this is false, and the chorus handlers
		/// clear and set it outside practice mode.
		/// </summary>
		public bool keepingScore;

		/// <summary>
		/// Score built up by the move now playing. It reaches the total only when
		/// ResetCurrentMoveScoring adds it, and OnBurnHit discards it.
		/// </summary>
		private float currentMoveScore;
		/// <summary>
		/// Per-tick base amount for the current category; while it is zero, Update adds nothing.
		/// </summary>
		private float categoryBaseScore;
		/// <summary>
		/// The character's stat for the current category, multiplied into each tick's category and
		/// move score; it starts at 1.
		/// </summary>
		private float categoryStatBonus = 1f;

		/// <summary>
		/// NONE means no crowd request is open. It is set on enable and cleared on disable or as
		/// soon as the request is met.
		/// </summary>
		private MoveCategory crowdRequestCategory;
		private float crowdRequestDuration;

		private Character character;

		private PlayerId pid;

		private CharacterConfig config;
		private StatisticsConfig stats;

		private Sequence currentSequence;

		/// <summary>
		/// Length of one scoring tick in seconds, set to a twelfth of a second in Awake.
		/// </summary>
		private float scoringInterval;
		/// <summary>
		/// Index of the last tick that paid out, compared against Time.time divided by the tick
		/// length.
		/// </summary>
		private int lastScoreInterval;

		/// <summary>
		/// Times of the last rewarded hold or pose, reversal, taunt and hop, each used to ignore a
		/// repeat within three quarters of a beat.
		/// </summary>
		private float lastHoldTime;
		private float lastReversalTime;
		private float lastIdleTime;
		private float lastHopTime;

		// Move Bonus variables
		private bool allowPowerSpeedBonus;
		/// <summary>
		/// Starts at 1 when a power or freeze move begins and is multiplied by moveBonusMultiplier
		/// each tick; PowerExit and FreezeExit round it and pay it out.
		/// </summary>
		private float moveBonusScore;
		/// <summary>
		/// Zero outside power and freeze moves, which leaves moveBonusScore untouched in Update.
		/// </summary>
		private float moveBonusMultiplier;

		/// <summary>
		/// Falls and upkeep failures since this character's round began; OnRoundEnd pays the flow
		/// bonus only while it is still zero.
		/// </summary>
		private int flowFailuresThisRound;

		// Other Bonus stats
		private Dictionary<string, int> sequenceOriginality;
		/// <summary>
		/// Last sequence counted for originality, so staying on or re-reporting the same sequence
		/// adds no count.
		/// </summary>
		private Sequence previousSequence;
		/// <summary>
		/// How many times each combo name has been achieved, used to shrink the bonus for repeats.
		/// </summary>
		private Dictionary<string, int> comboOriginality;
		/// <summary>
		/// Time of the previous accepted tap, used to measure tap spacing against the beat.
		/// </summary>
		private float lastPlayerTap;

		/// <summary>
		/// Pending delayed hold or pose reward; starting a new one stops the old one first, so only
		/// one runs at a time.
		/// </summary>
		private Coroutine holdPoseDelayRoutine;

		private void Awake()
		{
			sequenceOriginality = new Dictionary<string, int>();
			comboOriginality = new Dictionary<string, int>();

			scoringInterval = 1 / 12f;
		}

		private void OnEnable()
		{
			InputBase.OnAcceptedInput += OnAcceptedInput;

			// Character events are hooked only when a character is set. InitializeWithStats sets
			// enabled, and Unity runs OnEnable again when that turns a disabled component on.
			if(character)
			{
				character.animationController.OnSequenceChanged += OnSequenceChanged;
				character.OnReverseDirection += OnReverseDirection;
				character.OnHoldOrPose += OnHoldOrPose;
				character.OnChorusHit += OnChorusHit;
				character.OnChorusFinished += OnChorusFinished;
				character.OnHop += OnHop;
				character.OnStrobe += OnStrobe;
				character.ComboController.OnComboAchieved += OnComboAchieved;
				character.OnUpkeepFailure += OnUpkeepFailure;
				character.OnFall += OnFall;
				character.OnBurnSuccess += OnBurnSuccess;
				character.OnBurnHit += OnBurnHit;
				character.animationController.OnSpeedChanged += OnSpeedChanged;
			}

			Dance.OnRoundStart += OnRoundStart;
			Dance.OnRoundEnd += OnRoundEnd;

			Dance.OnChorusBegan += OnChorusBegan;
			Dance.OnChorusEnded += OnChorusEnded;

			CrowdRequests.OnCrowdRequestEnable += OnCrowdRequestEnable;
			CrowdRequests.OnCrowdRequestDisable += OnCrowdRequestDisable;
		}

		private void OnDisable()
		{
			// Removes the same handlers OnEnable added, including the static ones, so a disabled
			// controller stops receiving events.
			InputBase.OnAcceptedInput -= OnAcceptedInput;

			if(character)
			{
				character.animationController.OnSequenceChanged -= OnSequenceChanged;
				character.OnReverseDirection -= OnReverseDirection;
				character.OnHoldOrPose -= OnHoldOrPose;
				character.OnChorusHit -= OnChorusHit;
				character.OnChorusFinished -= OnChorusFinished;
				character.OnHop -= OnHop;
				character.OnStrobe -= OnStrobe;
				character.ComboController.OnComboAchieved -= OnComboAchieved;
				character.OnUpkeepFailure -= OnUpkeepFailure;
				character.OnFall -= OnFall;
				character.OnBurnSuccess -= OnBurnSuccess;
				character.OnBurnHit -= OnBurnHit;
				character.animationController.OnSpeedChanged -= OnSpeedChanged;
			}

			Dance.OnRoundStart -= OnRoundStart;
			Dance.OnRoundEnd -= OnRoundEnd;

			Dance.OnChorusBegan -= OnChorusBegan;
			Dance.OnChorusEnded -= OnChorusEnded;

			CrowdRequests.OnCrowdRequestEnable -= OnCrowdRequestEnable;
			CrowdRequests.OnCrowdRequestDisable -= OnCrowdRequestDisable;
		}

		private void Update()
		{
			if(!keepingScore)
				return;

			// Exact type check: scoring runs only while the character is driven by DanceController
			// itself, not by a subclass or any other controller.
			if(character.commandController.GetType() != typeof(DanceController))
				return;

			// Tick index from game time, e.g. 2.5 s × 12 = tick 30. If a frame skips several
			// ticks, only one payout happens, because lastScoreInterval jumps straight to the
			// current tick.
			int currentInterval = (int)(Time.time / scoringInterval);

			if(currentInterval > lastScoreInterval)
			{
				if(categoryBaseScore > 0)
				{
					// The base score gets the raw category amount, while the category and move
					// scores get it scaled by the character stat. For example, base 10 with stat
					// 1.5 adds 10 to base and 15 to the move.
					AddBaseScore(categoryBaseScore);

					float dynamicAmount = categoryBaseScore * categoryStatBonus;
					if(dynamicAmount > 0)
					{
						AddCategoryScore(dynamicAmount, currentSequence.category);
						AddCurrentMoveScore(dynamicAmount);

						// Compounds the power or freeze bonus once per tick. With a multiplier of
						// 1.05, twelve ticks (one second) take it from 1 to about 1.80.
						if(moveBonusMultiplier > 0)
						{
							moveBonusScore *= moveBonusMultiplier;
							OnMoveBonusUpdated?.Invoke(moveBonusScore);
						}
					}
				}

				lastScoreInterval = currentInterval;
			}
		}

		/// <summary>
		/// Must be called before any scoring. Every handler reads the character, config or stats
		/// stored here.
		/// </summary>
		public void InitializeWithStats(Character c)
		{
			character = c;
			pid = c.pid;
			config = c.config;
			stats = c.stats;

			crowdRequestCategory = MoveCategory.NONE;

			enabled = true;
		}

		/// <summary>
		/// Adds the running move score to the total, then clears per-move state so the next move
		/// starts from zero. The stat bonus is kept until a new scorable sequence replaces it.
		/// </summary>
		public void ResetCurrentMoveScoring()
		{
			if(currentMoveScore > 0)
				AddTotalScore(currentMoveScore);

			categoryBaseScore = 0;
			currentMoveScore = 0;
			moveBonusScore = 0f;
			moveBonusMultiplier = 0f;
		}

		/// <summary>
		/// Clears per-battle tracking and the character's statistics, so originality bonuses can be
		/// earned again. Unlike ResetCurrentMoveScoring, nothing is added to the total first.
		/// </summary>
		public void Reset()
		{
			crowdRequestCategory = MoveCategory.NONE;
			currentMoveScore = 0;
			moveBonusScore = 0f;
			moveBonusMultiplier = 0f;
			sequenceOriginality.Clear();
			comboOriginality.Clear();
			stats.Reset();
		}

        public float GetBaseScore()
        {
            return stats.Get(Statistic.StatisticType.BASE_SCORE).value;
        }

        public float GetTotalScore()
        {
            return stats.Get(Statistic.StatisticType.TOTAL_SCORE).value;
        }

        /// <summary>
        /// Names of every counted sequence, each appearing once however often it was danced.
        /// </summary>
        public IEnumerable<string> GetUniqueMovesPerformed()
        {
            return sequenceOriginality.Keys.AsEnumerable();
        }

        #region Score Adding Methods
        private void AddBaseScore(float value)
		{
			// The value AddValue returns is what listeners receive.
			float newBaseScore = stats.AddValue(Statistic.StatisticType.BASE_SCORE, value);

			OnUpdatedBaseScore(newBaseScore);
		}

		private void AddCategoryScore(float value, MoveCategory cat)
		{
			// Only these four categories have a score stat; any other category adds nothing here.
			if(cat == MoveCategory.TOPROCK)
				stats.AddValue(Statistic.StatisticType.TOPROCK_SCORE, value);
			else if(cat == MoveCategory.DOWNROCK)
				stats.AddValue(Statistic.StatisticType.DOWNROCK_SCORE, value);
			else if(cat == MoveCategory.POWER)
				stats.AddValue(Statistic.StatisticType.POWER_SCORE, value);
			else if(cat == MoveCategory.FREEZE)
				stats.AddValue(Statistic.StatisticType.FREEZE_SCORE, value);
		}

		private void AddTotalScore(float value)
		{
			float newScore = stats.AddValue(Statistic.StatisticType.TOTAL_SCORE, value);

			OnUpdatedTotalScore(newScore);
		}

		private void AddCurrentMoveScore(float value)
		{
			currentMoveScore += value;

			OnUpdatedCurrentMoveScore(currentMoveScore);
		}

		private void AddOriginalityBonusScore(float value)
		{
			// Each call counts one more unique move and passes that count, with the bonus, to
			// listeners.
			stats.AddValue(Statistic.StatisticType.UNIQUE_MOVE_COUNT, 1f);

			stats.AddValue(Statistic.StatisticType.FLAVOR_SCORE, value);
			AddTotalScore(value);
			OnFlavorBonus(value, (int)stats.Get(Statistic.StatisticType.UNIQUE_MOVE_COUNT).value);
		}

		private void AddMusicalityBonusScore(float value)
		{
			stats.AddValue(Statistic.StatisticType.FUNK_SCORE, value);
			AddTotalScore(value);
			OnFunkBonus(value);
		}

		private void AddFlynessBonusScore(float value)
		{
			// Stays zero when not keeping score, so listeners still get the event but nothing is
			// awarded.
			float calculatedValue = 0f;

			if(keepingScore)
			{
				calculatedValue = value;

				stats.AddValue(Statistic.StatisticType.FLYNESS_SCORE, calculatedValue);
				AddTotalScore(calculatedValue);
			}

			OnFlyBonus(calculatedValue);
		}

		private void AddFlipBonusScore(float value)
		{
			// The flip is counted even when not keeping score, though its flyness points then come
			// to zero.
			stats.AddValue(Statistic.StatisticType.FLIP_COUNT, 1f);
			AddFlynessBonusScore(value);
		}

		private void AddCrowdRequestScore(float value)
		{
			stats.AddValue(Statistic.StatisticType.FIRE_SCORE, value);

			// Clearing the category stops the same request from paying twice.
			crowdRequestCategory = MoveCategory.NONE;

			stats.AddValue(Statistic.StatisticType.ACHIEVED_CROWD_REQUEST_COUNT, 1f);

			AddTotalScore(value);
			OnCrowdRequestBonus(value);
			character.vfx.PlayVFX(currentSequence);
		}

		private void AddComboBonusScore(float value)
		{
			float calculatedValue = 0f;

			if(keepingScore)
			{
				calculatedValue = value;
				stats.AddValue(Statistic.StatisticType.FLOW_SCORE, value);
				stats.AddValue(Statistic.StatisticType.COMBO_SCORE, value);
				stats.AddValue(Statistic.StatisticType.TOTAL_COMBOS_PERFORMED, 1f);

				AddTotalScore(calculatedValue);
			}

			OnComboBonus(calculatedValue);
		}

		private void AddFlowBonus(float value)
		{
			stats.AddValue(Statistic.StatisticType.FLOW_SCORE, value);
			stats.AddValue(Statistic.StatisticType.FLOW_BONUS_SCORE, value);
			AddTotalScore(value);
			OnFlowBonus(value);
		}

		private void AddMoveBonusScore(float value, MoveCategory cat)
		{
			// A rounded bonus of 1 means the multiplier never lifted it enough to count, so it is
			// cancelled instead of paid. For example, 1.4 rounds to 1 and is cancelled, while 1.6
			// rounds to 2 and is paid.
			if(value > 1f)
			{
				stats.AddValue(Statistic.StatisticType.FLYNESS_SCORE, value);
				AddTotalScore(value);
				OnScoreMoveBonus(value, cat);
			}
			else
			{
				OnMoveBonusCancelled();
			}
		}
		#endregion
		/// <summary>
		/// Recomputes derived statistics from the raw counts and scores gathered so far. It adds no
		/// score, and each run overwrites the previous results.
		/// </summary>
		public void ProcessFMetrics()
		{
			// Each metric here is composed of stat categories (stats.Get().value being summed together) and updates that stat's value by calling statistics.UpdateValue() and using a stat enum
			// Moves
			stats.UpdateValue(Statistic.StatisticType.TOTAL_MOVES_SCORE, 
				stats.Get(Statistic.StatisticType.TOPROCK_SCORE).value + 
				stats.Get(Statistic.StatisticType.DOWNROCK_SCORE).value + 
				stats.Get(Statistic.StatisticType.POWER_SCORE).value + 
				stats.Get(Statistic.StatisticType.FREEZE_SCORE).value
				);

			// Multipliers are copied straight from the character config.
			stats.UpdateValue(Statistic.StatisticType.TOPROCK_MULTIPLIER, character.config.topRockStat);
			stats.UpdateValue(Statistic.StatisticType.DOWNROCK_MULTIPLIER, character.config.downRockStat);
			stats.UpdateValue(Statistic.StatisticType.POWER_MULTIPLIER, character.config.powerStat);
			stats.UpdateValue(Statistic.StatisticType.FREEZE_MULTIPLIER, character.config.freezeStat);

			// Flavor
			stats.UpdateValue(Statistic.StatisticType.FLAVOR_DID_HOLD, stats.Get(Statistic.StatisticType.HOLD_COUNT).value > 0 ? 1 : 0);
			// Like the hold flag above, each flag is 1 once its matching count is above zero,
			// otherwise 0.
			stats.UpdateValue(Statistic.StatisticType.FLAVOR_DID_POSE, stats.Get(Statistic.StatisticType.POSE_COUNT).value > 0 ? 1 : 0);
			stats.UpdateValue(Statistic.StatisticType.FLAVOR_DID_HOP, stats.Get(Statistic.StatisticType.HOP_COUNT).value > 0 ? 1 : 0);
			stats.UpdateValue(Statistic.StatisticType.FLAVOR_DID_REVERSAL, stats.Get(Statistic.StatisticType.REVERSAL_COUNT).value > 0 ? 1 : 0);
			stats.UpdateValue(Statistic.StatisticType.FLAVOR_DID_TAUNT, stats.Get(Statistic.StatisticType.TAUNT_COUNT).value > 0 ? 1 : 0);
			stats.UpdateValue(Statistic.StatisticType.FLAVOR_DID_POWER_SPEED, stats.Get(Statistic.StatisticType.POWER_SPEED_BONUS_COUNT).value > 0 ? 1 : 0);
			stats.UpdateValue(Statistic.StatisticType.FLAVOR_DID_FLIP, stats.Get(Statistic.StatisticType.FLIP_COUNT).value > 0 ? 1 : 0);
			stats.UpdateValue(Statistic.StatisticType.FLAVOR_DID_STROBE, stats.Get(Statistic.StatisticType.STROBE_COUNT).value > 0 ? 1 : 0);

			// Each flavor score is its count times the matching GameData bonus, e.g. 3 hops at a
			// HopBonus of 50 give 150.
			stats.UpdateValue(Statistic.StatisticType.HOLD_SCORE, stats.Get(Statistic.StatisticType.HOLD_COUNT).value * GameData.Get.HoldBonus);
			stats.UpdateValue(Statistic.StatisticType.POSE_SCORE, stats.Get(Statistic.StatisticType.POSE_COUNT).value * GameData.Get.PoseBonus);
			stats.UpdateValue(Statistic.StatisticType.HOP_SCORE, stats.Get(Statistic.StatisticType.HOP_COUNT).value * GameData.Get.HopBonus);
			stats.UpdateValue(Statistic.StatisticType.REVERSAL_SCORE, stats.Get(Statistic.StatisticType.REVERSAL_COUNT).value * GameData.Get.ReversalBonus);
			stats.UpdateValue(Statistic.StatisticType.TAUNT_SCORE, stats.Get(Statistic.StatisticType.TAUNT_COUNT).value * GameData.Get.TauntBonus);
			stats.UpdateValue(Statistic.StatisticType.POWER_SPEED_BONUS_SCORE, stats.Get(Statistic.StatisticType.POWER_SPEED_BONUS_COUNT).value * GameData.Get.PowerSpeedBonus);
			stats.UpdateValue(Statistic.StatisticType.FLIP_SCORE, stats.Get(Statistic.StatisticType.FLIP_COUNT).value * GameData.Get.flipBaseScore);
			stats.UpdateValue(Statistic.StatisticType.STROBE_SCORE, stats.Get(Statistic.StatisticType.STROBE_COUNT).value * GameData.Get.PowerStrobeBonus);

			// Funk
			float totalOnBeat = stats.Get(Statistic.StatisticType.FUNK_ONBEAT_INPUTS).value;
			float totalAttempts = stats.Get(Statistic.StatisticType.FUNK_TOTAL_INPUTS).value;
			// Fraction of counted taps that landed on the beat. It is zero when no taps were
			// counted, which avoids dividing by zero.
			stats.UpdateValue(Statistic.StatisticType.FUNK_PERCENT_ONBEAT, totalAttempts > 0 ? totalOnBeat / totalAttempts : 0f);
			// Averages the on-beat fraction with both chorus grades divided by ten, then scales
			// back up. For example, 0.8 on beat with chorus grades 6 and 9 gives (0.8 + 0.6 + 0.9)
			// / 3 × 10 ≈ 7.67.
			float fGrade = (stats.Get(Statistic.StatisticType.FUNK_PERCENT_ONBEAT).value + (stats.Get(Statistic.StatisticType.FUNK_CHORUS_1_GRADE).value / 10f) + (stats.Get(Statistic.StatisticType.FUNK_CHORUS_2_GRADE).value / 10f)) / 3;
			stats.UpdateValue(Statistic.StatisticType.FUNK_GRADE, fGrade * 10);

			// Flyness
			float flavorCount = stats.Get(Statistic.StatisticType.UNIQUE_MOVE_COUNT).value;
			// Unique moves plus one for each of six flavor kinds seen at least once: hold, pose,
			// hop, reversal, power speed and strobe.
			if(stats.Get(Statistic.StatisticType.HOLD_COUNT).value > 0)
				flavorCount++;
			if(stats.Get(Statistic.StatisticType.POSE_COUNT).value > 0)
				flavorCount++;
			if(stats.Get(Statistic.StatisticType.HOP_COUNT).value > 0)
				flavorCount++;
			if(stats.Get(Statistic.StatisticType.REVERSAL_COUNT).value > 0)
				flavorCount++;
			if(stats.Get(Statistic.StatisticType.POWER_SPEED_BONUS_COUNT).value > 0)
				flavorCount++;
			if(stats.Get(Statistic.StatisticType.STROBE_COUNT).value > 0)
				flavorCount++;
			// Divided by 22 and scaled by ten without clamping, e.g. 9 unique moves and 2 kinds
			// give 11 / 22 × 10 = 5.
			float flavorAmount = flavorCount / 22f;
			stats.UpdateValue(Statistic.StatisticType.FLAVOR_GRADE, flavorAmount * 10);

			// A flyness score of 5000 or more earns the full grade of 10; 2500 gives 5.
			float flyAmount = Mathf.Clamp(stats.Get(Statistic.StatisticType.FLYNESS_SCORE).value / 5000f, 0f, 1f);
			stats.UpdateValue(Statistic.StatisticType.FLYNESS_GRADE, flyAmount * 10);

			// Flow
			float comboAmount = Mathf.Clamp(stats.Get(Statistic.StatisticType.TOTAL_COMBOS_PERFORMED).value / 2f, 0f, 1f);

			// Combos count fully at two or more. The flow bonus ratio is the share of round ends
			// that paid the clean-round bonus.
			float flowBonusAmount = 0f;
			if(stats.Get(Statistic.StatisticType.FLOW_BONUS_OPPORTUNITIES).value > 0)
				flowBonusAmount = stats.Get(Statistic.StatisticType.FLOW_BONUS_COUNT).value / stats.Get(Statistic.StatisticType.FLOW_BONUS_OPPORTUNITIES).value;

			// For example, one combo (0.5) and one clean round out of two (0.5) average to 0.5, a
			// grade of 5.
			float flowAmount = (comboAmount + flowBonusAmount) / 2f;
			stats.UpdateValue(Statistic.StatisticType.FLOW_GRADE, flowAmount * 10);

			// Fire
			float numFireRequests = stats.Get(Statistic.StatisticType.TOTAL_CROWD_REQUEST_COUNT).value;
			float numFireAchieved = stats.Get(Statistic.StatisticType.ACHIEVED_CROWD_REQUEST_COUNT).value;
			// Share of crowd requests met, or zero when none were made.
			float fire = numFireRequests > 0 ? numFireAchieved / numFireRequests : 0.0f;
			stats.UpdateValue(Statistic.StatisticType.FIRE_GRADE, fire * 10);
		}

		#region Event Handling Methods
		/// <summary>
		/// When the sequence changes, pays any pending power or freeze bonus and adds the old move
		/// score to the total. It then sets up per-category scoring for a scorable sequence, or
		/// counts a taunt for an idle one.
		/// </summary>
		private void OnSequenceChanged(Sequence seq)
		{
			// opening a new sequence ends the previous one
			if(currentSequence != seq)
			{
				// Moving into an idle sequence does not pay the power or freeze bonus; the reset
				// below then drops it.
				if(seq.subCategory != SubCategory.IDLE)
				{
					// did we exit a Power move early?
					if(currentSequence.category == MoveCategory.POWER)
						PowerExit();

					// did we exit a Freeze move early?
					else if(currentSequence.category == MoveCategory.FREEZE)
						FreezeExit();
				}

				// Runs before currentSequence changes, so the old move's score reaches the total.
				ResetCurrentMoveScoring();
				currentSequence = seq;

				// Listeners are told the fire state is off on every change of sequence.
				OnFire(false);
			}

			// Runs whether or not the sequence changed, so a repeat report restarts the power or
			// freeze bonus at 1.
			if(MoveListUtil.IsScorableSequence(seq))
			{
				UpdateSequenceOriginalityCount(seq);

				// Only the power case turns this back on, allowing one speed bonus per power
				// sequence.
				allowPowerSpeedBonus = false;

				// Kept so listeners hear about the multiplier only when its value actually
				// changes.
				float oldStatBonus = categoryStatBonus;

				switch(seq.category)
				{
					case MoveCategory.TOPROCK:
						categoryBaseScore = GameData.Get.topRockBaseScore;
						categoryStatBonus = config.topRockStat;
						break;

					case MoveCategory.DOWNROCK:
						categoryBaseScore = GameData.Get.downRockBaseScore;
						categoryStatBonus = config.downRockStat;
						break;

					case MoveCategory.POWER:
						categoryBaseScore = GameData.Get.powerBaseScore;
						categoryStatBonus = config.powerStat;

						// Power Move Bonus
						moveBonusScore = 1;
						// Power and freeze start their bonus chain at 1; Update multiplies it each
						// tick.
						moveBonusMultiplier = GameData.Get.PowerMoveBonusMultiplier;
						allowPowerSpeedBonus = true;
						break;

					case MoveCategory.FREEZE:
						categoryBaseScore = GameData.Get.freezeBaseScore;
						categoryStatBonus = config.freezeStat;

						// Freeze Move Bonus
						moveBonusScore = 1;
						moveBonusMultiplier = GameData.Get.FreezeMoveBonusMultiplier;
						break;
				}

				if(oldStatBonus != categoryStatBonus)
					OnCategoryMultiplierChanged(categoryStatBonus);

				// Special sequences pay the flip bonus here and are left out of originality
				// counts.
				if(seq.special)
					AddFlipBonusScore(GameData.Get.flipBaseScore);

				// Crowd Requests
				if(crowdRequestCategory != MoveCategory.NONE && seq.category == crowdRequestCategory)
				{
					// Requests of up to 3 s pay CrowdRequestBonus2Sec, over 3 to 4 s pay
					// Bonus4Sec, and over 4 to 6 s pay Bonus6Sec. Longer ones pay Bonus8Sec, so a
					// 5 s request pays CrowdRequestBonus6Sec.
					if(crowdRequestDuration <= 3)
						AddCrowdRequestScore(GameData.Get.CrowdRequestBonus2Sec);
					else if(crowdRequestDuration <= 4)
						AddCrowdRequestScore(GameData.Get.CrowdRequestBonus4Sec);
					else if(crowdRequestDuration <= 6)
						AddCrowdRequestScore(GameData.Get.CrowdRequestBonus6Sec);
					else
						AddCrowdRequestScore(GameData.Get.CrowdRequestBonus8Sec);
				}
			}
			else
			{
				// Non-scorable sequences earn nothing per tick, and any open move score is added
				// to the total.
				ResetCurrentMoveScoring();

				if(!keepingScore)
					return;

				// Taunts count at most once per three quarters of a beat; with 0.5 s beats, that
				// is one per 0.375 s.
				if(Time.time > lastIdleTime + GlobalSystem.Instance.metronome.TimePerBeat * 0.75f)
				{
					lastIdleTime = Time.time;

					// Idle sequences other than the plain standing one count as taunts.
					if(seq.subCategory == SubCategory.IDLE && seq != character.controlMap.standing)
					{
						stats.AddValue(Statistic.StatisticType.TAUNT_COUNT, 1f);
						AddFlynessBonusScore(GameData.Get.TauntBonus);
					}
				}
			}
		}

		/// <summary>
		/// Counts each sequence name and pays the new-move bonus the first time a name is seen
		/// while keeping score. In practice mode, names are counted even when not scoring, but no
		/// bonus is paid.
		/// </summary>
		private void UpdateSequenceOriginalityCount(Sequence s)
		{
			// A repeat report of the sequence just counted is ignored, so only switching to a
			// different sequence adds a count.
			if(previousSequence == s)
				return;

			// If it's a special move, don't count it
			if(s.special)
				return;

			// If we're in a Battle and aren't keeping score, don't track stats for the sequences
			if(GameState.Get.current.danceMode != DanceMode.PRACTICE && !keepingScore)
				return;

			string name = s.name;

			if(previousSequence != s)
				previousSequence = s;

			if(sequenceOriginality.ContainsKey(name))
			{
				sequenceOriginality[name]++;
			}
			else
			{
				sequenceOriginality.Add(name, 1);

				if(keepingScore)
					AddOriginalityBonusScore(GameData.Get.NewMoveBonus);
			}
		}

		/// <summary>
		/// Scores funk by timing taps against the beat. It only does so for this character's input,
		/// for scoring buttons, under DanceController, and during top or down rock.
		/// </summary>
		private void OnAcceptedInput(PressedButton button, int cid)
		{
			// A single player's input arrives as controller 1; otherwise the controller number
			// must equal the player id.
			if((int)pid != cid && !(pid == PlayerId.SINGLE && cid == 1))
				return;

			// bail if it's not a button we care about (Anti-dance moves and Clear Flavor)
			if((button & InputBase.ANY_BUTTON) == PressedButton.None)
				return;

			if(character.commandController.GetType() != typeof(DanceController))
				return;

			// for now, only Top Rock and Down Rock will be enabled. If another command type should have functionality,
			// like the original game had, then add the check here.
			if(character.currentSequence.category != MoveCategory.TOPROCK && 
				character.currentSequence.category != MoveCategory.DOWNROCK)
				return;

			if(keepingScore)
			{
				// The window is a fraction of a beat. The gap since the last tap is first compared
				// with half a beat using half the window, then with a full beat using the whole
				// window.
				float window = GameData.Get.funkBonusThreshold * GlobalSystem.Instance.metronome.TimePerBeat;

				// For example, 0.5 s beats with a threshold of 0.2 give a 0.1 s window. A 0.27 s
				// gap is within 0.05 of 0.25 and pays rhythmBonus1, while a 0.45 s gap is within
				// 0.1 of 0.5 and pays rhythmBonus2.
				if(Mathf.Abs((Time.time - lastPlayerTap) - GlobalSystem.Instance.metronome.TimePerBeat * 0.5f) < window * 0.5f)
				{
					stats.AddValue(Statistic.StatisticType.FUNK_TOTAL_INPUTS, 1);
					stats.AddValue(Statistic.StatisticType.FUNK_ONBEAT_INPUTS, 1);
					AddMusicalityBonusScore(GameData.Get.rhythmBonus1);
				}
				else if(Mathf.Abs((Time.time - lastPlayerTap) - GlobalSystem.Instance.metronome.TimePerBeat) < window)
				{
					stats.AddValue(Statistic.StatisticType.FUNK_TOTAL_INPUTS, 1);
					stats.AddValue(Statistic.StatisticType.FUNK_ONBEAT_INPUTS, 1);
					AddMusicalityBonusScore(GameData.Get.rhythmBonus2);
				}
				else if((Time.time - lastPlayerTap) < GlobalSystem.Instance.metronome.TimePerBeat * 1.5f)
				{
					// Off-beat taps up to one and a half beats apart count only as attempts.
					// Longer gaps are not counted at all, so pauses do not lower the on-beat
					// share.
					stats.AddValue(Statistic.StatisticType.FUNK_TOTAL_INPUTS, 1);
				}
			}

			// Updated on every accepted tap, scoring or not, so the first tap after scoring
			// resumes is timed from the one before it.
			lastPlayerTap = Time.time;
		}

		private void OnReverseDirection()
		{
			// filter out spastic spinning
			if(Time.time > lastReversalTime + GlobalSystem.Instance.metronome.TimePerBeat * 0.75f)
			{
				// A counted reversal also pays flyness and advances the fly achievement.
				stats.AddValue(Statistic.StatisticType.REVERSAL_COUNT, 1);
				AddFlynessBonusScore(GameData.Get.ReversalBonus);
				lastReversalTime = Time.time;

				GameState.Get.UpdateAchievement(AchievementId.FLY, 2, 1);
			}
		}

		/// <summary>
		/// Hold and pose rewards wait until at least one move has been counted. They are paid a
		/// quarter beat late, so a brief pause earns nothing.
		/// </summary>
		private void OnHoldOrPose(SequenceRenderer.PausedType pausedType)
		{
			if(sequenceOriginality.Count == 0)
				return;

			// If we're in a Battle and aren't keeping score, don't track stats for the sequences
			if(GameState.Get.current.danceMode != DanceMode.PRACTICE && !keepingScore)
				return;

			if(pausedType == SequenceRenderer.PausedType.HOLDING || pausedType == SequenceRenderer.PausedType.POSING)
			{
				// filtered duplicate animation events from overlapping fixed/nested engines
				if(Time.time > lastHoldTime + GlobalSystem.Instance.metronome.TimePerBeat * 0.75f)
				{
					// Overwrite any pending pause event
					if(holdPoseDelayRoutine != null)
					{
						StopCoroutine(holdPoseDelayRoutine);
						holdPoseDelayRoutine = null;
					}
					// Restarts the delay from this event, and lastHoldTime then blocks new ones
					// for three quarters of a beat.
					holdPoseDelayRoutine = StartCoroutine(WaitBeforeRewardingHoldPose(pausedType));
					lastHoldTime = Time.time;
				}
			}
			else if(holdPoseDelayRoutine != null) // abort the pending pause reward as soon as the pause stops
			{
				StopCoroutine(holdPoseDelayRoutine);
				holdPoseDelayRoutine = null;
			}
		}

		/// <summary>
		/// Waits a quarter beat (0.125 s at 0.5 s beats), then counts a hold, or a pose when
		/// posing, and pays its flyness bonus. If it is stopped before the wait ends, nothing is
		/// paid.
		/// </summary>
		private IEnumerator WaitBeforeRewardingHoldPose(SequenceRenderer.PausedType pausedType)
		{
			yield return new WaitForSeconds(GlobalSystem.Instance.metronome.TimePerBeat * 0.25f);

			Statistic.StatisticType stat = Statistic.StatisticType.HOLD_COUNT;
			float value = GameData.Get.HoldBonus;
			if(pausedType == SequenceRenderer.PausedType.POSING)
			{
				stat = Statistic.StatisticType.POSE_COUNT;
				value = GameData.Get.PoseBonus;
			}

			stats.AddValue(stat, 1);
			AddFlynessBonusScore(value);

			GameState.Get.UpdateAchievement(AchievementId.FLY, 0, 1);

			// The hold-pose achievement gets the combined running count of holds and poses.
			float count = stats.Get(Statistic.StatisticType.HOLD_COUNT).value + 
							   stats.Get(Statistic.StatisticType.POSE_COUNT).value;
			GameState.Get.UpdateAchievement(AchievementId.HOLD_POSE, 0, (int)count);
		}

		/// <summary>
		/// Records the attempt and its rounded amount in the freeze stats even when
		/// AddMoveBonusScore cancels the bonus for being 1 or less.
		/// </summary>
		private void FreezeExit()
		{
			float roundedBonus = Mathf.Round(moveBonusScore);
			stats.AddValue(Statistic.StatisticType.MOVE_BONUS_COUNT_FREEZE, 1f);
			stats.AddValue(Statistic.StatisticType.MOVE_BONUS_SCORE_FREEZE, roundedBonus);
			AddMoveBonusScore(roundedBonus, MoveCategory.FREEZE);
		}

		/// <summary>
		/// Same as FreezeExit but for the power stats; OnStrobe also calls it directly.
		/// </summary>
		private void PowerExit()
		{
			float roundedBonus = Mathf.Round(moveBonusScore);
			stats.AddValue(Statistic.StatisticType.MOVE_BONUS_COUNT_POWER, 1f);
			stats.AddValue(Statistic.StatisticType.MOVE_BONUS_SCORE_POWER, roundedBonus);
			AddMoveBonusScore(roundedBonus, MoveCategory.POWER);
		}

		/// <summary>
		/// Each round starts with no flow failures for this character; events for other players are
		/// ignored.
		/// </summary>
		private void OnRoundStart(PlayerId pid)
		{
			if(pid == character.pid)
				flowFailuresThisRound = 0;
		}

		private void OnRoundEnd(PlayerId pid)
		{
			if(pid == character.pid)
			{
				// A clean round pays the flow bonus only if at least one move has been counted.
				// Every round end counts as an opportunity for the flow grade.
				if(flowFailuresThisRound == 0 && sequenceOriginality.Count > 0)
				{
					AddFlowBonus(GameData.Get.FlowBonusScore);
					stats.AddValue(Statistic.StatisticType.FLOW_BONUS_COUNT, 1f);
				}

				stats.AddValue(Statistic.StatisticType.FLOW_BONUS_OPPORTUNITIES, 1f);
			}
		}

		/// <summary>
		/// In battles the chorus suspends move scoring, and OnChorusEnded turns it back on.
		/// </summary>
		private void OnChorusBegan()
		{
			// Don't count against user during Trailer Battles when chorus starts playing
			if(GameState.Get.current.danceMode == DanceMode.PRACTICE)
				return;

			keepingScore = false;
		}

		private void OnChorusEnded(bool resumeDancing)
		{
			// Always keep score if it's the player
			if(GameState.Get.current.danceMode == DanceMode.PRACTICE)
				return;

			keepingScore = true;
		}

		/// <summary>
		/// Target hits and fast taps each pay their own funk bonus. The achievement fires only when
		/// the fast-tap count equals exactly 64.
		/// </summary>
		private void OnChorusHit(ChorusScoreType t)
		{
			if(t == ChorusScoreType.TARGET)
			{
				stats.AddValue(Statistic.StatisticType.FUNK_SCORE, GameData.Get.ChorusTargetBonus);
				AddTotalScore(GameData.Get.ChorusTargetBonus);
			}
			else if(t == ChorusScoreType.FAST_TAP)
			{
				stats.AddValue(Statistic.StatisticType.FUNK_SCORE, GameData.Get.ChorusFastTapBonus);
				AddTotalScore(GameData.Get.ChorusFastTapBonus);
				float tapCount = stats.AddValue(Statistic.StatisticType.FUNK_CHORUS_FAST_HIT_COUNT, 1);
				if(tapCount == 64) // 4 batches of 16 fast taps
					GameState.Get.UpdateAchievement(AchievementId.CHORUS_MASTER, 0, 1);
			}
			else
			{
				Debug.LogWarning("Don't know how to handle chorus score event: " + t);
			}
		}

		private void OnChorusFinished(int chorusNumber, float grade, int hitCount, int errorCount, int numTargets)
		{
			// Points scale with the grade over ten: a grade of 8 with a chorusGradeBonus of 500
			// pays 400.
			float points = grade * GameData.Get.chorusGradeBonus / 10f;
			stats.AddValue(Statistic.StatisticType.FUNK_SCORE, points);
			AddTotalScore(points);

			Debug.Log("OnChorusFinished(" + chorusNumber + ") GRADE=" + grade + " points=" + points + " hitCount=" + hitCount + " errorCount=" + errorCount + " numTargets=" + numTargets);

			// Chorus 2 has its own stats; any other chorus number is stored as chorus 1.
			if(chorusNumber == 2)
			{
				stats.UpdateValue(Statistic.StatisticType.FUNK_CHORUS_2_SCORE, points);
				stats.UpdateValue(Statistic.StatisticType.FUNK_CHORUS_2_GRADE, grade);
				stats.UpdateValue(Statistic.StatisticType.FUNK_CHORUS_2_HITS, hitCount);
				stats.UpdateValue(Statistic.StatisticType.FUNK_CHORUS_2_TOTAL, numTargets);
				stats.UpdateValue(Statistic.StatisticType.FUNK_CHORUS_2_ERRORS, errorCount);
				stats.UpdateValue(Statistic.StatisticType.FUNK_CHORUS_2_PERCENT, (hitCount / (float)numTargets));

				// Perfect Chorus 1 & 2
				if(hitCount == numTargets && stats.Get(Statistic.StatisticType.FUNK_CHORUS_1_PERCENT).value == 1)
					GameState.Get.UpdateAchievement(AchievementId.CHORUS_MASTER, 1, 1);
			}
			else
			{
				stats.UpdateValue(Statistic.StatisticType.FUNK_CHORUS_1_SCORE, points);
				stats.UpdateValue(Statistic.StatisticType.FUNK_CHORUS_1_GRADE, grade);
				stats.UpdateValue(Statistic.StatisticType.FUNK_CHORUS_1_HITS, hitCount);
				stats.UpdateValue(Statistic.StatisticType.FUNK_CHORUS_1_TOTAL, numTargets);
				stats.UpdateValue(Statistic.StatisticType.FUNK_CHORUS_1_ERRORS, errorCount);
				stats.UpdateValue(Statistic.StatisticType.FUNK_CHORUS_1_PERCENT, (hitCount / (float)numTargets));
			}
		}

		private void OnHop()
		{
			// filter out spastic spinning
			if(Time.time > lastHopTime + GlobalSystem.Instance.metronome.TimePerBeat * 0.75f)
			{
				// The count returned by AddValue feeds the hops achievement.
				float totalHops = stats.AddValue(Statistic.StatisticType.HOP_COUNT, 1);
				AddFlynessBonusScore(GameData.Get.HopBonus);
				lastHopTime = Time.time;

				GameState.Get.UpdateAchievement(AchievementId.FLY, 1, 1);
				GameState.Get.UpdateAchievement(AchievementId.HOPS, 0, (int)totalHops);
			}
		}

		/// <summary>
		/// Calls PowerExit whatever the current category is, then restarts the bonus chain at 1 so
		/// the move keeps earning from a fresh base.
		/// </summary>
		private void OnStrobe(bool b)
		{
			// while complicated, Strobe should end the previous
			// Freeze OR Power move, award the split, then start
			// a new chain and 'bank' the jumping points.
			PowerExit();

			// cancel out the double bonus awarded at the
			// end of a Power move (strobe just supercedes)
			moveBonusScore = 1;

			if(b)
			{
				stats.AddValue(Statistic.StatisticType.STROBE_COUNT, 1);
				AddFlynessBonusScore(GameData.Get.PowerStrobeBonus);

				GameState.Get.UpdateAchievement(AchievementId.STROBE_COMBO, 0, 1);
			}
		}

		/// <summary>
		/// Every enabled request counts toward the fire grade's total, whether or not it is met.
		/// </summary>
		private void OnCrowdRequestEnable(MoveCategory category, float duration)
		{
			crowdRequestCategory = category;
			crowdRequestDuration = duration;

			stats.AddValue(Statistic.StatisticType.TOTAL_CROWD_REQUEST_COUNT, 1);
		}

		private void OnCrowdRequestDisable(float value)
		{
			crowdRequestCategory = MoveCategory.NONE;
			crowdRequestDuration = 0;
		}

		private void OnComboAchieved(ComboConfig combo)
		{
			string name = combo.comboName;
			// Four-move combos pay ComboBonus4Move; every other length pays ComboBonus3Move.
			float value = (combo.moves.Count == 4) ? GameData.Get.ComboBonus4Move : GameData.Get.ComboBonus3Move;

			if(comboOriginality.ContainsKey(name))
			{
				// The stored count is doubled before it is incremented, so a combo's second
				// performance pays half and its third a quarter, floored; 300 gives 150, then 75.
				float durabilityLoss = comboOriginality[name]++ * 2;
				if(durabilityLoss > 0)
					value = Mathf.Floor(value / durabilityLoss);
			}
			else
			{
				comboOriginality.Add(name, 1);
				float numUnique = stats.AddValue(Statistic.StatisticType.UNIQUE_COMBOS_PERFORMED, 1);
				// The fourth distinct combo triggers the flow achievement.
				if(numUnique == 4)
					GameState.Get.ProcessAchievement(AchievementId.FLOW);
			}

			AddComboBonusScore(value);
		}

		/// <summary>
		/// Breaks the clean round for the flow bonus and adds the current move score to the total.
		/// </summary>
		private void OnUpkeepFailure()
		{
			flowFailuresThisRound++;
			stats.AddValue(Statistic.StatisticType.UPKEEP_FAILURE_COUNT, 1);
			ResetCurrentMoveScoring();
		}

		private void OnFall(Character c)
		{
			flowFailuresThisRound++;
			stats.AddValue(Statistic.StatisticType.FALL_COUNT, 1);
			ResetCurrentMoveScoring();
		}

		private void OnBurnSuccess()
		{
			stats.AddValue(Statistic.StatisticType.BATTLE_BURN_SCORE, GameData.Get.BurnBonus);
			AddTotalScore(GameData.Get.BurnBonus);
		}

		/// <summary>
		/// A burn hit records the current move's score as lost and clears it, so it never reaches
		/// the total.
		/// </summary>
		private void OnBurnHit()
		{
			stats.AddValue(Statistic.StatisticType.BATTLE_BURN_SCORE_LOST, currentMoveScore);
			currentMoveScore = 0;
		}

		/// <summary>
		/// Pays the power speed bonus at most once per power sequence, when playback speed first
		/// goes above 90 percent.
		/// </summary>
		private void OnSpeedChanged(float speedPercentage)
		{
			// can't be set to move faster than 100% so this relies on it hitting that point,
			// so use a 90 threshold in case of minor gradient speed shavings
			if(allowPowerSpeedBonus && speedPercentage > 0.9f)
			{
				allowPowerSpeedBonus = false;
				stats.AddValue(Statistic.StatisticType.POWER_SPEED_BONUS_COUNT, 1);
				AddFlynessBonusScore(GameData.Get.PowerSpeedBonus);
			}
		}
		#endregion
	}
}
