using System.Collections.Generic;
using UnityEngine;

namespace Galrarex
{
	/// <summary>
	/// Values stamped with Time.time as they are added, oldest first.
	/// </summary>
	public class TimedSequence<T>
	{
		readonly List<float> times = new List<float>();
		readonly List<T> values = new List<T>();

		public int Count
		{
			get { return values.Count; }
		}

		public T this[int index]
		{
			get { return values[index]; }
		}

		public void Add(T value)
		{
			times.Add(Time.time);
			values.Add(value);
		}

		public void Clear()
		{
			times.Clear();
			values.Clear();
		}

		public T Newest()
		{
			return values[values.Count - 1];
		}

		// Time of the newest entry; minus infinity when empty, so it counts as long ago.
		public float LastTimestamp()
		{
			return times.Count > 0 ? times[times.Count - 1] : float.NegativeInfinity;
		}

		// Time between the two newest entries; infinity with fewer than two.
		public float GetLastDelta()
		{
			int n = times.Count;
			return n > 1 ? times[n - 1] - times[n - 2] : float.PositiveInfinity;
		}

		public void ClearOlderThan(float time)
		{
			int keepFrom = 0;
			while (keepFrom < times.Count && times[keepFrom] < time)
				keepFrom++;
			times.RemoveRange(0, keepFrom);
			values.RemoveRange(0, keepFrom);
		}

		public List<T> FindElementsLaterThan(float time)
		{
			return GetElementsInRange(time, float.PositiveInfinity);
		}

		// Entries stamped from start (included) to end (excluded), oldest first.
		public List<T> GetElementsInRange(float start, float end)
		{
			var result = new List<T>();
			for (int i = 0; i < times.Count; i++)
			{
				if (times[i] >= start && times[i] < end)
					result.Add(values[i]);
			}
			return result;
		}
	}
}
