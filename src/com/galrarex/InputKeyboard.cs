/*
 * Maps legacy Input Manager buttons and axes to the same ControlType inputs, direct commands and
 * PressedButton signals as touch input, for this component's playerId. Each axis has a "used"
 * flag, so holding it past zero fires once until it returns to zero. Update handles buttons first,
 * then holds, then the Freeze and Power modifiers, which decide how a fresh direction is sent: as
 * FREEZE, as a rotate or pinch command, or as FLICK.
 */
using UnityEngine;
using System;
using com.galrarex;

namespace com.galrarex {
    [Obsolete("Mapping now controlled through ReWired.")]
    public class InputKeyboard : InputBase {

		/// <summary>
		/// Each flag is set while its axis is past zero and cleared when the axis returns, turning
		/// a held axis into a single event.
		/// </summary>
		private bool holdUsed;
		private bool holdPoseUsed;
		private bool freezeUsed;
		private bool powerUsed;

		private bool horizontalLeftUsed;
		private bool horizontalRightUsed;
		private bool verticalUpUsed;
		private bool verticalDownUsed;
		private bool primaryUsed;
		private bool secondaryUsed;

		private int holdCount;
		/// <summary>
		/// Starting at -1 keeps the first frame from sending a HOLD input.
		/// </summary>
		private int previousHoldCount = -1;

		void Update () {
			if (Input.GetButtonDown ("Primary")) {
				OnInput (ControlType.PRIMARY, InputBase.primaryPosition);
				OnAcceptedInput (PressedButton.A, playerId);
			}
			if (Input.GetButtonDown ("Secondary")) {
				OnInput (ControlType.SECONDARY, InputBase.secondaryPosition);
				OnAcceptedInput (PressedButton.B, playerId);
			}
			if (Input.GetButtonDown ("Flip")) {
				OnDirectCommand(ControlType.FLIP);
			}

			PressedButton lrButtonPressed = PressedButton.L | PressedButton.R;	// pretend your Xbox L2 is a Switch L+R, since the left bumper gets overwritten by the dial press macro
			if(Input.GetButtonDown("Shield")) {
				OnAcceptedInput(lrButtonPressed, playerId);
			}

			ProcessHoldInput ();

			// freezeUsed stays true for as long as the axis is held, so it works as a modifier for
			// the directions below.
			if (Input.GetAxis ("Freeze") > 0.0f) {
				// Can only register this once per freeze action
				if (!freezeUsed) {
					freezeUsed = true;
				}
			} else {
				freezeUsed = false;
			}

			if(Input.GetAxis("Power") > 0.0f) {
				if(!powerUsed) {
					powerUsed = true;
				}
			} else {
				powerUsed = false;
			}

			Vector2 directionalInput = ProcessDirectionalInput ();

			if (directionalInput != Vector2.zero) {
				// Freeze wins over Power when both are held.
				if(freezeUsed) {
					OnInput (ControlType.FREEZE, directionalInput);
				}
				else if(powerUsed) {
					// Exact comparisons work because ProcessDirectionalInput only returns zero or
					// one of the four unit vectors.
					if(directionalInput == Vector2.up) {
						OnDirectCommand(ControlType.CLOCKWISE);
					}
					else if(directionalInput == Vector2.down) {
						OnDirectCommand(ControlType.COUNTERCLOCKWISE);
					}
					else if(directionalInput == Vector2.left) {
						OnDirectCommand(ControlType.PINCH);
					}
					else if(directionalInput == Vector2.right) {
						OnDirectCommand(ControlType.EXPAND);
					}
				}
				else 
				{
					OnInput (ControlType.FLICK, directionalInput);
				}
			}

			if (primaryUsed || secondaryUsed || directionalInput != Vector2.zero)
			{
				OnAcceptedInput(PressedButton.ZR, playerId);
			}
		}

		/// <summary>
		/// Builds a hold count of 0, 1 or 2. For example, pressing Hold gives 1, then pushing
		/// HoldPose gives 2, releasing HoldPose gives 1 and releasing Hold gives 0. If HoldPose is
		/// pushed before Hold, the count stays at 1.
		/// </summary>
		void ProcessHoldInput () {
			// Process hold input		

			if (Input.GetAxis ("Hold") > 0.0f) {    // If holding left stick down
				if (!holdUsed) {
					holdCount = 1;
					holdUsed = true;
				}
			} else {
				holdCount = 0;
				holdUsed = false;
			}

 			if(Input.GetAxis("HoldPose") > 0.0f) {	// and pushing right stick up
				if(!holdPoseUsed) {
					if(holdUsed) {			// then change to two holds
						holdCount = 2;
					}
					holdPoseUsed = true;
				}
			} else {
				if(holdUsed) {
					holdCount = 1;
				}
				holdPoseUsed = false;
			}

			// HOLD and ZL are sent only on a change of count.
			if (holdCount != previousHoldCount && previousHoldCount >= 0) {
				// Only log a hold event when the number of touches changes
				previousHoldCount = holdCount;
				this.OnInput (ControlType.HOLD, new Vector2 (holdCount, 0.0f));
				OnAcceptedInput (PressedButton.ZL, this.playerId);
			} else {
				previousHoldCount = holdCount;
			}
		}

		/// <summary>
		/// Each direction fires only on the frame its axis first passes zero. Later checks
		/// overwrite earlier ones, so if several fire at once, down wins over up, then left, then
		/// right.
		/// </summary>
		Vector2 ProcessDirectionalInput() {
			Vector2 inputDirection = Vector2.zero;

			if (Input.GetAxis ("Horizontal") > 0.0f) {
				if(!horizontalRightUsed) {
					inputDirection = Vector2.right;
					horizontalRightUsed = true;
				}
			} else {
				horizontalRightUsed = false;
			}

			if (Input.GetAxis ("Horizontal") < 0.0f) {
				if(!horizontalLeftUsed) {
					inputDirection = Vector2.left;
					horizontalLeftUsed = true;
				}
			} else {
				horizontalLeftUsed = false;
			}

			if (Input.GetAxis ("Vertical") > 0.0f) {
				if(!verticalUpUsed) {
					inputDirection = Vector2.up;
					verticalUpUsed = true;
				}
			} else {
				verticalUpUsed = false;
			}

			if (Input.GetAxis ("Vertical") < 0.0f) {
				if(!verticalDownUsed) {
					inputDirection = Vector2.down;
					verticalDownUsed = true;
				}
			} else {
				verticalDownUsed = false;
			}

			return inputDirection;
		}
	}
}
