/*
 * Serializable record that pairs a battle id with its character and location.
 */
using System;

namespace com.galrarex {
	[Serializable]
	public class BattleConfig {
		
		public int id;
		public CharacterId character;
		public LocationId location;

	}

}
