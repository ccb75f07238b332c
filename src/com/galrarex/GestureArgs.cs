using UnityEngine;
using Galrarex;

namespace com.galrarex {
	/// <summary>
	/// One finger's stroke as InputGestureBase follows it: every position and delta with its time,
	/// the direction changes, and what the stroke is taken for so far.
	/// </summary>
	public class GestureArgs {
		public GestureRecognition.Type Type;
		public GestureRecognition.Direction Direction;
		public GestureRecognition.ScreenPosition screenPosition;

		public float startTime;
		public bool hasEnded;
		public bool aboveScrubThreshold;
		public int tapCount;
		public Vector2 runningAverage;

		public TimedSequence<Vector2> timedTouches = new TimedSequence<Vector2>();
		public TimedSequence<Vector2> timedDeltas = new TimedSequence<Vector2>();
		public TimedSequence<GestureRecognition.Direction> timedDirectionChanges = new TimedSequence<GestureRecognition.Direction>();

		// Where the stroke began and where it is now: the first and newest recorded touch.
		public Vector2 startPosition {
			get { return timedTouches.Count > 0 ? timedTouches[0] : Vector2.zero; }
		}

		public Vector2 lastPosition {
			get { return timedTouches.Count > 0 ? timedTouches.Newest() : Vector2.zero; }
		}
	}
}
