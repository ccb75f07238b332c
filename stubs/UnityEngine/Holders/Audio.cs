// Stand-in for Unity: AudioSource (no output; its time runs on the DSP clock while playing), AudioClip, AudioSettings.
using System;

namespace UnityEngine
{
	// A silent clip: an asset states its length in seconds ({"$type": "AudioClip", "length": 180}).
	public class AudioClip : Object
	{
		[NonSerialized] bool loaded;
		public float length { get; private set; }
		public int frequency { get; private set; } = 44100;
		public int channels { get; private set; } = 2;
		public int samples => (int)Math.Round(length * frequency);
		public AudioDataLoadState loadState => loaded ? AudioDataLoadState.Loaded : AudioDataLoadState.Unloaded;
		public bool LoadAudioData() { loaded = true; return true; }
		public bool UnloadAudioData() { loaded = false; return true; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			if (frequency <= 0 || channels <= 0) throw new ArgumentException("Invalid frequency or channel count");
			return new AudioClip { name = name, length = (float)lengthSamples / frequency, channels = channels, frequency = frequency };
		}
	}

	public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, playOnAwake = true;
		public int priority = 128;
		[NonSerialized] bool playing, paused;
		[NonSerialized] double startDsp, basePos;

		static double Now => AudioSettings.dspTime;

		// Position along the clip on the DSP clock; a non-looping clip that has run out stops and rewinds.
		double Position()
		{
			if (!playing) return basePos;
			double now = Now, pos = basePos + (paused || now < startDsp ? 0 : (now - startDsp) * pitch);
			float len = clip != null ? clip.length : 0f;
			if (len > 0f)
			{
				if (loop) pos %= len;
				else if (pos >= len) { playing = paused = false; return basePos = 0; }
			}
			return pos;
		}

		void Seek(double pos)
		{
			float len = clip != null ? clip.length : 0f;
			basePos = Math.Max(0, len > 0f ? Math.Min(pos, len) : pos);
			if (playing && !paused && Now > startDsp) startDsp = Now;
		}

		public bool isPlaying { get { Position(); return playing && !paused; } }
		public float time { get { return (float)Position(); } set { Seek(value); } }
		public int timeSamples
		{
			get { return clip != null ? (int)(Position() * clip.frequency) : 0; }
			set { if (clip != null) Seek((double)value / clip.frequency); }
		}

		public void Play()
		{
			if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
			// A stopped source starts where `time` was put (0 after Stop or the end); a playing one restarts.
			if (playing) basePos = 0;
			playing = true; paused = false; startDsp = Now;
		}
		public void Stop() { playing = paused = false; basePos = 0; }
		public void Pause() { if (!playing || paused) return; basePos = Position(); paused = playing; }
		public void UnPause() { if (!paused) return; paused = false; startDsp = Now; }
		public void PlayOneShot(AudioClip oneShot) { PlayOneShot(oneShot, 1f); }
		public void PlayOneShot(AudioClip oneShot, float volumeScale) { if (oneShot == null) Debug.LogWarning("PlayOneShot was called with a null AudioClip."); }

		void OnEnable() { if (playOnAwake && clip != null && !playing) Play(); }
		void OnDisable() { Stop(); }
	}

	public struct AudioConfiguration { public int dspBufferSize, sampleRate; }

	public static class AudioSettings
	{
		static AudioConfiguration config = new AudioConfiguration { dspBufferSize = 1024, sampleRate = 48000 };
		// The DSP clock runs with the engine's unscaled clock.
		public static double dspTime => Time.realtimeSinceStartupAsDouble;
		public static AudioConfiguration GetConfiguration() { return config; }
		public static bool Reset(AudioConfiguration c)
		{
			if (c.dspBufferSize <= 0 || c.sampleRate <= 0) return false;
			config = c;
			return true;
		}
	}
}
