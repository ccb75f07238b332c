using System;
using System.Linq;

namespace com.galrarex {
	/// <summary>
	/// Decides whether one achievement has been earned. GameState awards it when Validate passes;
	/// UpdateValue feeds progress to the validators that keep some.
	/// </summary>
	public abstract class AchievementValidator {
		public readonly AchievementId id;

		protected AchievementValidator(AchievementId id) {
			this.id = id;
		}

		public virtual void UpdateValue(int index, int value) {}

		public abstract bool Validate();
	}

	/// <summary>
	/// Passes when its check does, asked at the moment of validation.
	/// </summary>
	public class FunctionalAchievementValidator : AchievementValidator {
		readonly Func<bool> check;

		public FunctionalAchievementValidator(AchievementId id, Func<bool> check) : base(id) {
			this.check = check;
		}

		public override bool Validate() {
			return check();
		}
	}

	/// <summary>
	/// Earned the moment the game reports it, so validation always passes.
	/// </summary>
	public class InstantAchievement : AchievementValidator {
		public InstantAchievement(AchievementId id) : base(id) {}

		public override bool Validate() {
			return true;
		}
	}

	/// <summary>
	/// Passes once every move card of the character has been awarded.
	/// </summary>
	public class MoveCardAchievement : AchievementValidator {
		readonly CharacterId character;

		public MoveCardAchievement(AchievementId id, CharacterId character) : base(id) {
			this.character = character;
		}

		public override bool Validate() {
			var cards = GameState.Get.GetMoveCardsForCharacter(character).ToList();
			return cards.Count > 0 && cards.All(card => card.awarded);
		}
	}

	/// <summary>
	/// Passes once every routine of the location is ranked five crowns or better.
	/// </summary>
	public class LocationAchievement : AchievementValidator {
		readonly LocationId location;

		public LocationAchievement(AchievementId id, LocationId location) : base(id) {
			this.location = location;
		}

		public override bool Validate() {
			var config = GameData.Get.GetLocationConfig(location);
			return config != null && config.routines != null && config.routines.Count > 0 &&
				config.routines.All(r => GameState.Get.GetRoutineRank(r.id) >= RoutineRank.FIVECROWNS);
		}
	}

	/// <summary>
	/// Keeps counters values, each set by UpdateValue(index, value) during a dance and cleared by
	/// Reset at the next. It passes when all counters (requireAll) or any one of them reach target.
	/// </summary>
	public class CounterAchievement : AchievementValidator {
		readonly int[] values;
		readonly int target;
		readonly bool requireAll;

		public CounterAchievement(AchievementId id, int counters, int target, bool requireAll) : base(id) {
			values = new int[counters];
			this.target = target;
			this.requireAll = requireAll;
		}

		public override void UpdateValue(int index, int value) {
			if (index >= 0 && index < values.Length)
				values[index] = value;
		}

		public override bool Validate() {
			return requireAll ? values.All(v => v >= target) : values.Any(v => v >= target);
		}

		public void Reset() {
			Array.Clear(values, 0, values.Length);
		}
	}
}
