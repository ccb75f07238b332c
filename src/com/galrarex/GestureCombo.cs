/*
 * Maps a move name and category to the ordered gestures that trigger it. The six gesture fields
 * are set up before the constructor body runs, so the switch can place them in arrays. Repeated
 * entries share one instance. Names or categories without a case, FREEZE included, leave gestures
 * null.
 */
using UnityEngine;

namespace com.galrarex
{
    [System.Serializable]
    public class GestureCombo
    {
        /// <summary>
        /// Ordered taps and flicks for the move. For example, TOPROCK battlerock is right tap, left
        /// tap, right tap, left tap, left flick, right flick.
        /// </summary>
        public SimpleGesture[] gestures;
        public string sequence;
        public MoveCategory category;

        // Simple Gestures
           SimpleGesture leftTap = new SimpleGesture(GestureRecognition.Type.TAP, GestureRecognition.Direction.LEFT);
        /// <summary>
        /// One instance per gesture type and direction for this combo, and the arrays below point
        /// to these rather than to new copies.
        /// </summary>
        SimpleGesture rightTap = new SimpleGesture(GestureRecognition.Type.TAP, GestureRecognition.Direction.RIGHT);
        SimpleGesture leftFlick = new SimpleGesture(GestureRecognition.Type.FLICK, GestureRecognition.Direction.LEFT);
        SimpleGesture rightFlick = new SimpleGesture(GestureRecognition.Type.FLICK, GestureRecognition.Direction.RIGHT);
        SimpleGesture upFlick = new SimpleGesture(GestureRecognition.Type.FLICK, GestureRecognition.Direction.UP);
        SimpleGesture downFlick = new SimpleGesture(GestureRecognition.Type.FLICK, GestureRecognition.Direction.DOWN);


        public GestureCombo(string name, MoveCategory cat)
        {
            sequence = name;
            category = cat;

            // The category is checked first because the same name means different gestures per
            // category: indiestep is a left then right flick in TOPROCK but a single up flick in
            // DOWNROCK.
            if (category == MoveCategory.TOPROCK)
            {
                switch (name)
                {
                    case "sixstep":
                        gestures = new SimpleGesture[]{downFlick};
                        break;
                    case "indiestep":
                        gestures = new SimpleGesture[]{leftFlick, rightFlick};
                        break;
                    case "shuffle":
                        gestures = new SimpleGesture[] {rightTap, leftTap, leftFlick, rightFlick};
                        break;
                    case "battlerock":
                        gestures = new SimpleGesture[] {rightTap, leftTap, rightTap, leftTap, leftFlick, rightFlick};
                        break;
                    case "flip":
                        gestures = new SimpleGesture[] {rightTap, rightTap, leftTap, leftTap, upFlick};
                        break;
                }
            }
            else if (category == MoveCategory.DOWNROCK)
            {
                // DOWNROCK has only indiestep and swipes here.
                switch (name)
                {
                    case "indiestep":
                        gestures = new SimpleGesture[] { upFlick };
                        break;
                    case "swipes":
                        gestures = new SimpleGesture[] { downFlick };
                        break;
                }
            }
            else if (category == MoveCategory.POWER)
            {
                // In POWER, swipes is a three-tap prefix of windmill, and backspin and
                // backspinjump differ only in their last flick.
                switch (name)
                {
                    case "sixstep":
                        gestures = new SimpleGesture[] { upFlick };
                        break;
                    case "swipes":
                        gestures = new SimpleGesture[] { rightTap, leftTap, rightTap };
                        break;
                    case "windmill":
                        gestures = new SimpleGesture[] { rightTap, leftTap, rightTap, leftTap };
                        break;
                    case "backspin":
                        gestures = new SimpleGesture[] { rightTap, leftTap, downFlick, rightFlick };
                        break;
                    case "backspinjump":
                        gestures = new SimpleGesture[] { rightTap, leftTap, downFlick, upFlick };
                        break;
                }
            }
        }
    }
}
