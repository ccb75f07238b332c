namespace com.galrarex
{
    // The four categories are 0 to 3, the index of GameData's per-category arrays; NONE is none of them.
    public enum MoveCategory
    {
        NONE = -1,
        TOPROCK = 0,
        DOWNROCK = 1,
        POWER = 2,
        FREEZE = 3,
        NEUTRAL,
        STAND,
        POSE,
        FUNK,
        FIRE
    }

    public enum SubCategory
    {
        NONE,
        IDLE,
        FALL
    }

    public enum SequenceType
    {
        MOVE,
        TRANSITION
    }

    public enum SequenceState
    {
        FORWARD,
        FORWARD_PENDING,
        REVERSE,
        REVERSE_PENDING,
        HOLD_PENDING,
        HOLD,
        POSE
    }

    // A MOVE command is carried out as a move to its sequence (AnimationController handles MOVE_TO_SEQ).
    public enum CommandType
    {
        MOVE,
        MOVE_TO_SEQ = MOVE,
        STARTING_MOVE,
        HOLD,
        CATEGORY,
        SUBCATEGORY,
        REVERSE,
        INTERRUPT,
        POSE,
        POSITION
    }

    public enum PlayAction
    {
        NONE,
        PAUSE,
        REVERSE,
        FORWARD
    }

    public enum CharacterActivity
    {
        IDLE,
        DANCE,
        SPOTLIGHT,
        BONUS
    }

    public enum TargetState
    {
        MISS,
        EARLY,
        LATE,
        PARTIAL,
        PERFECT
    }

    // The chorus games raise TARGET_TAP, which ScoringController tests as TARGET.
    public enum ChorusScoreType
    {
        TARGET_TAP,
        TARGET = TARGET_TAP,
        FAST_TAP
    }

    public enum ScoreType
    {
        FLAVOR,
        FLOW,
        FUNK,
        FIRE,
        FLYNESS
    }

    public enum BattleIconType
    {
        NONE,
        BURN,
        TIRED,
        DANGER
    }

    public enum CrowdCharacterState
    {
        IDLE,
        READY,
        CHEER
    }
}
