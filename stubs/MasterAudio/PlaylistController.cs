// Stand-in for Master Audio: PlaylistController, a named music player playing a playlist's songs through its AudioSource.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class PlaylistController : MonoBehaviour
	{
		enum State { Stopped, Playing, Paused }

		static readonly List<PlaylistController> instances = new List<PlaylistController>();
		public static List<PlaylistController> Instances { get { return instances; } }

		public string startPlaylistName;
		public float _playlistVolume = 1f;

		[NonSerialized] Playlist current;
		[NonSerialized] MusicSetting song;
		int songIndex = -1;
		AudioSource source;
		State state;
		bool muted;
		float fadeFrom, fadeTo, fadeTime, fadeElapsed;
		Action fadeDone;
		bool fading;

		internal event Action SongStarted, SongEnded;
		internal bool IsActive { get { return state != State.Stopped; } }

		void Awake()
		{
			source = GetComponent<AudioSource>();
			if (source == null) source = gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			instances.Add(this);
		}

		void OnDestroy() { instances.Remove(this); }

		public static PlaylistController InstanceByName(string playlistControllerName, bool errorIfNotFound = true)
		{
			foreach (var pc in instances)
				if (pc != null && pc.name == playlistControllerName) return pc;
			if (errorIfNotFound) Debug.LogError("Could not find Playlist Controller '" + playlistControllerName + "'.");
			return null;
		}

		public AudioSource ActiveAudioSource { get { return source; } }

		public bool ControllerIsReady { get { return source != null && MasterAudio.instance != null; } }

		public Playlist CurrentPlaylist
		{
			get
			{
				if (current == null && !string.IsNullOrEmpty(startPlaylistName)) current = MasterAudio.GrabPlaylist(startPlaylistName, false);
				return current;
			}
		}

		public void StartPlaylist(string playlistName) { ChangePlaylist(playlistName, true); }

		public void ChangePlaylist(string playlistName, bool playFirstClip = true)
		{
			var p = MasterAudio.GrabPlaylist(playlistName);
			if (p == null) return;
			current = p;
			if (playFirstClip) PlaySong(0);
		}

		public bool TriggerPlaylistClip(string clipName)
		{
			var p = CurrentPlaylist;
			if (p != null)
				for (int i = 0; i < p.MusicSettings.Count; i++)
					if (p.MusicSettings[i].Matches(clipName)) return PlaySong(i);
			Debug.LogWarning("Playlist Controller '" + name + "' has no song '" + clipName + "' in its playlist.");
			return false;
		}

		bool PlaySong(int index)
		{
			var p = CurrentPlaylist;
			if (p == null || index < 0 || index >= p.MusicSettings.Count || p.MusicSettings[index].clip == null)
			{
				StopPlaylist();
				return false;
			}
			song = p.MusicSettings[index];
			songIndex = index;
			// A new song cuts in at once on the single AudioSource; Master Audio's controller
			// keeps two sources and can crossfade between songs.
			source.Stop();
			source.clip = song.clip;
			source.pitch = song.pitch;
			Apply();
			source.Play();
			state = source.isPlaying ? State.Playing : State.Stopped;
			if (SongStarted != null) SongStarted();
			return state == State.Playing;
		}

		public void StopPlaylist(bool onlyFadingClip = false)
		{
			// onlyFadingClip is ignored and the source always stops, whereas Master Audio uses it
			// to stop only the clip that is fading out.
			source.Stop();
			state = State.Stopped;
		}

		public void PausePlaylist()
		{
			if (state != State.Playing) return;
			source.Pause();
			state = State.Paused;
		}

		public void UnpausePlaylist()
		{
			if (state != State.Paused) return;
			source.UnPause();
			state = State.Playing;
		}

		public void MutePlaylist() { muted = true; Apply(); }

		public void UnmutePlaylist() { muted = false; Apply(); }

		// Moves _playlistVolume to the target over fadeTime seconds; a new fade replaces a running one.
		public void FadeToVolume(float targetVolume, float fadeTime, Action callback = null)
		{
			fading = false;
			fadeDone = null;
			if (fadeTime <= 0f)
			{
				_playlistVolume = targetVolume;
				Apply();
				if (callback != null) callback();
				return;
			}
			fadeFrom = _playlistVolume;
			fadeTo = targetVolume;
			this.fadeTime = fadeTime;
			fadeElapsed = 0f;
			fadeDone = callback;
			fading = true;
		}

		void Update()
		{
			if (fading)
			{
				fadeElapsed += Time.unscaledDeltaTime;
				float t = Mathf.Clamp01(fadeElapsed / fadeTime);
				_playlistVolume = fadeFrom + (fadeTo - fadeFrom) * t;
				if (t >= 1f)
				{
					fading = false;
					var done = fadeDone;
					fadeDone = null;
					if (done != null) done();
				}
			}
			if (state == State.Playing && !source.isPlaying)
			{
				// The song played to its end: the next one in the playlist follows, if any.
				if (SongEnded != null) SongEnded();
				// After the last song, PlaySong gets an index past the end and stops the
				// controller; no repeat or shuffle setting is consulted here, unlike Master
				// Audio's controller.
				PlaySong(songIndex + 1);
			}
			Apply();
		}

		// Song settings changed while it plays (loop, volume) and the volumes take effect at once.
		void Apply()
		{
			if (source == null) return;
			if (song != null) source.loop = song.isLoop;
			source.volume = muted ? 0f : _playlistVolume * (song != null ? song.volume : 1f) * MasterAudio.PlaylistMasterVolume;
		}
	}
}
