/*
 * Data holder pairing a target's state and type with a score.
 */
using System;

namespace com.galrarex {
    public class TargetScorePayload {

        public TargetState state;
        public Type type;
        public float score;
    }
}
