/*
 * Turns one player's gamepad buttons and left stick into game commands. Button and stick events
 * from GamepadInput fill two timestamped buffers and a set of pressed-button flags. Update, which
 * relies on Start having read the beat length, resolves them in a fixed order: input cooldown,
 * button-plus-direction freezes, stick rotation and direction sampling, shoulder holds, and
 * finally matching recent presses against the scheme's ButtonPattern table. The presses are split
 * into half-beat slots for that matching. Active freeze, rotation and hold states each stop the
 * later stages for that frame, and a scheme change reloads the table and timing.
 */
using System.Collections.Generic;
using Galrarex;
using UnityEngine;

namespace com.galrarex {
	public class InputGamepad : InputBase {

		/// <summary>
		/// Raised with true when buffered input matches an entry in combos. Raised with false once
		/// for each new unmatched full pattern, or when a cooldown discards the buffer. The empty
		/// default delegate lets it be raised with no subscribers.
		/// </summary>
		public static event System.Action<bool> OnPattern = delegate(bool b) {};

		/// <summary>
		/// Maps a slot-bitmask pattern to the command it triggers. It is rebuilt from the scheme
		/// config in Start and on every scheme change, and looked up with ContainsKey, so
		/// ButtonPattern equality decides what matches.
		/// </summary>
		public Dictionary<ButtonPattern, ControlType> combos; 
		/// <summary>
		/// Direction the stick currently points, taken from sample averages. It is sent only on
		/// stick release or after an explicit hold, and several freeze and rotation rules clear it.
		/// </summary>
		PressedButton directionDetected;
		/// <summary>
		/// Set once a rotation or a held explicit direction has already been sent, so the next
		/// neutral stick does not send the direction a second time.
		/// </summary>
		bool directionRegistered = false;

		float lastCheckedRotation = 0f;
		float lastDirectionRegisteredTime = 0f;

		float directionRegisteredDelay = 0.5f; // Freeze move has down + letter, wait a bit.
		float rotationExitDelay = 0.5f; // Retain rotation move before moving to directions if the input stopped before a direction was detected.
		/// <summary>
		/// Stick samples are evaluated at most this often, and only samples inside this last window
		/// count, so each check sees about 0.04 s of motion.
		/// </summary>
		float analogDirectionCheckPeriod = 0.04f;
		/// <summary>
		/// Turn needed, summed across checks, to report a rotation: half a circle.
		/// </summary>
		float circleAngleThresholdDeg = 180f;
		/// <summary>
		/// Smallest per-check turn that counts toward a rotation; smaller wobble is treated as a
		/// steady direction.
		/// </summary>
		float deltaAngleThresholdDeg = 0.4f;
		/// <summary>
		/// With explicit directions, a direction held this long is sent without waiting for the
		/// stick to return to neutral.
		/// </summary>
		float directionHoldThreshold = 0.5f;

		float totalAngle = 0f;
		/// <summary>
		/// Beat-derived windows filled by CalculateTimeRanges; inputCooldownTime equals one full
		/// pattern range.
		/// </summary>
		float timePerRange, timePerBeat, timePerBeatSegment, timePerRangeWithOffset, inputCooldownStart, inputCooldownTime;
		bool fullPattern, inputCooldown;
		/// <summary>
		/// The pattern window holds segments * beatRange slots with one bit each; segments is never
		/// reassigned, so each beat splits in two.
		/// </summary>
		int segments = 2, beatRange = 2;
		/// <summary>
		/// Quiet time after the last button state change before freezes and holds are re-evaluated
		/// in Update.
		/// </summary>
		float holdThreshold = 0.25f;
		float holdProcessDelay = 0.08f;
		/// <summary>
		/// A released freeze stays active this long after its last change before the return command
		/// is sent.
		/// </summary>
		float freezeExitDelay = 0.65f;
		/// <summary>
		/// A neutral stick within this time of a freeze change is not taken as a direction exit.
		/// </summary>
		float freezeDirectExitDelay = 0.25f;
		/// <summary>
		/// An up or down direction detected within this time after a rotation stopped is dropped on
		/// release.
		/// </summary>
		float powerExitDelayAfterRotation = 0.05f;
		/// <summary>
		/// Last unmatched full pattern reported, so OnPattern(false) fires once per distinct
		/// pattern rather than every frame.
		/// </summary>
		ButtonPattern lastPattern;
		/// <summary>
		/// Last full button bitmask. Repeated states are ignored, and freeze detection reads
		/// directions from it.
		/// </summary>
		PressedButton lastPressedState;

