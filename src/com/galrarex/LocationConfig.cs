/*
 * LocationConfig holds editor-set data for one location: scenes, audio, routines, battle-round
 * tint colors, camera poses, unlock level and an optional tutorial. LocationState is the saved
 * progress for one location, created from a config and sorted by location id. It reaches its
 * config through GameData by id rather than holding a reference to it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using com.galrarex;
using BattleCamera;

namespace com.galrarex {

[Serializable]
public class LocationConfig
{
    public string			name;
    public LocationId		id;
    public string			description;
    [Space (15), Header("Locations Scenes")]
	public string			sceneName;
    [Tooltip("Name of the story scene that plays when you first enter this level after unlocking it")]
	public string			locationStorySceneName;

    [Header("Audio Data")]
    public float			trackLength;
    [Range(0f,1f)]
    public float			ambientGain = 1f;
    public AudioClip		ambientTrack;
    /// <summary>
    /// DanceConfigUtil takes element 0 as the tutorial routine when this list is not empty.
    /// </summary>
    public List<RoutineConfig> routines;

    [Space(15), Header("BattleRoundsTint")]
    public Color BR_CharacterColor = Color.white;
    public Color BR_CenterColor = Color.white;
    public Color BR_OpponentColor = Color.white;

    public float tintLerpTime = 1f;

    public float fov = 60;

    public bool enableEdges = true;

    [Header("UI Sprite Data")]
	public Sprite			lockedSprite;
	public Sprite			unlockedSprite;

	/// <summary>
	/// CreateFor marks a new LocationState unlocked when this is 1 or less.
	/// </summary>
	[Space (15), Header("Achievements and Unlocking")]
	public int				unlockLevel;

    [Space(15), Header("CameraOffsets")]
	public CameraPose cameraStartPose;
	public CameraPose cameraDancePose;

	[Space(15), Header("Location Based Tutorial")]
	public Tutorial				tutorial;
	
}



[Serializable]
public class LocationState : System.IComparable {
    public LocationId id;
    public bool unlocked;
    public int  playCount;
    public long lastBuskingPlay;

    public int crowdSize;

    public LocationState() {
    }

    /// <summary>
    /// A fresh state starts unlocked only if unlockLevel is at most 1. Its crowd starts at
    /// GameData's MaxCrowd, with zero plays.
    /// </summary>
    public static LocationState CreateFor(LocationConfig config) {
        return new LocationState {
            id = config.id,
            unlocked = config.unlockLevel <= 1,
            crowdSize = GameData.Get.MaxCrowd            
        };
    }

    public LocationConfig GetConfig() {
        return GameData.Get.GetLocationConfig(id);
    }

    /// <summary>
    /// Orders states by location id. Passing an object that is not a LocationState throws
    /// InvalidCastException, and passing null throws NullReferenceException.
    /// </summary>
    public int CompareTo(object other) {
        return id.CompareTo(((LocationState)other).id);
    }
}

} // namespace com.galrarex
