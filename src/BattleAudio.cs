/*
 * Starts the playlist named Demo on the assigned controller at Start, but only when playOnStart is
 * set.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class BattleAudio : MonoBehaviour {
	public bool playOnStart;
	public PlaylistController playlistController;

	// Use this for initialization
	void Start ()
	{
		if(playOnStart)
			playlistController.StartPlaylist("Demo");
	}
}
