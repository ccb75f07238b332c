// Stand-in for Koreographer: the Koreography and KoreographyTrack assets (loaded from JSON under Resources).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SonicBloom.Koreo
{
	public class Koreography : ScriptableObject
	{
		[SerializeField] AudioClip sourceClip;
		[SerializeField] int sampleRate = 44100;
		[SerializeField] List<KoreographyTrack> tracks = new List<KoreographyTrack>();

		public AudioClip SourceClip { get { return sourceClip; } }
		public string SourceClipName { get { return sourceClip != null ? sourceClip.name : string.Empty; } }
		public int SampleRate { get { return sampleRate; } }
		internal List<KoreographyTrack> Tracks { get { return tracks; } }

		public KoreographyTrack GetTrackByID(string eventID)
		{
			foreach (var t in tracks)
				if (t != null && t.EventID == eventID) return t;
			return null;
		}
	}

	public class KoreographyTrack : ScriptableObject
	{
		// One event as the asset holds it; "payload" is raw JSON (see PayloadJson).
		[Serializable]
		class EventData
		{
			public int start, end;
			public string payload;
		}

		[SerializeField] string eventID;
		[SerializeField] List<EventData> events = new List<EventData>();
		[NonSerialized] List<KoreographyEvent> built;

		public string EventID { get { return eventID; } }

		// Events sorted by start sample, built once from the asset's data.
		internal List<KoreographyEvent> Events
		{
			get
			{
				if (built == null)
					built = events.Select(d => new KoreographyEvent { StartSample = d.start, EndSample = Math.Max(d.start, d.end), Payload = PayloadJson.Parse(d.payload) })
						.OrderBy(e => e.StartSample).ToList();
				return built;
			}
		}

		public List<KoreographyEvent> GetAllEvents() { return new List<KoreographyEvent>(Events); }

		public bool AddEvent(KoreographyEvent addEvent)
		{
			if (addEvent == null || Events.Contains(addEvent)) return false;
			built.Insert(built.FindLastIndex(e => e.StartSample <= addEvent.StartSample) + 1, addEvent);
			return true;
		}

		public bool RemoveEvent(KoreographyEvent removeEvent) { return Events.Remove(removeEvent); }
	}
}