		bool clutchPowerEnabled = false;

		bool holdFreezesEnabled = false;
		bool explicitDirections = false;
		bool xyHolds = false;

		bool performingHold;
		int previousHoldCount;
		/// <summary>
		/// Per-button flags decoded from the latest state; hold_pressed merges the face buttons
		/// according to xyHolds.
		/// </summary>
		bool l_pressed, r_pressed, zl_pressed, zr_pressed, x_pressed, y_pressed, a_pressed, b_pressed, hold_pressed;
		float lastButtonStateChangeTime;
		int holdCount;
		float lastHoldProcessed;
		float lastFreezeInputTime;

		bool performingFreeze = false;
		bool performingFreezeHop;
		// Freeze directions
		bool freeze_held;
		/// <summary>
		/// Edge flags for each direction-plus-face pair, so a freeze command fires once per press
		/// and not on every frame it is held.
		/// </summary>
		bool freeze_up_held = false;
		bool freeze_down_held = false;
		bool freeze_left_held = false;
		bool freeze_right_held = false;

		/// <summary>
		/// Rotation state: set when a half circle is detected, stopped when the stick goes neutral,
		/// and cleared rotationExitDelay later by Update.
		/// </summary>
		bool performingRotationMove;
		bool rotationInputStopped;
		float lastRotationStoppedTime;
		PressedButton lastCircleDetected;


		/// <summary>
		/// Timestamped button and derived-direction inputs used for pattern matching, and raw stick
		/// samples used for rotation and direction detection.
		/// </summary>
		TimedSequence<PressedButton> timedInput = new TimedSequence<PressedButton>();
		TimedSequence<Vector2> timedAnalogInput = new TimedSequence<Vector2>();

		/// <summary>
		/// The subscriptions must mirror OnDisable exactly, or a disabled component would keep
		/// receiving gamepad events.
		/// </summary>
		void OnEnable() {
			previousHoldCount = 0;
			ControlSchemeChooser.OnControlSchemeChanged += OnControlSchemeChanged;
			GamepadInput.OnGamepadButtonPressed += OnGamepadButtonDown;
			GamepadInput.OnGamepadButtonStateChange += OnGamepadButtonStateChange;
			GamepadInput.OnAnalogStickStateChange += OnAnalogStickChange;
		}

		void OnDisable() {
			ControlSchemeChooser.OnControlSchemeChanged -= OnControlSchemeChanged;
			GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonDown;
			GamepadInput.OnGamepadButtonStateChange -= OnGamepadButtonStateChange;
			GamepadInput.OnAnalogStickStateChange -= OnAnalogStickChange;
		}

		/// <summary>
		/// Uses the timePerBeat read in Start; unlike Start, it does not reread the metronome.
		/// </summary>
		void OnControlSchemeChanged() {
			var cfg = GameData.Get.buttonPatternConfig;
			combos = cfg.GetDictionary();
			beatRange = cfg.beatRange;
			holdFreezesEnabled = cfg.holdFreezes;
			clutchPowerEnabled = cfg.clutchPower;
			explicitDirections = cfg.explicitDirections;
			xyHolds = cfg.XYHolds;
			CalculateTimeRanges();
		}

		void Start() {
			var cfg = GameData.Get.buttonPatternConfig;
			combos = cfg.GetDictionary();
			beatRange = cfg.beatRange;
			holdFreezesEnabled = cfg.holdFreezes;
			clutchPowerEnabled = cfg.clutchPower;
			explicitDirections = cfg.explicitDirections;
			xyHolds = cfg.XYHolds;
			timePerBeat = GlobalSystem.Instance.metronome.TimePerBeat;
			CalculateTimeRanges();
		}

		/// <summary>
		/// Example with beatRange 2 and a 0.5 s beat: range 1.0 s, slot 0.25 s, offset window 1.125
		/// s, and a cooldown of 1.0 s.
		/// </summary>
		void CalculateTimeRanges() {
			timePerRange = beatRange * timePerBeat;
			timePerBeatSegment = timePerBeat / segments;
			timePerRangeWithOffset = timePerRange + timePerBeatSegment / 2f;
			inputCooldownTime = timePerRange;
		}

