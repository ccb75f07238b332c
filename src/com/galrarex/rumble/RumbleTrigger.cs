/*
 * The game events a RumbleManager can be asked to rumble for.
 */
namespace com.galrarex.rumble
{
	public enum RumbleTrigger {
		MoveMenu,
		ConfirmMenu,
		DisabledMenu,
		MetronomeOne,
		MetronomeBeat,
		ChorusError,
		CharacterInputAccepted,
		CharacterFall,
		CharacterFreeze,
		CharacterPower
	}
}
