using System.Collections.Generic;
using System.Linq;
using com.galrarex.rumble;
using Rewired;
using UnityEngine;

namespace com.galrarex.platform.desktop
{
	/// <summary>
	///     Rumble through Rewired: a controller id is a Rewired player id, and the player's gamepads
	///     vibrate. Each controller plays one pattern at a time, a new one replacing the last; a
	///     pattern for all controllers plays beside them. Patterns run on unscaled time, so menus
	///     still rumble while the game is paused.
	/// </summary>
	public class RewiredRumbleManager : RumbleManager {
		readonly Dictionary<int, RumbleGenerator> playing = new Dictionary<int, RumbleGenerator>();

		public override RumbleGenerator Play( RumbleTrigger trigger, params float[] parameters ) {
			return Play( DefaultControllerForTrigger( trigger ), trigger, parameters );
		}

		public override RumbleGenerator Play( int specificController, RumbleTrigger trigger, params float[] parameters ) {
			RumbleGenerator generator = GeneratorForTrigger( trigger );
			playing[specificController] = generator;
			return generator;
		}

		public override void Stop( int specificController = ALL_CONTROLLERS ) {
			if ( specificController == ALL_CONTROLLERS )
				playing.Clear();
			else
				playing.Remove( specificController );

			foreach ( Player player in Players() ) {
				if ( specificController == ALL_CONTROLLERS || player.id == specificController )
					player.StopVibration();
			}
		}

		static IEnumerable<Player> Players() {
			return ReInput.isReady ? ReInput.players.Players : Enumerable.Empty<Player>();
		}

		private void Update() {
			if ( playing.Count == 0 )
				return;

			foreach ( RumbleGenerator generator in playing.Values )
				generator.Advance( Time.unscaledDeltaTime );

			// Each player feels its own pattern and the one for all controllers, the stronger of
			// the two on each motor.
			foreach ( Player player in Players() ) {
				Vector2 levels = Vector2.zero;
				foreach ( var entry in playing ) {
					if ( entry.Key != ALL_CONTROLLERS && entry.Key != player.id )
						continue;
					Vector2 l = entry.Value.Levels;
					levels = new Vector2( Mathf.Max( levels.x, l.x ), Mathf.Max( levels.y, l.y ) );
				}
				player.SetVibration( 0, levels.x );
				player.SetVibration( 1, levels.y );
			}

			foreach ( int id in playing.Where( e => e.Value.Finished ).Select( e => e.Key ).ToList() )
				playing.Remove( id );
		}
	}
}