		void OnGamepadButtonDown(PressedButton button, int cid) {
			// Accepts this component's own controller; player 0 also accepts controller 1.
			if (playerId != cid) {
				if (!((playerId == 0 && cid == 1))) {
					return;
				}
			}

			// Presses during a cooldown are dropped entirely, not buffered.
			if (inputCooldown)
				return;

			// Do not register these as patterns.
			if (((button & PressedButton.Up) != PressedButton.None)  || 
				((button & PressedButton.Down) != PressedButton.None) || 
				((button & PressedButton.Left) != PressedButton.None) || 
				((button & PressedButton.Right) != PressedButton.None)) {
				// Directions reach timedInput only from the stick release path in
				// OnAnalogStickChange.
				return;
			}
			// Buffered for CreateInputPattern and reported as accepted at once, before any pattern
			// is known.
			timedInput.Add(button);
			SendAcceptedInput(button);
		}

		void OnGamepadButtonStateChange(PressedButton buttons, int cid) {
			// Same controller filter as OnGamepadButtonDown.
			if (playerId != cid) {
				if (!((playerId == 0 && cid == 1))) {
					return;
				}
			}

			// Identical states are ignored, so the flags, taunt and shield logic run once per real
			// change.
			if (buttons == lastPressedState) {
				return;
			}

			lastPressedState = buttons;

			r_pressed = (buttons & PressedButton.R) != PressedButton.None;
			l_pressed = (buttons & PressedButton.L) != PressedButton.None;
			zr_pressed = (buttons & PressedButton.ZR) != PressedButton.None;
			zl_pressed = (buttons & PressedButton.ZL) != PressedButton.None;
			x_pressed = (buttons & PressedButton.X) != PressedButton.None;
			y_pressed = (buttons & PressedButton.Y) != PressedButton.None;
			a_pressed = (buttons & PressedButton.A) != PressedButton.None;
			b_pressed = (buttons & PressedButton.B) != PressedButton.None;
			// With xyHolds off, any of A, B, X or Y sets hold_pressed. With it on, only A or B do,
			// because X and Y are then counted separately in DetectHoldInput.
			hold_pressed = (!a_pressed && !b_pressed && (xyHolds || (buttons & PressedButton.X) == PressedButton.None)) ? (!xyHolds && (buttons & PressedButton.Y) != PressedButton.None) : true;

			// Restarts the holdThreshold quiet period that gates freeze processing and the forced
			// hold recheck in Update.
			lastButtonStateChangeTime = Time.time;

			// if holds are only expected on X/Y and freezes are in effect, than we should think of X/Y presses as being direction commands. 
			// otherwise we park a freeze.
			if ((!performingFreeze && performingHold) || r_pressed || l_pressed || zr_pressed || zl_pressed || (xyHolds && (x_pressed || y_pressed))) {
				// Hold counts are recomputed here at once; the HOLD command itself is sent later
				// by ProcessHold.
				DetectHoldInput();
			}

			ProcessTaunt();

			// Both a left shoulder (L or ZL) and a right shoulder (R or ZR) must be held.
			if ((l_pressed || zl_pressed) && (r_pressed || zr_pressed)) {
				OnShieldCommand();
			}
		}

		/// <summary>
		/// Needs a shoulder button held. Face buttons are checked in the order A, B, Y, X, so A
		/// plus B gives TAUNT, and a shoulder with no face button sends IDLE on each state change.
		/// </summary>
		void ProcessTaunt() {
			if ((r_pressed || l_pressed || zl_pressed || zr_pressed)) {
				if (a_pressed) {
					OnTauntCommand(ControlType.TAUNT);
				}
				else if (b_pressed) {
					OnTauntCommand(ControlType.READY);
				}
				else if (y_pressed) {
					OnTauntCommand(ControlType.WHAT);
				}
				else if (x_pressed) {
					OnTauntCommand(ControlType.STANCE);
				}
				else {
					OnTauntCommand(ControlType.IDLE);
				}
			}
		}

