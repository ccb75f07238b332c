// Stand-in for Unity: UnityEngine.Video (VideoPlayer keeps its play state; its time runs on the unscaled clock; no frames are decoded).
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
	public class VideoClip : Object
	{
		public double length;
	}

	public class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public VideoClip clip;
		public bool isLooping, playOnAwake = true;
		public event EventHandler loopPointReached;
		[NonSerialized] bool playing, paused;
		[NonSerialized] double startedAt, basePos;

		static readonly List<WeakReference<VideoPlayer>> all = new List<WeakReference<VideoPlayer>>();
		static VideoPlayer() { Engine.PreUpdate += CheckEnds; }
		public VideoPlayer() { all.Add(new WeakReference<VideoPlayer>(this)); }
		static double Now => Time.realtimeSinceStartupAsDouble;

		public double length => clip != null ? clip.length : 0;
		public bool isPlaying => playing && !paused;
		public bool isPaused => paused;
		public double time
		{
			get { return playing && !paused ? basePos + (Now - startedAt) : basePos; }
			set { basePos = value; startedAt = Now; }
		}

		public void Play()
		{
			if (!isActiveAndEnabled || isPlaying) return;
			if (!playing) basePos = 0;
			playing = true; paused = false; startedAt = Now;
		}
		public void Pause() { if (!playing || paused) return; basePos = time; paused = true; }
		public void Stop() { playing = paused = false; basePos = 0; }

		// Reaching the end raises loopPointReached, then wraps when looping or stops.
		static void CheckEnds()
		{
			all.RemoveAll(w => !w.TryGetTarget(out var v) || v.destroyed);
			foreach (var w in all.ToArray())
			{
				if (!w.TryGetTarget(out var v) || !v.isPlaying || v.length <= 0 || v.time < v.length) continue;
				if (v.isLooping) { v.basePos = v.time % v.length; v.startedAt = Now; }
				else { v.basePos = v.length; v.playing = false; }
				v.loopPointReached?.Invoke(v);
			}
		}

		void OnEnable() { if (playOnAwake) Play(); }
		void OnDisable() { Stop(); }
	}
}
