// Stand-in for Master Audio: the MasterAudio component and static API, playlists, sound groups, DynamicSoundGroupCreator.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	[Serializable]
	public class MusicSetting
	{
		public string alias;
		public AudioClip clip;
		public bool isLoop;
		public float volume = 1f, pitch = 1f;

		internal bool Matches(string name) { return name == alias || clip != null && clip.name == name; }
	}

	[Serializable]
	public class Playlist
	{
		public string playlistName;
		public List<MusicSetting> MusicSettings = new List<MusicSetting>();
	}

	// A sound group by name; each play lasts `length` seconds (looping ones until stopped). Nothing is heard.
	[Serializable]
	public class SoundGroup
	{
		public string name;
		public float length = 1f;
		public bool isLoop;
		[NonSerialized] internal List<float> voices = new List<float>();
		[NonSerialized] internal bool paused;
	}

	public class PlaySoundResult
	{
		public bool SoundPlayed { get; internal set; }
	}

	public class DynamicSoundGroupCreator : MonoBehaviour
	{
		public List<Playlist> musicPlaylists = new List<Playlist>();
		public List<SoundGroup> soundGroups = new List<SoundGroup>();

		void OnEnable() { MasterAudio.creators.Add(this); }
		void OnDisable() { MasterAudio.creators.Remove(this); }
	}

	public class MasterAudio : MonoBehaviour
	{
		public List<Playlist> musicPlaylists = new List<Playlist>();
		public List<SoundGroup> soundGroups = new List<SoundGroup>();

		internal static MasterAudio instance;
		internal static readonly List<DynamicSoundGroupCreator> creators = new List<DynamicSoundGroupCreator>();
		static float playlistMasterVolume = 1f;

		void Awake()
		{
			if (instance != null && instance != this) Debug.LogWarning("A second MasterAudio was found; the first stays in use.");
			else instance = this;
		}

		void OnDestroy() { if (instance == this) instance = null; }

		void Update()
		{
			float dt = Time.unscaledDeltaTime;
			foreach (var g in Groups())
			{
				if (g.paused || g.isLoop) continue;
				for (int i = g.voices.Count - 1; i >= 0; i--)
					if ((g.voices[i] -= dt) <= 0f) g.voices.RemoveAt(i);
			}
		}

		static IEnumerable<SoundGroup> Groups()
		{
			if (instance == null) yield break;
			foreach (var g in instance.soundGroups) yield return g;
			foreach (var c in creators.ToArray())
				foreach (var g in c.soundGroups) yield return g;
		}

		static SoundGroup Group(string name)
		{
			foreach (var g in Groups()) if (g.name == name) return g;
			return null;
		}

		public static float PlaylistMasterVolume
		{
			get { return playlistMasterVolume; }
			set { playlistMasterVolume = Mathf.Clamp01(value); }
		}

		// Null when there is no MasterAudio or no such group, as nothing was played.
		public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f,
			string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
		{
			// No audio plays in this stub, and the volume, pitch, delay, variation and chaining
			// arguments are ignored: a play only adds a timer of the group's length, unlike Master
			// Audio, which plays one of the group's variations with those settings.
			var g = Group(sType);
			if (g == null) return null;
			g.voices.Add(g.length);
			return new PlaySoundResult { SoundPlayed = true };
		}

		public static bool IsSoundGroupPlaying(string sType)
		{
			var g = Group(sType);
			return g != null && g.voices.Count > 0;
		}

		public static void StopAllOfSound(string sType)
		{
			var g = Group(sType);
			if (g != null) g.voices.Clear();
		}

		public static void PauseSoundGroup(string sType)
		{
			var g = Group(sType);
			// Pausing here only freezes the group's timers, because Update skips paused groups;
			// Master Audio pauses the group's playing variations.
			if (g != null) g.paused = true;
		}

		public static void UnpauseSoundGroup(string sType)
		{
			var g = Group(sType);
			if (g != null) g.paused = false;
		}

		public static Playlist GrabPlaylist(string playlistName, bool logErrorIfNotFound = true)
		{
			if (instance != null)
			{
				foreach (var p in instance.musicPlaylists) if (p.playlistName == playlistName) return p;
				foreach (var c in creators.ToArray())
					foreach (var p in c.musicPlaylists) if (p.playlistName == playlistName) return p;
			}
			if (logErrorIfNotFound) Debug.LogError("Could not find Playlist '" + playlistName + "'.");
			return null;
		}

		public static void AddSongToPlaylist(string playlistName, AudioClip song, bool loopSong = false, float songPitch = 1f, float songVolume = 1f)
		{
			var p = GrabPlaylist(playlistName);
			if (p == null || song == null) return;
			p.MusicSettings.Add(new MusicSetting { alias = song.name, clip = song, isLoop = loopSong, pitch = songPitch, volume = songVolume });
		}

		public static void StartPlaylist(string playlistControllerName, string playlistName)
		{
			var pc = PlaylistController.InstanceByName(playlistControllerName);
			if (pc != null) pc.StartPlaylist(playlistName);
		}

		public static void StopAllPlaylists()
		{
			foreach (var pc in PlaylistController.Instances.ToArray()) pc.StopPlaylist();
		}

		public static bool TriggerPlaylistClip(string playlistControllerName, string clipName)
		{
			var pc = PlaylistController.InstanceByName(playlistControllerName);
			return pc != null && pc.TriggerPlaylistClip(clipName);
		}

		public static void FadePlaylistToVolume(string playlistControllerName, float targetVolume, float fadeTime)
		{
			var pc = PlaylistController.InstanceByName(playlistControllerName);
			if (pc != null) pc.FadeToVolume(targetVolume, fadeTime);
		}

		public static void PausePlaylist(string playlistControllerName)
		{
			var pc = PlaylistController.InstanceByName(playlistControllerName);
			if (pc != null) pc.PausePlaylist();
		}

		public static void UnpausePlaylist(string playlistControllerName)
		{
			var pc = PlaylistController.InstanceByName(playlistControllerName);
			if (pc != null) pc.UnpausePlaylist();
		}
	}
}