		/// <summary>
		/// Counts held hold sources and clamps the result to 0, 1 or 2. For example, R and ZR held
		/// gives a count of 2 and holdCount 2, the same as three sources. hold_pressed counts the
		/// face buttons once, so A and B together add only 1.
		/// </summary>
		void DetectHoldInput() {
			int count = 0;

			if (hold_pressed)
				count++;
			if (r_pressed)
				count++;
			if (l_pressed)
				count++;
			if (zr_pressed)
				count++;
			if (zl_pressed)
				count++;
			if (xyHolds){
				if (x_pressed)
					count++;
				if (y_pressed)
					count++;
			}

			if (count == 1) {
				holdCount = 1;
			} else if (count > 1) {
				holdCount = 2;
			} else {
				holdCount = 0;
			}
		}

		/// <summary>
		/// Sends HOLD only when the clamped count changes, with the count in the vector's x.
		/// performingHold then makes Update discard the pattern buffer.
		/// </summary>
		void ProcessHold() {
			lastHoldProcessed = Time.time;
			if (holdCount != previousHoldCount) {
				performingHold = holdCount > 0;
				previousHoldCount = holdCount;
				OnInput(ControlType.HOLD,
					new Vector2((float) holdCount, 0f));
			}
		}

		/// <summary>
		/// Each direction, from the d-pad or the left stick, pairs with one face button: Up with X,
		/// Down with B, Left with Y, Right with A. Each pair sends its command once per press.
		/// </summary>
		void ProcessFreezeInput() {
			PressedButton pb = lastPressedState;
			if ( (pb & PressedButton.Up) != PressedButton.None || (pb & PressedButton.StickLUp) != PressedButton.None) { // Up Arrow
				if ((pb & PressedButton.X) != PressedButton.None) {
					if (!freeze_up_held) {
						freeze_up_held = true;
						OnDirectCommand(ControlType.UP2);
					}
				} else {
					freeze_up_held = false;
				}
			} else {
				freeze_up_held = false;
			}

			if ((pb & PressedButton.Down) != PressedButton.None || (pb & PressedButton.StickLDown) != PressedButton.None) { // Down Arrow
				if ((pb & PressedButton.B) != PressedButton.None) {
					if (!freeze_down_held) {
						freeze_down_held = true;
						OnDirectCommand(ControlType.DOWN2);
					}
				} else {
					freeze_down_held = false;
				}
			} else {
				freeze_down_held = false;
			}

			if ((pb & PressedButton.Left) != PressedButton.None || (pb & PressedButton.StickLLeft) != PressedButton.None) { // Left Arrow
				if ((pb & PressedButton.Y) != PressedButton.None) {
					if (!freeze_left_held) {
						freeze_left_held = true;
						OnDirectCommand(ControlType.LEFT2);
					}
				} else {
					freeze_left_held = false;
				}
			} else {
				freeze_left_held = false;
			}

			if ((pb & PressedButton.Right) != PressedButton.None || (pb & PressedButton.StickLRight) != PressedButton.None) { // Right Arrow
				if ((pb & PressedButton.A) != PressedButton.None) {
					if (!freeze_right_held) {
						freeze_right_held = true;
						OnDirectCommand(ControlType.RIGHT2);
					}
				} else {
					freeze_right_held = false;
				}
			} else {
				freeze_right_held = false; 
			}

			// freeze_held is true while any pair is held; its transitions are timed for the exit
			// delay.
			var freeze_change = freeze_down_held || freeze_left_held || freeze_right_held || freeze_up_held;

			if (freeze_change != freeze_held) {
				Debug.LogFormat( "Freeze input changed: {0} time {1}", freeze_change, Time.time);
				lastFreezeInputTime = Time.time;
				freeze_held = freeze_change;
				// doesn't count as a direction - might show up on a delay.
				if (!freeze_held) {
					directionDetected = PressedButton.None;
					timedAnalogInput.Clear();
				}
			}

			// performingFreeze outlasts freeze_held: it stays set after release until
			// freezeExitDelay has passed since the last change.
			if (freeze_held) {
				performingFreeze = true;
			} else if (performingFreeze) {
				// Once the exit delay has passed since the last freeze input,
				// release the freeze.
				if (Time.time > (lastFreezeInputTime + freezeExitDelay)) {
					Debug.LogFormat( "Send freeze return command. direction {0} time {1}", directionDetected, Time.time);
					// Resetting both times delays the quiet-period freeze check and ProcessHold
					// after the exit.
					lastButtonStateChangeTime = Time.time;
					lastHoldProcessed = Time.time;
					// Only an up or down direction seen since release picks the exit flick;
					// anything else exits upward.
					if (directionDetected == PressedButton.Up || directionDetected == PressedButton.Down) {
						SendExplicitDirectionCommand( directionDetected );
					} else {
						OnInput( ControlType.FLICK, Vector2.up );
					}
					performingFreeze = false;
					directionDetected = PressedButton.None;
					timedAnalogInput.Clear();
				}
			}

			// Hop process while in a freeze.
			if (performingFreeze && (l_pressed || zl_pressed) && (r_pressed || zr_pressed)) {
				// performingFreezeHop makes the hop send PRIMARY once per press of the two
				// shoulder sides.
				if (!performingFreezeHop){
					performingFreezeHop = true;
					OnInput( ControlType.PRIMARY, Vector2.zero);
				}
			} 
			else {
				performingFreezeHop = false;
			}
		}

