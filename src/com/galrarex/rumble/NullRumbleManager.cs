/*
 * A rumble manager that produces no rumble: both Play overrides ignore their arguments and return
 * null, so callers must accept a null generator.
 */
using UnityEngine;

namespace com.galrarex.rumble
{
	public class NullRumbleManager : RumbleManager {
		public override RumbleGenerator Play( RumbleTrigger trigger, params float[] parameters ) {
			return null;
		}

		public override RumbleGenerator Play( int specificController, RumbleTrigger trigger, params float[] parameters ) {
			return null;
		}

		public void Play( RumbleGenerator generator ) {}
	}
}
