/*
 * Defines a second gesture table that uses circular flicks, plus a config that lists the moves it
 * recognizes. GestureComboConfig2 builds one GestureCombo2 per move and category. Each
 * GestureCombo2 picks its gesture array in its constructor from the name and category. Several
 * combos share gestures or begin with another combo's gestures, so code that matches input against
 * this list has to weigh both category and sequence length.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.galrarex
{
    [System.Serializable]
    public class GestureComboConfig2
    {
        /// <summary>
        /// Holds 14 combos after construction: five TOPROCK, four DOWNROCK and five POWER, in that
        /// order.
        /// </summary>
        public List<GestureCombo2> combos;

        /// <summary>
        /// Names repeat across categories, so an entry is identified by its name and category
        /// together.
        /// </summary>
        public GestureComboConfig2()
        {
            combos = new List<GestureCombo2>();
            // toprock
            combos.Add(new GestureCombo2("sixstep", MoveCategory.TOPROCK));
            combos.Add(new GestureCombo2("indiestep", MoveCategory.TOPROCK));
            combos.Add(new GestureCombo2("shuffle", MoveCategory.TOPROCK));
            combos.Add(new GestureCombo2("battlerock", MoveCategory.TOPROCK));
            combos.Add(new GestureCombo2("flip", MoveCategory.TOPROCK));
            // down rock
            combos.Add(new GestureCombo2("indiestep", MoveCategory.DOWNROCK));
            combos.Add(new GestureCombo2("swipes", MoveCategory.DOWNROCK));
            combos.Add(new GestureCombo2("pointstep", MoveCategory.DOWNROCK));
            combos.Add(new GestureCombo2("twostep", MoveCategory.DOWNROCK));
            // power
            combos.Add(new GestureCombo2("sixstep", MoveCategory.POWER));
            combos.Add(new GestureCombo2("swipes", MoveCategory.POWER));
            combos.Add(new GestureCombo2("windmill", MoveCategory.POWER));
            combos.Add(new GestureCombo2("backspin", MoveCategory.POWER));
            combos.Add(new GestureCombo2("backspinjump", MoveCategory.POWER));
        }
    }

    /// <summary>
    /// Like GestureCombo, but with clockwise and counterclockwise circular flicks and shorter
    /// sequences. Unknown names or FREEZE leave gestures null.
    /// </summary>
    [System.Serializable]
    public class GestureCombo2
    {
        public SimpleGesture[] gestures;
        public string sequence;
        public MoveCategory category;

        // Simple Gestures
        SimpleGesture leftTap = new SimpleGesture(GestureRecognition.Type.TAP, GestureRecognition.Direction.LEFT);
        /// <summary>
        /// Eight gesture instances built for every combo before the constructor body runs, and the
        /// arrays reference them.
        /// </summary>
        SimpleGesture rightTap = new SimpleGesture(GestureRecognition.Type.TAP, GestureRecognition.Direction.RIGHT);
        SimpleGesture leftFlick = new SimpleGesture(GestureRecognition.Type.FLICK, GestureRecognition.Direction.LEFT);
        SimpleGesture rightFlick = new SimpleGesture(GestureRecognition.Type.FLICK, GestureRecognition.Direction.RIGHT);
        SimpleGesture upFlick = new SimpleGesture(GestureRecognition.Type.FLICK, GestureRecognition.Direction.UP);
        SimpleGesture downFlick = new SimpleGesture(GestureRecognition.Type.FLICK, GestureRecognition.Direction.DOWN);
        SimpleGesture clockwiseFlick = new SimpleGesture(GestureRecognition.Type.FLICK, GestureRecognition.Direction.CIRCULAR_CLOCKWISE);
        SimpleGesture counterFlick = new SimpleGesture(GestureRecognition.Type.FLICK, GestureRecognition.Direction.CIRCULAR_COUNTER);


        public GestureCombo2(string name, MoveCategory cat)
        {
            // sequence and category are stored as given even when no case matches.
            sequence = name;
            category = cat;

            // TOPROCK flip is a down flick then a clockwise flick, so it begins with sixstep's
            // single down flick.
            if (category == MoveCategory.TOPROCK)
            {
                switch (name)
                {
                    case "sixstep":
                        gestures = new SimpleGesture[] { downFlick };
                        break;
                    case "indiestep":
                        gestures = new SimpleGesture[] { leftFlick, rightFlick };
                        break;
                    case "shuffle":
                        gestures = new SimpleGesture[] { rightTap, leftTap };
                        break;
                    case "battlerock":
                        // Three entries, and the trailing comma adds none.
                        gestures = new SimpleGesture[] { rightTap, leftTap, rightTap, };
                        break;
                    case "flip":
                        gestures = new SimpleGesture[] { downFlick, clockwiseFlick };
                        break;
                }
            }
            else if (category == MoveCategory.DOWNROCK)
            {
                // DOWNROCK twostep is a prefix of pointstep, and swipes matches TOPROCK sixstep
                // exactly.
                switch (name)
                {
                    case "indiestep":
                        gestures = new SimpleGesture[] { upFlick };
                        break;
                    case "sixstep":
                        gestures = new SimpleGesture[] { counterFlick };
                        break;
                    // Same taps as TOPROCK shuffle, and pointstep likewise repeats TOPROCK
                    // battlerock.
                    case "twostep":
                        gestures = new SimpleGesture[] { rightTap, leftTap };
                        break;
                    case "pointstep":
                        gestures = new SimpleGesture[] { rightTap, leftTap, rightTap };
                        break;
                    case "swipes":
                        gestures = new SimpleGesture[] { downFlick };
                        break;
                }
            }
            else if (category == MoveCategory.POWER)
            {
                // POWER swipes opens with a right flick, unlike its all-tap version in
                // GestureCombo. Windmill and backspin both end with a counterclockwise flick, and
                // backspin and backspinjump both start with a down flick.
                switch (name)
                {
                    case "sixstep":
                        gestures = new SimpleGesture[] { upFlick };
                        break;
                    case "swipes":
                        gestures = new SimpleGesture[] { rightFlick, leftTap, rightTap };
                        break;
                    case "windmill":
                        gestures = new SimpleGesture[] { rightFlick, counterFlick };
                        break;
                    case "backspin":
                        gestures = new SimpleGesture[] { downFlick, counterFlick };
                        break;
                    case "backspinjump":
                        gestures = new SimpleGesture[] { downFlick, upFlick };
                        break;
                }
            }
        }
    }
}
