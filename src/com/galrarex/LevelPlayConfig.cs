/*
 * Describes one play session: location, dance mode, per-player characters, opponent, crowd size,
 * routine and tutorial. It resolves the matching location, opponent and dance-mode configs from
 * GameData on demand rather than storing them. An extension treats LocationId.NONE as undefined.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace com.galrarex {

public class LevelPlayConfig {	
	
    public LocationId       locationId      = LocationId.NONE;
    public DanceMode        danceMode       = DanceMode.NONE;
    public List<CharacterId> playerCharacterIds;
    public CharacterId      opponentCharacterId = CharacterId.NONE;

    public int              crowdSize;
    public RoutineConfig    routine;

    public Tutorial         tutorial;

    /// <summary>
    /// Each read does a fresh GameData lookup, so changing locationId changes what this returns.
    /// </summary>
    public LocationConfig   locationConfig
    {
        get {
            return GameData.Get.GetLocationConfig(locationId);
        }
	}

    public CharacterConfig  opponentCharacterConfig {
        get {
            return GameData.Get.GetCharacterConfig(opponentCharacterId);
        }
    }
    public DanceModeConfig  danceModeConfig
    {
        get {
            return GameData.Get.GetDanceModeConfig(danceMode);
        }
	}

    public LevelPlayConfig() {
        // Nine slots, all NONE, indexed by PlayerId cast to int. A PlayerId whose value is 9 or
        // more throws ArgumentOutOfRangeException in the getter and setter.
        playerCharacterIds = Enumerable.Repeat(CharacterId.NONE, 9).ToList();
    }

    public CharacterId GetCharacterForPlayer(PlayerId p=PlayerId.SINGLE) {
        return playerCharacterIds[(int)p];
    }

    public void SetCharacterForPlayer(PlayerId p, CharacterId id) {
        playerCharacterIds[(int)p] = id;
    }

	/// <summary>
	/// Resets only location, mode, routine, tutorial and the SINGLE player's slot. The other player
	/// slots, the opponent and crowdSize keep their values.
	/// </summary>
	public void Clear() {
		locationId = LocationId.NONE;
		danceMode  = DanceMode.NONE;
		routine    = null;

        this.tutorial = null;
		
		SetCharacterForPlayer(PlayerId.SINGLE, CharacterId.NONE);
	}
	
	public override string ToString() {
        // The try covers the indexed reads of the first three slots. If that formatting fails,
        // only the bare label is returned.
        try {
            return string.Format("[LevelPlayConfig location={0} mode={1} P0={2} P1={3} P2={4}]",
                                 this.locationId, this.danceMode,
                                 this.playerCharacterIds[0], this.playerCharacterIds[1], this.playerCharacterIds[2]);
        }
        catch (Exception e) {
            return "[LevelPlayConfig]";
        }
    }
	
}

public static class LocationIdExtensions {
    public static bool IsDefined(this LocationId l) {
        return l != LocationId.NONE;
    }
}

} // namespace com.galrarex
