/*
 * Turns finished touch gestures into commands in four-directional mode, with no beat-timed pattern
 * matching and no per-frame work. On release, one gesture becomes a flick or a tap, and two become
 * a freeze, a pinch or an expand. The input is then always reported as accepted.
 */
using static GestureRecognition;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace com.galrarex {
    public class InputGesture : InputGestureBase {
        protected override void Start() {
            base.Start();
            // Set after base.Start, so this is the mode in effect afterward.
            directionMode = GestureDirectionMode.FOUR_DIRECTIONAL;
        }

        protected override void ProcessGestureUponBeat() {
            // No timing pattern processing.
        }

        protected override bool ProcessGestureUponRelease() {
            // Unlike in combat scene, continue processing rotation regardless of pressure.

            if (currentGestures.Count == 1) {
                foreach (var kVal in currentGestures) {
                    GestureArgs args = kVal.Value;
                    if (args.Type == Type.FLICK) {
                        OnInput(ControlType.FLICK, ConvertDirectionToVector( args.Direction ));
                    } else if (args.Type == Type.TAP) {
                        // A tap sends PRIMARY at its start position and also reports A as accepted
                        // for this player.
                        OnInput(ControlType.PRIMARY, args.startPosition);
                        OnAcceptedInput( PressedButton.A, playerId );
                    }
                }
            } else if (currentGestures.Count == 2) {
                // The two gestures are copied out in dictionary order, which the checks below do
                // not depend on.
                int counter = 0;
                GestureArgs[] gestureResolution = new GestureArgs[2];
                foreach (var kVal in currentGestures) {
                    gestureResolution[counter++] = kVal.Value;
                }
                // freeze
                if (gestureResolution[0].Direction == gestureResolution[1].Direction) {
                    // Both fingers moving the same way freeze toward that direction.
                    OnInput(ControlType.FREEZE, ConvertDirectionToVector(gestureResolution[0].Direction));
                } else if (gestureResolution[0].aboveScrubThreshold && gestureResolution[1].aboveScrubThreshold) {
                    var startDistance = (gestureResolution[0].startPosition - gestureResolution[1].startPosition).magnitude;
                    var lastDistance = (gestureResolution[0].lastPosition - gestureResolution[1].lastPosition).magnitude;
                    // Fingers that end closer than they started pinch, otherwise expand; equal
                    // distances expand. Two gestures that are not both above the scrub threshold
                    // send nothing.
                    if (startDistance > lastDistance) {
                        OnDirectCommand(ControlType.PINCH);
                    } else {
                        OnDirectCommand(ControlType.EXPAND);
                    }
                }
            }

            // Accept gesture, we're shoving off the tutorials for now.
            OnAcceptedInput(PressedButton.ZL, 0);

            return false;
        }

        protected override void ProcessGestureUponFrame() {
            
        }

        /// <summary>
        /// Diagonals come back unnormalized, with length about 1.41. Circular directions use the
        /// base class's clockwise and counterClockwise values, and anything else gives zero.
        /// </summary>
        Vector2 ConvertDirectionToVector(Direction d) {
            if (d == Direction.RIGHT)  {
                return Vector2.right;
            } else if (d == Direction.UPRIGHT) {
                return new Vector2(1f, 1f);
            } else if (d == Direction.UP) {
                return Vector2.up;
            } else if (d == Direction.UPLEFT) {
                return new Vector2(-1, 1);
            } else if (d == Direction.LEFT) {
                return Vector2.left;
            } else if (d == Direction.DOWNLEFT) {
                return new Vector2(-1, -1);
            } else if (d == Direction.DOWN) {
                return Vector2.down;
            } else if (d == Direction.DOWNRIGHT) {
                return new Vector2(1, -1);
            }

            if (d == Direction.CIRCULAR_CLOCKWISE) {
                return clockwise;
            } else if (d == Direction.CIRCULAR_COUNTER) {
                return counterClockwise;
            }

            return Vector2.zero;
        }
    }
}
