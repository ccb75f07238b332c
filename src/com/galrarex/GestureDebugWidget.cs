/*
 * Shows live touch gestures and a short event log. While enabled it listens to two static events
 * on InputGestureBase. On each gesture change, text slot i shows the symbol for the gesture under
 * key i, or is cleared. Each debug message goes to the console and is timestamped into a list of
 * the latest five, which is written to the log area one per line. Symbols are chosen by gesture
 * type and, for scrubs and flicks, by direction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    public class GestureDebugWidget : MonoBehaviour
    {
        /// <summary>
        /// Slot i shows the gesture keyed by i; gestures whose key is at or beyond the array length
        /// are not shown.
        /// </summary>
        public Text[] touchArrows;

        public Text logArea;

        readonly string s_hold = "\uf111"; //circle
        readonly string s_scrub = "\uf105"; //angle-right
        readonly string s_flick = "\uf101"; //angle-double-right
        readonly string s_tap = "\uf10c"; // dot circle-o

        readonly string s_scrub_right = "\uf105"; //angle-right
        readonly string s_scrub_up = "\uf106"; //angle-up
        readonly string s_scrub_down = "\uf107"; //angle-down
        readonly string s_scrub_left = "\uf104"; //angle-left

        readonly string s_flick_right = "\uf101"; //angle-double-right
        readonly string s_flick_up = "\uf102"; //angle-double-up
        readonly string s_flick_down = "\uf103"; //angle-double-down
        readonly string s_flick_left = "\uf100"; //angle-double-left

        /// <summary>
        /// Holds at most five entries, oldest first.
        /// </summary>
        List<string> log = new List<string>();

        void OnEnable()
        {
            InputGestureBase.GesturesChanged += OnGesturesChanged;
            InputGestureBase.GestureDebugEvent += OnGestureDebugEvent;
        }

        void OnDisable()
        {
            InputGestureBase.GesturesChanged -= OnGesturesChanged;
            InputGestureBase.GestureDebugEvent -= OnGestureDebugEvent;
        }


        void OnGesturesChanged(Dictionary<int, GestureArgs> gestures)
        {
            for (int i = 0; i < touchArrows.Length; i++)
            {
                // Slots whose key is missing from the dictionary are blanked, so a symbol
                // disappears once its gesture is no longer reported.
                if (gestures.ContainsKey(i))
                {
                    this.touchArrows[i].text = GetSymbol(gestures[i]);
                }
                else
                {
                    this.touchArrows[i].text = string.Empty;
                }
            }
        }

        string GetSymbol_rotated(GestureRecognition.Type t)
        {
            if (t == GestureRecognition.Type.HOLD) return s_hold;
            if (t == GestureRecognition.Type.SCRUB) return s_scrub;
            if (t == GestureRecognition.Type.FLICK) return s_flick;
            if (t == GestureRecognition.Type.TAP) return s_tap;
            return string.Empty;
        }

        string GetSymbol(GestureArgs g)
        {
            if (g.Type == GestureRecognition.Type.HOLD) return s_hold;
            if (g.Type == GestureRecognition.Type.TAP) return s_tap;
            // Scrubs and flicks need one of the four handled directions; any other direction or
            // gesture type yields an empty string.
            if (g.Type == GestureRecognition.Type.SCRUB)
            {
                if (g.Direction == GestureRecognition.Direction.RIGHT) return s_scrub_right;
                if (g.Direction == GestureRecognition.Direction.UP) return s_scrub_up;
                if (g.Direction == GestureRecognition.Direction.DOWN) return s_scrub_down;
                if (g.Direction == GestureRecognition.Direction.LEFT) return s_scrub_left;
            }
            else if (g.Type == GestureRecognition.Type.FLICK)
            {
                if (g.Direction == GestureRecognition.Direction.RIGHT) return s_flick_right;
                if (g.Direction == GestureRecognition.Direction.UP) return s_flick_up;
                if (g.Direction == GestureRecognition.Direction.DOWN) return s_flick_down;
                if (g.Direction == GestureRecognition.Direction.LEFT) return s_flick_left;
            }
            return string.Empty;
        }

        void OnGestureDebugEvent(Dictionary<int, GestureArgs> gestures, string msg)
        {
            Debug.Log("OnGestureDebugEvent: " + msg);
            // An entry reads like "12.5] msg", with Time.time in seconds since the game started.
            log.Add(Time.time + "] " + msg);
            // Adding first and then dropping index 0 keeps the newest five, so a sixth message
            // pushes out the oldest.
            if (log.Count > 5) this.log.RemoveAt(0);
            UpdateLogArea();
        }

        void UpdateLogArea()
        {

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < log.Count; i++)
            {
                // Newlines go only between entries, so the text never ends with a newline.
                if (i > 0) builder.Append("\n");
                builder.Append(log[i]);
            }
            this.logArea.text = builder.ToString();
        }
    }

}
