/*
 * Builds a fixed table from each achievement id to a validator object and routes checks through
 * it. The constructor registers every validator: move card ones per character, mastery ones per
 * location, instant ones, counters, and functional ones that wrap a lambda over GameState or
 * GameData. Validate looks up the id and returns that validator's answer. ResetAchievementTrackers
 * calls Reset on the counter kind only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.galrarex {

	[Serializable]
	public class AchievementConfig {

		/// <summary>
		/// Readonly fixes only the reference; any caller can still add or remove entries.
		/// </summary>
		public readonly Dictionary<AchievementId, AchievementValidator> achievements;

		/// <summary>
		/// Dictionary.Add throws on a repeated key, so each AchievementId can be registered only
		/// once here.
		/// </summary>
		public AchievementConfig() {
			achievements = new Dictionary<AchievementId, AchievementValidator>();

			// configure all achievements

			achievements.Add(AchievementId.ALL_ACHIEVEMENTS, new FunctionalAchievementValidator(AchievementId.ALL_ACHIEVEMENTS, () => { return true; } ));

			achievements.Add(AchievementId.ALL_MOVE_CARDS_NOOGIE, new MoveCardAchievement(AchievementId.ALL_MOVE_CARDS_NOOGIE, CharacterId.NOOGIE));
			achievements.Add(AchievementId.ALL_MOVE_CARDS_SCRIBBLES, new MoveCardAchievement(AchievementId.ALL_MOVE_CARDS_SCRIBBLES, CharacterId.SCRIBBLES));
			achievements.Add(AchievementId.ALL_MOVE_CARDS_BIZZY, new MoveCardAchievement(AchievementId.ALL_MOVE_CARDS_BIZZY, CharacterId.BIZZY));
			achievements.Add(AchievementId.ALL_MOVE_CARDS_OLIVE, new MoveCardAchievement(AchievementId.ALL_MOVE_CARDS_OLIVE, CharacterId.OLIVE));
			achievements.Add(AchievementId.ALL_MOVE_CARDS_RUCKUS, new MoveCardAchievement(AchievementId.ALL_MOVE_CARDS_RUCKUS, CharacterId.RUCKUS));
			achievements.Add(AchievementId.ALL_MOVE_CARDS_HIYOONO, new MoveCardAchievement(AchievementId.ALL_MOVE_CARDS_HIYOONO, CharacterId.HIYOONO));
			achievements.Add(AchievementId.ALL_MOVE_CARDS_SABOYA, new MoveCardAchievement(AchievementId.ALL_MOVE_CARDS_SABOYA, CharacterId.SABOYA));
			achievements.Add(AchievementId.ALL_MOVE_CARDS_RAQUETTE, new MoveCardAchievement(AchievementId.ALL_MOVE_CARDS_RAQUETTE, CharacterId.RAQUETTE));


			// Location ids do not always match the achievement names: MASTER_GROCERY uses STORE,
			// MASTER_ARTSPACE uses GALLERY and MASTER_PEACESUMMIT uses UN.
			achievements.Add(AchievementId.MASTER_STUDIO, new LocationAchievement(AchievementId.MASTER_STUDIO, LocationId.STUDIO));
			achievements.Add(AchievementId.MASTER_CORNER, new LocationAchievement(AchievementId.MASTER_CORNER, LocationId.CORNER));
			achievements.Add(AchievementId.MASTER_METRO, new LocationAchievement(AchievementId.MASTER_METRO, LocationId.METRO));
			achievements.Add(AchievementId.MASTER_GROCERY, new LocationAchievement(AchievementId.MASTER_GROCERY, LocationId.STORE));
			achievements.Add(AchievementId.MASTER_ARTSPACE, new LocationAchievement(AchievementId.MASTER_ARTSPACE, LocationId.GALLERY));
			achievements.Add(AchievementId.MASTER_ARCADE, new LocationAchievement(AchievementId.MASTER_ARCADE, LocationId.ARCADE));
			achievements.Add(AchievementId.MASTER_VENUE, new LocationAchievement(AchievementId.MASTER_VENUE, LocationId.VENUE));
			achievements.Add(AchievementId.MASTER_PEACESUMMIT, new LocationAchievement(AchievementId.MASTER_PEACESUMMIT, LocationId.UN));


			achievements.Add(AchievementId.FLAVOR, new InstantAchievement(AchievementId.FLAVOR));
			achievements.Add(AchievementId.FLOW, new InstantAchievement(AchievementId.FLOW));
			achievements.Add(AchievementId.FUNK, new InstantAchievement(AchievementId.FUNK));
			achievements.Add(AchievementId.FIRE, new InstantAchievement(AchievementId.FIRE));
			achievements.Add(AchievementId.FLY, new CounterAchievement(AchievementId.FLY, 3, 1, true));
			// The lambda reads GameState only when it is invoked, so the check reflects the state
			// at that moment. It passes only when the unlocked count equals the length of
			// characterConfig exactly.
			achievements.Add(AchievementId.FULL_CREW, new FunctionalAchievementValidator(AchievementId.FULL_CREW, () => { 
					return (GameState.Get.GetUnlockedCharacters().Count == GameData.Get.characterConfig.Length); 
			} ));
			achievements.Add(AchievementId.ROOFTOP, new FunctionalAchievementValidator(AchievementId.ROOFTOP, () => { 
					return GameState.Get.HasSeen("epilogue"); 
			} ));

			achievements.Add(AchievementId.FIVE_CROWN, new InstantAchievement(AchievementId.FIVE_CROWN));
			achievements.Add(AchievementId.STROBE, new InstantAchievement(AchievementId.STROBE));
			achievements.Add(AchievementId.STROBE_COMBO, new CounterAchievement(AchievementId.STROBE_COMBO, 2, 1, true));
			achievements.Add(AchievementId.HOPS, new CounterAchievement(AchievementId.HOPS, 1, 50, false));
			achievements.Add(AchievementId.CHORUS_MASTER, new CounterAchievement(AchievementId.CHORUS_MASTER, 2, 1, true));
			achievements.Add(AchievementId.HOLD_POSE, new CounterAchievement(AchievementId.HOLD_POSE, 1, 100, false));
			// The comparison is strict, so a highest score of exactly 100000 does not pass.
			achievements.Add(AchievementId.HIGH_SCORE, new FunctionalAchievementValidator(AchievementId.HIGH_SCORE, () => { 
					return GameState.Get.GetHighestScore() > 100000f; 
			} ));
		
		}

		/// <summary>
		/// Throws KeyNotFoundException for any id not added in the constructor.
		/// </summary>
		public bool Validate(AchievementId id) {
			return achievements[id].Validate();
		}

		/// <summary>
		/// Only CounterAchievement entries are reset; every other validator kind is left as it is.
		/// </summary>
		public void ResetAchievementTrackers() {
			foreach(CounterAchievement a in achievements.Values.OfType<CounterAchievement>()) {
				a.Reset();
			}
		}

	}

}