		void OnAnalogStickChange(Vector2 state, int cid) {
			if (playerId != cid) {
				if (!((playerId == 0 && cid == 1))) {
					return;
				}
			}

			// Neutralized analog input can interrupt engagement in the move.
			if (state == Vector2.zero) {
				// A direction already sent by a rotation or an explicit hold is dropped here, so
				// release does not send it twice.
				if (directionRegistered) {
					Debug.Log("Neutral joystick, direction already registered.");
					directionRegistered = false;
					directionDetected = PressedButton.None;
				}

				// Marks when rotation input stopped; Update ends the rotation rotationExitDelay
				// after this.
				if (performingRotationMove && !rotationInputStopped) {
					rotationInputStopped = true;
					lastRotationStoppedTime = Time.time;
					lastDirectionRegisteredTime = Time.time;
				}

				// if we've done a circular motion before going into a freeze, this can be erroneously detected as an interrupt for the freeze.
				if ((lastRotationStoppedTime > Time.time - powerExitDelayAfterRotation) && (directionDetected == PressedButton.Up || directionDetected == PressedButton.Down)) {
					Debug.Log( "Throw away direction because rotation delay.");
					directionDetected = PressedButton.None;
				} else if (performingFreeze) {
					if (freeze_held || (lastFreezeInputTime > (Time.time - freezeDirectExitDelay)) ||  directionDetected == PressedButton.Left || directionDetected == PressedButton.Right) {
						// If they held the appropriate direction buttons, discount this is a direction return
						Debug.LogFormat("Throw out exit if freeze input hasn't processed yet {0} or direction {1}", freeze_held, directionDetected);
						directionDetected = PressedButton.None;
					}
				}

				// Any direction that survives is committed on release: as a flick with explicit
				// directions, as FLIP for Up, and always into timedInput for pattern matching.
				if (directionDetected != PressedButton.None) {
					lastDirectionRegisteredTime = Time.time;

					if (explicitDirections) {
						SendExplicitDirectionCommand(directionDetected);
					}
					if (directionDetected == PressedButton.Up) {
						OnDirectCommand(ControlType.FLIP);
					}

					timedInput.Add(directionDetected);
					SendAcceptedInput(directionDetected);
					directionDetected = PressedButton.None;
					// Resets all rotation and freeze progress so the next stick motion starts
					// fresh.
					totalAngle = 0;
					timedAnalogInput.Clear();
					performingRotationMove = false;
					performingFreeze = false;
				}
			} else if (state != Vector2.zero) {
				// Only non-zero samples are stored, so every sample normalizes to unit length.
				timedAnalogInput.Add(state);
			}
		}

