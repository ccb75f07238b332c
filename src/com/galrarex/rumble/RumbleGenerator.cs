using UnityEngine;

namespace com.galrarex.rumble
{
	/// <summary>
	///     One rumble pattern over time. The owner advances it each frame and reads the levels of the
	///     low-frequency (x) and high-frequency (y) motors, 0 to 1, until it is finished.
	///     Frequencies are in Hz for controllers that take them; motors that only take a level ignore
	///     them.
	/// </summary>
	public abstract class RumbleGenerator {
		public float Elapsed { get; private set; }
		public float Duration { get; }

		protected RumbleGenerator( float duration ) {
			Duration = duration;
		}

		public bool Finished => Elapsed >= Duration;

		public void Advance( float deltaTime ) {
			Elapsed += deltaTime;
		}

		public abstract Vector2 Levels { get; }
	}

	/// <summary>
	///     The low motor at a steady amplitude for duration seconds.
	/// </summary>
	public class SimpleLowRumbleGenerator : RumbleGenerator {
		public readonly int frequency;
		public readonly float amplitude;

		public SimpleLowRumbleGenerator( int frequency, float amplitude, float duration ) : base( duration ) {
			this.frequency = frequency;
			this.amplitude = amplitude;
		}

		public override Vector2 Levels => Finished ? Vector2.zero : new Vector2( amplitude, 0f );
	}

	/// <summary>
	///     Both motors, each at its own steady amplitude, for duration seconds.
	/// </summary>
	public class SimpleDualRumbleGenerator : RumbleGenerator {
		public readonly int lowFrequency, highFrequency;
		public readonly float lowAmplitude, highAmplitude;

		public SimpleDualRumbleGenerator( int lowFrequency, float lowAmplitude, int highFrequency, float highAmplitude, float duration ) : base( duration ) {
			this.lowFrequency = lowFrequency;
			this.lowAmplitude = lowAmplitude;
			this.highFrequency = highFrequency;
			this.highAmplitude = highAmplitude;
		}

		public override Vector2 Levels => Finished ? Vector2.zero : new Vector2( lowAmplitude, highAmplitude );
	}

	/// <summary>
	///     The low motor starting at amplitude and fading linearly to nothing over duration seconds.
	/// </summary>
	public class DecayLowRumbleGenerator : RumbleGenerator {
		public readonly int frequency;
		public readonly float amplitude;

		public DecayLowRumbleGenerator( int frequency, float amplitude, float duration ) : base( duration ) {
			this.frequency = frequency;
			this.amplitude = amplitude;
		}

		public override Vector2 Levels => Finished ? Vector2.zero : new Vector2( amplitude * ( 1f - Elapsed / Duration ), 0f );
	}

	/// <summary>
	///     Warns of a move that must be kept up: the low motor swells from nothing to full over the
	///     threshold in seconds after which the move fails, then stops.
	/// </summary>
	public class UpkeepRumbleGenerator : RumbleGenerator {
		public UpkeepRumbleGenerator( float threshold ) : base( threshold ) {
		}

		public override Vector2 Levels => Finished ? Vector2.zero : new Vector2( Mathf.Clamp01( Elapsed / Duration ), 0f );
	}
}
