/*
 * Builds a LevelPlayConfig for a tutorial flag. BASICS and SOLO_INTRO each get a dance mode, a
 * location, that location's first routine when it has one, and a Tutorial prefab loaded from
 * Resources. MAP, BREAKDECK and unknown flags only log a warning.
 */
using UnityEngine;
using Rewired;
using com.galrarex;

public static class DanceConfigUtil
{
	public static LevelPlayConfig CreateTutorialDanceConfig(TutorialFlag id)
	{
		//Create dance config  
		LevelPlayConfig danceConfig = new LevelPlayConfig();
		switch (id)
		{
			case TutorialFlag.BASICS:
				danceConfig.danceMode = DanceMode.TUTORIAL;
				danceConfig.locationId = LocationId.INFINITY;
				// locationConfig is looked up through GameData from locationId on every read, so
				// locationId must already be set here. A location with no routines leaves routine
				// null.
				if (danceConfig.locationConfig.routines.Count >= 1)
				{
					RoutineConfig routine = danceConfig.locationConfig.routines[0];
					danceConfig.routine = routine;
				}
				danceConfig.tutorial = (Tutorial)ResourcesUtil.LoadPrefab("Tutorials/BasicTutorial", typeof(Tutorial));
				break;
			case TutorialFlag.SOLO_INTRO:
				danceConfig.danceMode = DanceMode.SOLO_FREESTYLE;
				danceConfig.locationId = LocationId.STUDIO;
				if (danceConfig.locationConfig.routines.Count >= 1)
				{
					RoutineConfig routine = danceConfig.locationConfig.routines[0];
					danceConfig.routine = routine;
				}
				danceConfig.tutorial = (Tutorial)ResourcesUtil.LoadPrefab("Tutorials/SoloTutorial", typeof(Tutorial));
				break;
			case TutorialFlag.MAP:
			case TutorialFlag.BREAKDECK:
				Debug.LogWarning("No dance config for map tutorial");
				break;
			default:
				Debug.LogWarning("Config for tutorial id: " + id + " not found.");
				break;

		}
		// The config is returned even for flags with no setup, with every field still at its
		// constructor default.
		return danceConfig;
	}
}