		/// <summary>
		/// Reads the samples from the last period and decides between a turn and a steady
		/// direction. Example: samples (1,0) then (0.9,0.44) give a turn of about 26 degrees with a
		/// positive cross product. Seven such checks in a row push totalAngle past 180 and report
		/// Clockwise.
		/// </summary>
		void ProcessAnalogDirection(float period) {
			List<Vector2> elements = timedAnalogInput.FindElementsLaterThan(Time.time - period);

			// One sample or none in the window means the stick stopped moving, so rotation
			// progress is dropped. The samples already read are still evaluated below.
			if (timedAnalogInput.Count > 0 && elements.Count <= 1) {
				timedAnalogInput.Clear();
				totalAngle = 0f;
			}

			float totalAngleDelta = 0f;
			float totalCross = 0f;
			float avgVectorX = 0f;
			float avgVectorY = 0f;

			for (int i = 0; i < elements.Count; i++) {
				// Normalizing makes the summed samples a direction average that ignores how far
				// the stick is pushed.
				Vector2 current = elements[i].normalized;

				avgVectorX += current.x;
				avgVectorY += current.y;

				if (i > 0) {
					Vector2 last = elements[i - 1].normalized;

					// accumulate the turn direction.
					totalCross += Vector3.Cross(last, current).z;
					// convert the array of vectors to their angles in degrees
					float cosAngle = Mathf.Min(1f, Vector2.Dot(last, current) / (last.magnitude * current.magnitude));
					// The cosine was capped at 1 so Acos does not give NaN when rounding pushes
					// the dot product of two unit vectors slightly above 1.
					float angleDelta = Mathf.Rad2Deg * Mathf.Acos(cosAngle);

					totalAngleDelta += angleDelta;
				}
			}
			
			// angle delta more than 80:
			// anatomically improbable direction change. Blow it all away
			if (totalAngleDelta > 80f) {
				timedAnalogInput.Clear();
				totalAngle = 0f;
				// Clearing this lets the next neutral stick send whatever direction is detected.
				directionRegistered = false;
			}
				
			// if the delta is in the acceptable range and there has been a direction change
			if (totalAngleDelta > deltaAngleThresholdDeg && totalAngleDelta < 80f && totalCross != 0) {
				// check if the total cross product / number of samples predicts up or down on the z axis.
				float downOrUp = totalCross / Mathf.Max(1, elements.Count);
				// Only checks inside the accepted range add to totalAngle; the rest fall to the
				// direction branch below.
				totalAngle += totalAngleDelta;

				if (totalAngle > circleAngleThresholdDeg) {
					// A positive average cross product maps to Clockwise.
					PressedButton rotationPressed = (downOrUp > 0) ? PressedButton.Clockwise : PressedButton.CounterClockwise;
					// With clutch power, a turn sends GRAB or SHIELD directly, in their _P forms
					// while a shoulder is held, and skips the pattern timeline.
					if (clutchPowerEnabled) {
						if (l_pressed | r_pressed | zl_pressed | zr_pressed) {
							OnDirectCommand((downOrUp > 0) ? ControlType.GRAB_P : ControlType.SHIELD_P);
						} else {
							OnDirectCommand((downOrUp > 0) ? ControlType.GRAB : ControlType.SHIELD);
						}
						performingFreeze = false;
					} else {
						timedInput.Add(rotationPressed);
						// The rotation move clears the timeline every frame, so a turn is matched
						// against the scheme's patterns at once, as a pattern of its own.
						ButtonPattern turn = (downOrUp > 0) ? new ButtonPattern { Clockwise = 1 } : new ButtonPattern { CounterClockwise = 1 };
						if (combos.ContainsKey(turn)) {
							OnPattern(true);
							SendInput(combos[turn]);
						}
					}

					// After this, the turn is reported, the buffers reset and directionRegistered
					// is set, so releasing the stick does not also send a direction.
					SendAcceptedInput(rotationPressed);

					timedAnalogInput.Clear();
					totalAngle = 0f;
					directionRegistered = true;
					lastDirectionRegisteredTime = Time.time;
					performingRotationMove = true;
					rotationInputStopped = false;
				}
			} else {
				// other processing in freezes handles directional input.
				if (freeze_held)
					return; 
				// This may be confusing, but if the available vectors were evaluated within this period, then nothing else happened for this time delta
				int vectorCount = elements.Count;
				// The averaged samples pick the dominant axis, and equal magnitudes pick nothing.
				// Example: (1,0.2) and (1,0.1) normalize and average to about (0.99,0.15), giving
				// Right.
				if (vectorCount > 0) {
					float avgVectorXX = avgVectorX / vectorCount;
					float avgVectorYY = avgVectorY / vectorCount;

					float avgVectorXXAbs = Mathf.Abs(avgVectorXX);
					float avgVectorYYAbs = Mathf.Abs(avgVectorYY);

					PressedButton newDirection = PressedButton.None;

					if (avgVectorXX > 0 && avgVectorXXAbs > avgVectorYYAbs) {
						newDirection = PressedButton.Right;
					} else if (avgVectorXX < 0 && avgVectorXXAbs > avgVectorYYAbs) {
						newDirection = PressedButton.Left;
					} else if (avgVectorYY > 0 && avgVectorXXAbs < avgVectorYYAbs) {
						newDirection = PressedButton.Up;
					} else if (avgVectorYY < 0 && avgVectorXXAbs < avgVectorYYAbs) {
						newDirection = PressedButton.Down;
					}
					if (newDirection != PressedButton.None) {
						// The hold timer restarts only when the direction changes, so a steady
						// direction keeps aging toward directionHoldThreshold.
						if (newDirection != directionDetected) {
							lastDirectionRegisteredTime = Time.time;
							directionDetected = newDirection;
						}

						// Do this if they continue to hold up to delay the input for a freeze. It's a trigger switch.
						if (explicitDirections && Time.time > lastDirectionRegisteredTime + directionHoldThreshold) {
							// A held direction right after a rotation only ends that rotation;
							// during a freeze, a held left or right is dropped.
							if (performingRotationMove && !rotationInputStopped) {
								rotationInputStopped = true;
								directionDetected = PressedButton.None;
							}
							
							if (performingFreeze) {
								if (directionDetected == PressedButton.Left || directionDetected == PressedButton.Right) {
									directionDetected = PressedButton.None;
								}
							}

							if (directionDetected != PressedButton.None) {
								Debug.LogWarning("Send direction command " + directionDetected.ToString() + " " + Time.time);
								SendExplicitDirectionCommand(directionDetected);
								SendAcceptedInput(directionDetected);
								rotationInputStopped = false;
								performingRotationMove = false;
								performingFreeze = false;
							}
							// Whether sent or dropped, the direction is marked registered so the
							// coming release does not resend it.
							directionDetected = PressedButton.None;
							directionRegistered = true;
							lastDirectionRegisteredTime = Time.time;
							timedAnalogInput.Clear();
							totalAngle = 0f;
						}
					}
				}
			}
		}

