// Stand-in for Koreographer: the Koreographer component (loaded Koreography, callbacks per event ID, dispatch as the music plays).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SonicBloom.Koreo
{
	public delegate void KoreographyEventCallbackWithTime(KoreographyEvent koreoEvent, int sampleTime, int sampleDelta, DeltaSlice deltaSlice);

	// A music player that can tell where a clip is playing (-1 when it is not).
	public interface IKoreographedPlayer
	{
		int GetSampleTimeForClip(string clipName);
	}

	public class Koreographer : MonoBehaviour
	{
		static Koreographer instance;
		public static Koreographer Instance { get { return instance; } }

		[SerializeField] float eventDelayInSeconds;
		public float EventDelayInSeconds { get { return eventDelayInSeconds; } set { eventDelayInSeconds = value; } }

		internal IKoreographedPlayer musicPlaybackController;
		readonly List<Koreography> loaded = new List<Koreography>();
		readonly Dictionary<string, List<KoreographyEventCallbackWithTime>> callbacks = new Dictionary<string, List<KoreographyEventCallbackWithTime>>();
		// Per clip: the (delayed) sample up to which events were dispatched.
		readonly Dictionary<string, int> processed = new Dictionary<string, int>();

		void Awake()
		{
			if (instance != null && instance != this) Debug.LogWarning("A second Koreographer was found; the first stays in use.");
			else instance = this;
		}

		void OnDestroy() { if (instance == this) instance = null; }

		public void LoadKoreography(Koreography koreo)
		{
			if (koreo != null && !loaded.Contains(koreo)) loaded.Add(koreo);
		}

		public void UnloadKoreography(Koreography koreo) { loaded.Remove(koreo); }

		public void GetAllLoadedKoreography(List<Koreography> listToFill)
		{
			listToFill.Clear();
			listToFill.AddRange(loaded);
		}

		public Koreography GetKoreographyAtIndex(int index) { return index >= 0 && index < loaded.Count ? loaded[index] : null; }

		public int GetNumLoadedKoreography() { return loaded.Count; }

		public void RegisterForEventsWithTime(string eventID, KoreographyEventCallbackWithTime callback)
		{
			if (string.IsNullOrEmpty(eventID) || callback == null) return;
			if (!callbacks.TryGetValue(eventID, out var list)) callbacks[eventID] = list = new List<KoreographyEventCallbackWithTime>();
			list.Add(callback);
		}

		public void UnregisterForAllEvents(object obj)
		{
			foreach (var list in callbacks.Values) list.RemoveAll(cb => cb.Target == obj);
		}

		// The playing music's sample time for the clip, less the event delay; -1 when it is not playing.
		public static int GetSampleTime(string clipName = null)
		{
			var k = instance;
			if (k == null || k.musicPlaybackController == null) return -1;
			int s = k.musicPlaybackController.GetSampleTimeForClip(clipName);
			return s < 0 ? -1 : s - k.DelaySamples(clipName);
		}

		int DelaySamples(string clipName)
		{
			foreach (var k in loaded)
				if (k != null && (clipName == null || k.SourceClipName == clipName)) return (int)(eventDelayInSeconds * k.SampleRate);
			return 0;
		}

		// Called by a music player when a clip (re)starts or jumps: dispatching goes on from this sample.
		internal void SetPosition(string clipName, int sample) { processed[clipName] = sample - DelaySamples(clipName); }

		// Called by a music player each frame: dispatches the events whose start sample the clip's delayed
		// time passed since the last call. atEnd: the clip ended at `sample`, so everything up to it goes.
		internal void Advance(string clipName, int sample, bool atEnd)
		{
			if (!processed.TryGetValue(clipName, out int from)) from = -1 - DelaySamples(clipName);
			int to = atEnd ? sample : sample - DelaySamples(clipName);
			if (to <= from) return;
			processed[clipName] = to;
			foreach (var koreo in loaded.ToArray())
			{
				if (koreo == null || koreo.SourceClipName != clipName) continue;
				foreach (var track in koreo.Tracks.ToArray())
				{
					if (track == null || track.EventID == null || !callbacks.TryGetValue(track.EventID, out var list) || list.Count == 0) continue;
					foreach (var evt in track.Events.ToArray())
					{
						if (evt.StartSample <= from || evt.StartSample > to) continue;
						foreach (var cb in list.ToArray())
							if (list.Contains(cb))
								try { cb(evt, to, to - from, new DeltaSlice()); } catch (Exception e) { Debug.LogException(e); }
					}
				}
			}
		}
	}
}
