// Stand-in for Koreographer's players: an AudioSource visor and the Master Audio PlaylistControllerSuperVisor.
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace SonicBloom.Koreo.Players
{
	// Watches one AudioSource and reports its clip's progress to Koreographer.
	public class AudioSourceVisor
	{
		readonly AudioSource source;
		AudioClip clip;
		int last;

		public AudioSourceVisor(AudioSource source) { this.source = source; }

		public void Update()
		{
			var k = Koreographer.Instance;
			if (k == null || source == null || source.clip == null || !source.isPlaying) return;
			int now = source.timeSamples;
			if (source.clip != clip)
			{
				clip = source.clip;
				k.SetPosition(clip.name, -1);
			}
			else if (now < last)
			{
				// A looping clip wrapped: finish its end, start again from 0. Otherwise it was moved back.
				if (source.loop) { k.Advance(clip.name, clip.samples, true); k.SetPosition(clip.name, -1); }
				else k.SetPosition(clip.name, now);
			}
			k.Advance(clip.name, now, false);
			last = now;
		}

		// The clip was started again from its beginning.
		public void Restart() { clip = null; }

		// The clip played to its end: its remaining events go out.
		public void Finish()
		{
			if (clip != null && Koreographer.Instance != null) Koreographer.Instance.Advance(clip.name, clip.samples, true);
			clip = null;
		}
	}
}

namespace SonicBloom.Koreo.Players.MasterAudio
{
	// Reports every Master Audio PlaylistController's music to Koreographer, frame by frame.
	public class PlaylistControllerSuperVisor : MonoBehaviour, IKoreographedPlayer
	{
		readonly Dictionary<PlaylistController, AudioSourceVisor> visors = new Dictionary<PlaylistController, AudioSourceVisor>();

		void Update()
		{
			var k = Koreographer.Instance;
			if (k != null && k.musicPlaybackController == null) k.musicPlaybackController = this;
			foreach (var pc in PlaylistController.Instances.ToArray())
			{
				if (pc == null || pc.ActiveAudioSource == null) continue;
				if (!visors.TryGetValue(pc, out var v))
				{
					visors[pc] = v = new AudioSourceVisor(pc.ActiveAudioSource);
					pc.SongStarted += v.Restart;
					pc.SongEnded += v.Finish;
				}
				v.Update();
			}
		}

		void OnDestroy()
		{
			var k = Koreographer.Instance;
			if (k != null && ReferenceEquals(k.musicPlaybackController, this)) k.musicPlaybackController = null;
			foreach (var pair in visors)
			{
				pair.Key.SongStarted -= pair.Value.Restart;
				pair.Key.SongEnded -= pair.Value.Finish;
			}
		}

		public int GetSampleTimeForClip(string clipName)
		{
			foreach (var pc in PlaylistController.Instances)
			{
				var s = pc != null ? pc.ActiveAudioSource : null;
				if (s != null && s.clip != null && pc.IsActive && (clipName == null || s.clip.name == clipName)) return s.timeSamples;
			}
			return -1;
		}
	}
}
