using System;

namespace com.galrarex
{
    // Values run 0,1,2... in declaration order (CharacterChooserWidget indexes its dropdown by them).
    public enum CharacterId
    {
        NONE,
        NOOGIE,
        SCRIBBLES,
        BIZZY,
        OLIVE,
        RUCKUS,
        HIYOONO,
        SABOYA,
        RAQUETTE,
        ROOK
    }

    // The int value is the slot in LevelPlayConfig (P0 = SINGLE, P1, P2) and the controller id.
    public enum PlayerId
    {
        SINGLE = 0,
        P1 = 1,
        P2 = 2,
        UI = SINGLE,
        Player1 = P1,
        PLAYER_1 = P1
    }

    public enum LocationId
    {
        NONE,
        TUTORIAL,
        STUDIO,
        CORNER,
        METRO,
        STORE,
        GALLERY,
        ARCADE,
        VENUE,
        UN,
        INFINITY
    }

    public enum DanceMode
    {
        NONE,
        SOLO,
        SOLO_FREESTYLE,
        SOLO_FREESTYLE_STORY_AND_FREESTYLE,
        RHYTHM,
        PRACTICE,
        TUTORIAL,
        FLOOR_BATTLE,
        SINGLE
    }

    [Flags]
    public enum TutorialFlag
    {
        NONE = 0,
        NEW = NONE,
        BASICS = 1 << 0,
        BASICS_REWARD = 1 << 1,
        SOLO_INTRO = 1 << 2,
        MAP = 1 << 3,
        BREAKDECK = 1 << 4,
        INTRO = 1 << 5,
        ALL = BASICS | BASICS_REWARD | SOLO_INTRO | MAP | BREAKDECK | INTRO
    }

    public enum TutorialType
    {
        NONE,
        FREESTYLE
    }

    // Indexes GameState's routine arrays of 34; no routine is named in code, data gives the number.
    public enum RoutineId
    {
    }

    // Subtracted from the crown index in GameData.CrownsForScore; 0 is the easiest.
    public enum RoutineDifficulty
    {
    }

    public enum RoutineStyle
    {
    }

    // The crown count cast straight to a rank (ResultsCrownPanel); INCOMPLETE is the unplayed 0.
    public enum RoutineRank
    {
        INCOMPLETE = 0,
        FAIL = 1,
        THREECROWNS = 3,
        FOURCROWNS = 4,
        FIVECROWNS = 5,
        PERFECT = 6
    }

    // The names are the Steam achievement names.
    public enum AchievementId
    {
        ALL_ACHIEVEMENTS,
        ALL_MOVE_CARDS_NOOGIE,
        ALL_MOVE_CARDS_SCRIBBLES,
        ALL_MOVE_CARDS_BIZZY,
        ALL_MOVE_CARDS_OLIVE,
        ALL_MOVE_CARDS_RUCKUS,
        ALL_MOVE_CARDS_HIYOONO,
        ALL_MOVE_CARDS_SABOYA,
        ALL_MOVE_CARDS_RAQUETTE,
        MASTER_STUDIO,
        MASTER_CORNER,
        MASTER_METRO,
        MASTER_GROCERY,
        MASTER_ARTSPACE,
        MASTER_ARCADE,
        MASTER_VENUE,
        MASTER_PEACESUMMIT,
        FLAVOR,
        FLOW,
        FUNK,
        FIRE,
        FLY,
        FULL_CREW,
        ROOFTOP,
        FIVE_CROWN,
        STROBE,
        STROBE_COMBO,
        HOPS,
        CHORUS_MASTER,
        HOLD_POSE,
        HIGH_SCORE
    }

    public enum FollowMode
    {
        FOLLOW_BOTH,
        FOLLOW_PLAYER
    }

    public enum RecordMode
    {
        RECORD,
        PLAYBACK
    }
}
