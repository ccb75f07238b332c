/*
 * Turns Unity touches into per-finger gesture records and leaves the game's response to
 * subclasses. Each frame Update sends every touch, by its phase, to a handler that creates,
 * updates or removes that finger's GestureArgs in currentGestures (keyed by fingerId) and raises
 * GesturesChanged. UpdateDirection sorts a moving finger into scrub, flick or hold by summing its
 * recent deltas. After the touches are handled, hold counts are rebuilt, ProcessGestureUponBeat
 * runs once per metronome beat and ProcessGestureUponFrame runs every frame. When every touch ends
 * in the same frame, ProcessGestureUponRelease runs and the dictionary is cleared; angularMomentum
 * is one value shared by all fingers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using com.galrarex;
using System.Text;

namespace com.galrarex {
	public abstract class InputGestureBase : InputBase {

		/// <summary>
		/// Both events start with an empty delegate, so they can be raised with no subscribers
		/// without a null check.
		/// </summary>
		public static event System.Action<Dictionary<int, GestureArgs>> GesturesChanged = delegate (Dictionary<int, GestureArgs> g) { };
		public static event System.Action<Dictionary<int, GestureArgs>, string> GestureDebugEvent = delegate (Dictionary<int, GestureArgs> g, string s) { };

		public bool debugFlag;

		public float scrubResetTime = 0.5f; // Amount of time in seconds to accumulate scrub motion
		public float scrubThresholdDistance = 0.5f; // Amount of scrub motion in cm needed to register as a scrub motion
		public float angularDeltaThreshold = 0.05f; // Amount of angular motion to get it's sign detected
		public float angularMomentumThreshold = 1f; // Amount of angular momentum needed to register as a circular motion
		public float gestureWarningTime = 1.5f;

		public GestureRecognition.GestureDirectionMode directionMode;

		public Dictionary<int, GestureArgs> currentGestures = new Dictionary<int, GestureArgs>();

		/// <summary>
		/// Counts of unended gestures by type, rebuilt from zero by UpdateGestureCounts every
		/// frame.
		/// </summary>
		protected int holdCount;
		protected int scrubCount;
		protected int scrubLeftCount;
		protected int scrubRightCount;
		protected int scrubUpCount;
		protected int scrubDownCount;
		protected int lastFrameCount;
		/// <summary>
		/// Seconds the first HOLD found in a pass must last before it counts; once one counts,
		/// later holds in the same pass count at once.
		/// </summary>
		private float holdThreshold = 0.2f;

		/// <summary>
		/// Starting at -1 keeps the first pass of UpdateGestureCounts from sending a HOLD input.
		/// </summary>
		private int previousHoldCount = -1;
		protected int touchCountsPerFrame;
		protected int touchCountsThreshhold = 2;
		private float timeOfLastBeat;
		private float timeOfLastTouch;
		private float angularMomentum;
		/// <summary>
		/// Taps since the last beat; Update sets it back to zero right after
		/// ProcessGestureUponBeat.
		/// </summary>
		protected int tapCount;

		protected bool allowGestureTrails = true;
		/// <summary>
		/// Trails follow only fingerIds below this value, that is fingers 0 and 1.
		/// </summary>
		private const int MAX_GESTURE_TRAILS = 2;
		private GestureTrail gestureTrail;

		protected abstract void ProcessGestureUponBeat ();
		protected abstract bool ProcessGestureUponRelease ();
		protected abstract void ProcessGestureUponFrame ();

		protected virtual void SendGestureDebugMessage (Dictionary<int, GestureArgs> g, string s) {
		}

		/// <summary>
		/// Gives one line per tracked finger, or a fixed placeholder when no finger is tracked.
		/// </summary>
		public override string GetDebugMsg()
		{
			if (currentGestures.Count > 0)
			{
				StringBuilder sb = new StringBuilder ();
				sb.Append ("tapCount=" + tapCount);
				foreach(KeyValuePair<int, GestureArgs> kvp in currentGestures)
				{
					sb.Append ("\n");
					sb.Append ("Gesture " + kvp.Key + ": ");
					sb.Append (kvp.Value.screenPosition.ToString () + " " + kvp.Value.Type.ToString () + " dir=" + kvp.Value.Direction.ToString ());
					sb.Append(" tapCount="+kvp.Value.tapCount);
				}
				return sb.ToString ();
			}
			else
			{
				return "Gesture: N/A";
			}
		}

		/// <summary>
		/// Trails are turned off when there is no dance mode config or its id is NONE; otherwise a
		/// GestureTrail component is added here. Subclasses that override Start must call it to
		/// keep this.
		/// </summary>
		protected virtual void Start () {
			Debug.Log ("start inputgesturebase");
			if (debugFlag) {
				Debug.LogWarning ("Screen dpi " + GestureRecognition.DPI);
				Debug.LogWarning ("Gesture controller dots per cm: " + GestureRecognition.DotsPerCentimeter);
			}

			if (GameState.Get.current.danceModeConfig == null || GameState.Get.current.danceModeConfig.id == DanceMode.NONE) {
				allowGestureTrails = false;
			}

			if (allowGestureTrails) {
				gestureTrail = gameObject.AddComponent<GestureTrail> ();
				gestureTrail.maxTouches = MAX_GESTURE_TRAILS;
			}
		}

		/// <summary>
		/// Removes the trail component that Start added, if one was added.
		/// </summary>
		void OnDestroy () {
			Debug.Log ("destroy inputgesturebase");

			if (gestureTrail) {
				Destroy (gestureTrail);
			}
		}

		void Update () {
			int releasedTouches = 0;
			for (int i = 0; i < Input.touchCount; i++) {
				Touch t = Input.GetTouch (i);

				// Debug interim squeal
				if (debugFlag) {
					Debug.Log ("Time=" + Time.time + " dt=" + Time.deltaTime + " Touch " + t.fingerId + ": " + t.phase + " overCollider?= " + UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject () + " pos=" + t.position + " delta=" + t.deltaPosition + " tapCount=" + t.tapCount);
				}

				switch (t.phase) {
					case TouchPhase.Began:
						TouchBegan (t);
						break;
					case TouchPhase.Moved:
						TouchMoved (t);
						break;
					case TouchPhase.Stationary:
						TouchStationary (t);
						break;
					case TouchPhase.Ended:
						TouchEnded (t);
						break;
					case TouchPhase.Canceled:
						TouchCanceled (t);
						break;
				}

				// Set for each touch that is present, so the ten-second check below only runs
				// after a frame with no touches.
				timeOfLastTouch = Time.time;
				if (t.phase == TouchPhase.Ended) {
					releasedTouches++;
				}
			}

			UpdateGestureCounts ();

			// For example, with TimePerBeat 0.5 and the last beat at 10.0, the beat step runs on
			// the first frame after 10.5.
			if (Time.time > timeOfLastBeat + GlobalSystem.Instance.metronome.TimePerBeat)
			{
				ProcessGestureUponBeat ();
				tapCount = 0;
				timeOfLastBeat = Time.time;
			}

			ProcessGestureUponFrame ();

			// The release step runs only when every current touch has phase Ended in this frame.
			// If one of two fingers lifts, its gesture stays in the dictionary with hasEnded set
			// until the last finger lifts on its own.
			if (Input.touchCount > 0 && Input.touchCount == releasedTouches) {
				if (debugFlag) {
					foreach(KeyValuePair<int, GestureArgs> kvp in currentGestures) {
						GestureArgs currentGesture = kvp.Value;
						Debug.Log ("<color=green>RELEASE</color> gesture " + kvp.Key + ", Type=<color=red>" + currentGesture.Type + "</color>, Direction=" + currentGesture.runningAverage + "=<color=yellow>" + currentGesture.Direction + "</color>, Duration=" + (Time.time - currentGesture.startTime) + ", numPoints=" + currentGesture.timedTouches.Count + ", touches/sec=" + (currentGesture.timedTouches.Count / (Time.time - currentGesture.startTime)) + ": startPos=" + currentGesture.startPosition + ", timedDirectionChanges=" + currentGesture.timedDirectionChanges.Count);
					}
				}
				if (!ProcessGestureUponRelease () && debugFlag) {
					Debug.Log("No commands triggered upon release. Why?");
				}
				// Clearing after the release means the next Began starts with an empty set of
				// gestures.
				currentGestures.Clear ();
				GesturesChanged (currentGestures);
			}

			if (debugFlag && Time.time > timeOfLastTouch + 10.0f) {
				Debug.Log ("No touches for 10 seconds; resetting counter");
				timeOfLastTouch = Time.time;
			}
		}

		/// <summary>
		/// A record left for the same fingerId is reused and its lists are reset, so state from the
		/// earlier stroke does not leak into the new one.
		/// </summary>
		private void TouchBegan (Touch t) {
			GestureArgs currentGesture;
			if (!currentGestures.TryGetValue (t.fingerId, out currentGesture)) {
				currentGesture = new GestureArgs ();
				currentGestures.Add (t.fingerId, currentGesture);
			}

			currentGesture.hasEnded = false;
			currentGesture.timedTouches.Clear ();
			currentGesture.timedDeltas.Clear ();
			currentGesture.runningAverage = Vector2.zero;
			currentGesture.timedTouches.Add (t.position);
			currentGesture.Type = GestureRecognition.Type.NULL;
			currentGesture.Direction = GestureRecognition.Direction.NEUTRAL;
			currentGesture.startTime = Time.time;
			// The finger counts as LEFT when its viewport x is below 0.5, so the screen is split
			// down the middle.
			currentGesture.screenPosition = (Camera.main.ScreenToViewportPoint (t.position).x < 0.5f ? GestureRecognition.ScreenPosition.LEFT : GestureRecognition.ScreenPosition.RIGHT);
			angularMomentum = 0f;

			GesturesChanged (currentGestures);
		}

		/// <summary>
		/// A canceled finger is dropped without a release step, so it never reaches
		/// ProcessGestureUponRelease.
		/// </summary>
		private void TouchCanceled (Touch t) {
			GestureArgs currentGesture;
			if (!currentGestures.TryGetValue (t.fingerId, out currentGesture)) {
				return;
			}
			currentGestures.Remove (t.fingerId);

			GesturesChanged (currentGestures);
		}

		private void TouchEnded (Touch t) {
			GestureArgs currentGesture;
			if (!currentGestures.TryGetValue (t.fingerId, out currentGesture)) {
				return;
			}

			if (currentGesture.timedDeltas.Count > 0) {
				// Incremental mean of all deltas. For example, an average of (2,0) over 3 deltas
				// plus a new delta of (6,0) gives (2*3+6)/4 = (3,0).
				currentGesture.runningAverage = (currentGesture.runningAverage * currentGesture.timedDeltas.Count + t.deltaPosition) / (currentGesture.timedDeltas.Count + 1);
			} else {
				currentGesture.runningAverage = t.deltaPosition;
			}
			currentGesture.timedTouches.Add (t.position);
			currentGesture.timedDeltas.Add (t.deltaPosition);
			currentGesture.hasEnded = true;

			// hasEnded is already true here, so a stroke above the scrub threshold is marked FLICK
			// and not SCRUB.
			UpdateDirection (t, currentGesture);
			// A hold whose end point is within 0.5 cm of startPosition becomes a TAP and adds to
			// the per-beat tapCount.
			if (currentGesture.Type == GestureRecognition.Type.HOLD) {
				float endDeltaCm = (t.position - currentGesture.startPosition).magnitude / GestureRecognition.DotsPerCentimeter;
				if (debugFlag) {
					Debug.Log ("Delta=" + endDeltaCm + " start=" + currentGesture.startPosition + " end=" + t.position);
				}
				if (endDeltaCm < 0.5f) {
					tapCount++;
					currentGesture.Type = GestureRecognition.Type.TAP;
				}
			}

			if (allowGestureTrails && t.fingerId < MAX_GESTURE_TRAILS) {
				if (currentGesture.Type != GestureRecognition.Type.TAP) {
					if (debugFlag)
					{
						Debug.Log("Gesture Type="+currentGesture.Type);
					}

					gestureTrail.MoveWithTouch (t, t.fingerId);
				} else {
					gestureTrail.Tap (t);
				}
			}

			GesturesChanged (currentGestures);
		}

		/// <summary>
		/// Any stationary frame turns the gesture into a HOLD, even after a scrub. startTime is
		/// kept, so hold time counts from when the touch began.
		/// </summary>
		private void TouchStationary (Touch t) {
			GestureArgs currentGesture;
			if (!currentGestures.TryGetValue (t.fingerId, out currentGesture)) {
				return;
			}

			currentGesture.Type = GestureRecognition.Type.HOLD;
			currentGesture.Direction = GestureRecognition.Direction.NEUTRAL;

			angularMomentum = 0f;

			GesturesChanged (currentGestures);
		}

		private void TouchMoved (Touch t) {
			GestureArgs currentGesture;
			if (!currentGestures.TryGetValue (t.fingerId, out currentGesture)) {
				return;
			}

			if (currentGesture.timedDeltas.Count > 0) {
				currentGesture.runningAverage = (currentGesture.runningAverage * currentGesture.timedDeltas.Count + t.deltaPosition) / (currentGesture.timedDeltas.Count + 1);
			} else {
				currentGesture.runningAverage = t.deltaPosition;
			}
			currentGesture.timedTouches.Add (t.position);
			currentGesture.timedDeltas.Add (t.deltaPosition);

			// Move a Ribbon trail
			if (allowGestureTrails && t.fingerId < MAX_GESTURE_TRAILS) {
				gestureTrail.MoveWithTouch (t, t.fingerId);
			}

			UpdateDirection (t, currentGesture);

			GesturesChanged (currentGestures);
		}

		/// <summary>
		/// Ended gestures are skipped, so a lifted finger waiting for the release step adds to no
		/// count.
		/// </summary>
		private void UpdateGestureCounts () {
			holdCount = 0;
			scrubCount = 0;
			scrubLeftCount = 0;
			scrubRightCount = 0;
			scrubUpCount = 0;
			scrubDownCount = 0;
			foreach (KeyValuePair<int, GestureArgs> kvp in currentGestures) {
				if (kvp.Value.hasEnded) {
					continue;
				}

				if (kvp.Value.Type == GestureRecognition.Type.HOLD) {
					if (holdCount > 0) {
						holdCount++;
					} else if (Time.time > kvp.Value.startTime + holdThreshold) {
						holdCount++;
					}
				} else if (kvp.Value.Type == GestureRecognition.Type.SCRUB) {
					scrubCount++;

					if (kvp.Value.Direction == GestureRecognition.Direction.LEFT) {
						scrubLeftCount++;
					} else if (kvp.Value.Direction == GestureRecognition.Direction.RIGHT) {
						scrubRightCount++;
					} else if (kvp.Value.Direction == GestureRecognition.Direction.UP) {
						scrubUpCount++;
					} else if (kvp.Value.Direction == GestureRecognition.Direction.DOWN) {
						scrubDownCount++;
					}
                }
			}

			// A HOLD input is sent only when the count changes, with the count in x. For example,
			// counts of 0, 1, 1, 2, 0 over five frames send 1, 2 and 0.
			if (holdCount != previousHoldCount && previousHoldCount >= 0) {
				// Only log a hold event when the number of touches changes
				previousHoldCount = holdCount;
				this.OnInput (ControlType.HOLD, new Vector2 (holdCount, 0.0f));
			} else {
				previousHoldCount = holdCount;
			}
		}

		/// <summary>
		/// Classifies the gesture from the recent deltas. In two-directional mode it also builds up
		/// turning in the shared angularMomentum to detect circles.
		/// </summary>
		private void UpdateDirection (Touch t, GestureArgs gesture) {
			Vector2 lastScrub = Vector2.zero;
			float scrubSegmentDelta = 0.0f;

			// Takes the slice of timedDeltas that FindElementsLaterThan returns for the cutoff
			// Time.time minus scrubResetTime.
			IList<Vector2> delayedSlice = gesture.timedDeltas.FindElementsLaterThan (Time.time - scrubResetTime);
			for (int i = 0; i < delayedSlice.Count; i++) {
				lastScrub += delayedSlice [i];
				if (i > 0)
				{
					// Adds the angle between each pair of neighbouring deltas, divided by the
					// slice count rather than the number of pairs. For example, angles 0.1 and 0.2
					// over three deltas give 0.3/3 = 0.1.
					scrubSegmentDelta += GestureRecognition.AngleBetweenVectors (delayedSlice [i - 1], delayedSlice [i]) / delayedSlice.Count;
				}
			}

			// Compares lengths in pixels. At 40 dots per cm, a threshold of 0.5 cm means the
			// summed motion must exceed 20 pixels.
			if (lastScrub.magnitude > scrubThresholdDistance * GestureRecognition.DotsPerCentimeter) {
				gesture.aboveScrubThreshold = true;
				if (gesture.hasEnded) {
					gesture.Type = GestureRecognition.Type.FLICK;
				} else {
					gesture.Type = GestureRecognition.Type.SCRUB;
				}

				if (directionMode == GestureRecognition.GestureDirectionMode.FOUR_DIRECTIONAL) {
					gesture.Direction = GestureRecognition.GetDirection (lastScrub, 4);
				} else if (directionMode == GestureRecognition.GestureDirectionMode.EIGHT_DIRECTIONAL) {
					gesture.Direction = GestureRecognition.GetDirection (lastScrub, 8);
				} else if (directionMode == GestureRecognition.GestureDirectionMode.TWO_DIRECTIONAL) {
					// Turning smaller than angularDeltaThreshold is ignored. A change of sign
					// wipes the built-up momentum before the new turning is added.
					if (Mathf.Abs (scrubSegmentDelta) > angularDeltaThreshold) {
						if (Mathf.Sign (scrubSegmentDelta) != Mathf.Sign (angularMomentum)) {
							angularMomentum = 0f;
						}
						angularMomentum += scrubSegmentDelta;
					}

					// Positive momentum means clockwise. Below the threshold, the direction falls
					// back to one of four directions.
					if (Mathf.Abs (angularMomentum) > angularMomentumThreshold) {
						gesture.Direction = angularMomentum > 0f ? GestureRecognition.Direction.CIRCULAR_CLOCKWISE : GestureRecognition.Direction.CIRCULAR_COUNTER;
					} else {
						gesture.Direction = GestureRecognition.GetDirection (lastScrub, 4);
					}
				}

				// A direction is recorded only when it differs from the newest entry, so the list
				// keeps changes rather than every frame.
				if (gesture.timedDirectionChanges.Count == 0 || gesture.Direction != gesture.timedDirectionChanges.Newest ()) {
					gesture.timedDirectionChanges.Add (gesture.Direction);
				}
			} else {
				// A scrub that slows below the threshold turns back into a HOLD. Restarting
				// startTime stops the earlier moving time from counting toward the hold threshold.
				gesture.aboveScrubThreshold = false;
				if (gesture.Type == GestureRecognition.Type.SCRUB) {
					if (debugFlag) {
						Debug.Log ("was a scrub but converting to a HOLD now because latestMovement " + lastScrub.magnitude + " < thresh of " + (scrubThresholdDistance * GestureRecognition.DotsPerCentimeter));
					}
					gesture.Type = GestureRecognition.Type.HOLD;
					gesture.Direction = GestureRecognition.Direction.NEUTRAL;
					gesture.startTime = Time.time;	// since it moved, don't let this accumulate and trigger a squash
				}
			}

			if (debugFlag) {
				Debug.Log ("gesture[" + t.fingerId + "] dirVec=" + gesture.runningAverage + ", latestMovement=" + lastScrub + ", angularDelta=<color=red>" + scrubSegmentDelta + "</color>, momentum=" + angularMomentum + ", thresh=" + angularMomentumThreshold + ", DIR=" + gesture.Direction.ToString ());
			}
		}
	}
}
