/*
 * Tracks whether one character is unlocked; CreateFor starts a locked state from a config, and
 * CompareTo sorts by character id.
 */
using System;

namespace com.galrarex {

    [Serializable]
	public class CharacterState : IComparable {
		public CharacterId id;
		public Boolean unlocked;

		public static CharacterState CreateFor(CharacterConfig config) {
			return new CharacterState { id = config.id };
		}
		
		public CharacterConfig GetConfig() {
			return GameData.Get.GetCharacterConfig(this.id);
		}

		public Int32 CompareTo(Object other) {
			// The cast throws InvalidCastException for an object of any other type.
			return id.CompareTo(((CharacterState)other).id);
		}
	}
}