		/// <summary>
		/// Only the four cardinal directions send a flick; any other value sends nothing.
		/// </summary>
		void SendExplicitDirectionCommand(PressedButton direction) {
			if(direction == PressedButton.Right) {
				OnInput(ControlType.FLICK, Vector2.right);
			} 
			if (direction == PressedButton.Left) {
				OnInput(ControlType.FLICK, Vector2.left);
			}
			if (direction == PressedButton.Up) {
				OnInput(ControlType.FLICK, Vector2.up);
			}
			if (direction == PressedButton.Down) {
				OnInput(ControlType.FLICK, Vector2.down);
			}
		}		
		/// <summary>
		/// The order of stages matters: each early return blocks every later stage for that frame.
		/// </summary>
		void Update () {
			// A cooldown blocks all processing, freezes included, until inputCooldownTime has
			// passed since it began.
			if (inputCooldown) {
				if (inputCooldownStart + inputCooldownTime < Time.time) {
					Debug.Log("Input cooldown lifted");
					inputCooldown = false;
				}
				return;

			}

			if (holdFreezesEnabled) {
				// Freezes are checked after a quiet period, or on every frame once one is active,
				// so its exit delay and hop are seen.
				if (Time.time > lastButtonStateChangeTime + holdThreshold || performingFreeze) {
					ProcessFreezeInput();
				}
			}

			if (Time.time > lastCheckedRotation + analogDirectionCheckPeriod) {
				lastCheckedRotation = Time.time;
				ProcessAnalogDirection(analogDirectionCheckPeriod);
			}

			if (Time.time > lastButtonStateChangeTime + holdThreshold) {
				// force resolve any stuck up down input.
				DetectHoldInput();
			}

			// During a freeze, holds and patterns wait.
			if (performingFreeze) {
				return;
			}

			if (performingRotationMove) {
				// Clear the time buffer out.
				if (directionRegistered && Time.time > lastDirectionRegisteredTime + directionRegisteredDelay) {
					directionRegistered = false;
				}
				// This also drops button presses made during the rotation.
				timedInput.Clear();
				// Do this if they continue to hold up to delay the input for a freeze. It's a trigger switch.
				if (rotationInputStopped && Time.time > lastDirectionRegisteredTime + rotationExitDelay) {
					performingRotationMove = false;
					rotationInputStopped = false;
				}
				return;
			}

			// ProcessHold runs at most once every holdProcessDelay.
			if (Time.time > lastHoldProcessed + holdProcessDelay) {
				ProcessHold();
			}
			// While a hold is active, buffered presses are discarded instead of forming patterns.
			if (performingHold) {
				timedInput.Clear();
				return;
			}
			ButtonPattern pattern = CreateInputPattern();

			// The cooldown may have been started while creating the input pattern.
			if (inputCooldown) {
				timedInput.Clear();
				OnPattern(false);
				return;
			}

			// A match sends the command and empties both buffers, so the same presses cannot match
			// again.
			if (combos.ContainsKey(pattern)) {
				OnPattern(true);
				SendInput(combos[pattern]);
				timedInput.Clear();
				timedAnalogInput.Clear();
			} else if (!pattern.Equals(lastPattern) && fullPattern) {
				lastPattern = pattern;
				OnPattern(false);
			}
		}

