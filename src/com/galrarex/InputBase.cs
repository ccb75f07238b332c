/*
 * Base component for input sources: a player id, button masks, and the events through which
 * concrete inputs report gestures, direct commands, taunts, shields and raw button presses.
 */
using System;
using UnityEngine;

namespace com.galrarex
{
    public class InputBase : MonoBehaviour
    {
        public int playerId;

        public static PressedButton ANY_BUTTON = PressedButton.A | PressedButton.B | PressedButton.X | PressedButton.Y | PressedButton.L | PressedButton.R | PressedButton.ZL | PressedButton.ZR;
        public static PressedButton ANY_FACE_BUTTON = PressedButton.A | PressedButton.B | PressedButton.X | PressedButton.Y;

        /// <summary>
        /// Shared by all inputs; carries the pressed buttons and a controller id.
        /// </summary>
        public static Action<PressedButton, int> OnAcceptedInput = (p,i) => { };
        public Action<ControlType, Vector2> OnInput = (i, p) => {};
        public Action<ControlType> OnDirectCommand = (c) => {};
        public Action<ControlType> OnTauntCommand = (c) => {};
        public Action OnShieldCommand = () => {};

        /// <summary>
        /// Non-unit rotation values that ProcessFlick compares against, kept apart from the up,
        /// down, left and right directions.
        /// </summary>
        public static Vector2 clockwise = new Vector2(1f, 2f);
        public static Vector2 counterClockwise = new Vector2(-1f, 2f);

        public static Vector2 primaryPosition = Vector2.zero;
        public static Vector2 secondaryPosition = new Vector2(200, 200);

        /// <summary>
        /// Returns an empty string unless a subclass overrides it.
        /// </summary>
        public virtual string GetDebugMsg()
        {
            return string.Empty;
        }
    }
}
