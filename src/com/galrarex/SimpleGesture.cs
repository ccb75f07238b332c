/*
 * Pairs a gesture type with a direction and compares gestures by both values.
 */
using System;

namespace com.galrarex
{
    [System.Serializable]
    public class SimpleGesture
    {
        public GestureRecognition.Type Type;
        public GestureRecognition.Direction Direction;

        public SimpleGesture(GestureRecognition.Type t, GestureRecognition.Direction d)
        {
            Type = t;
            Direction = d;
        }

        /// <summary>
        /// Direction keeps its enum default value here.
        /// </summary>
        public SimpleGesture(GestureRecognition.Type t)
        {
            Type = t;
        }

        public override bool Equals(object obj)
        {
            var gesture = obj as SimpleGesture;
            if (gesture == null)
            {
                return false;
            }
            return Type.Equals(gesture.Type) && Direction.Equals(gesture.Direction);
        }

        public override int GetHashCode()
        {
            // Hashing Direction alone still agrees with Equals, since equal gestures share a
            // Direction. Gestures that differ only in Type get the same hash.
            return Direction.GetHashCode();
        }
    }
}