		/// <summary>
		/// Splits the last window into segments * beatRange slots and sets one bit per slot on each
		/// button field, with the oldest slot in the highest bit. Example with 4 slots: A in the
		/// oldest slot and again in the newest gives A = 8 | 1 = 9. The window ends half a slot
		/// before now, so the newest presses wait before they are counted.
		/// </summary>
		ButtonPattern CreateInputPattern() {
			var pattern = new ButtonPattern();
			
			float startTime = Time.time - timePerRangeWithOffset;
			int loopMax = segments * beatRange;
			fullPattern = false;

			for (int i = 0; i < loopMax; i++) {
				float segmentStart = startTime + i * timePerBeatSegment;
				float segmentEnd = segmentStart + timePerBeatSegment;
				List<PressedButton> buttons = timedInput.GetElementsInRange(segmentStart, segmentEnd);

				// Input in the oldest slot marks the pattern as full.
				if (buttons.Count > 0 && i == 0) {
					fullPattern = true;
				}

				// More than 20 inputs in one slot starts a cooldown and returns the pattern built
				// so far.
				if (buttons.Count > 20) {
					Debug.Log("Input cooldown initiated");
					inputCooldown = true;
					inputCooldownStart = Time.time;
					return pattern;
				}

				for (int btn = 0; btn < buttons.Count; btn++) {
					PressedButton first = buttons[btn];

					// Several presses in one slot just set the same bit again.
					int inputExponent = loopMax - i - 1;
					int val = 1 << inputExponent;

					if ((first & PressedButton.A) != PressedButton.None)
						pattern.A |= val;

					if ((first & PressedButton.B) != PressedButton.None)
						pattern.B |= val;

					if ((first & PressedButton.X) != PressedButton.None)
						pattern.X |= val;

					if ((first & PressedButton.Y) != PressedButton.None)
						pattern.Y |= val;

					if ((first & PressedButton.Up) != PressedButton.None)
						pattern.Up |= val;

					if ((first & PressedButton.Down) != PressedButton.None)
						pattern.Down |= val;

					if ((first & PressedButton.Left) != PressedButton.None)
						pattern.Left |= val;

					if ((first & PressedButton.Right) != PressedButton.None)
						pattern.Right |= val;

					if ((first & PressedButton.Clockwise) != PressedButton.None)
						pattern.Clockwise |= val;

					if ((first & PressedButton.CounterClockwise) != PressedButton.None)
						pattern.CounterClockwise |= val;
				}
			}
			return pattern;
		}

		/// <summary>
		/// Directional control types become flicks with unit vectors; all others go straight to
		/// OnDirectCommand.
		/// </summary>
		void SendInput(ControlType t) {
			switch (t) {
				case ControlType.UP:
					OnInput(ControlType.FLICK, Vector2.up);
					break;
				case ControlType.DOWN:
					OnInput(ControlType.FLICK, Vector2.down);
					break;
				case ControlType.LEFT:
					OnInput(ControlType.FLICK, Vector2.left);
					break;
				case ControlType.RIGHT:
					OnInput(ControlType.FLICK, Vector2.right);
					break;
				default:
					OnDirectCommand(t);
					break;
			}
		}

		void SendAcceptedInput(PressedButton button) {
			OnAcceptedInput(button, playerId);
		}
	}
}
