/*
 * While active, pulses a RectTransform's uniform scale between min and max along a sine of
 * Time.time. autoStart starts the pulse in Start, onEnable starts it on every enable, and disable
 * stops it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex.fx
{
	[AddComponentMenu("FX/Pulse Size UI")]
	[RequireComponent(typeof(RectTransform))]
	public class FxPulse : MonoBehaviour
	{
		public bool autoStart;
		public bool onEnable;
		public float max = 1.05f;
		public float min = 1.00f;
		public float frequency = 0.5f;

		private bool active;
		private Vector3 prevSize;
		private RectTransform rect;
		private float amplitude;
		private float offset;
		
		void Start()
		{
			rect = GetComponent<RectTransform>();
			// This maps sine's -1..1 range onto min..max: with 1.00 and 1.05, amplitude is 0.025
			// and offset 1.025.
			amplitude = (max - min) / 2.0f;
			offset = amplitude + min;

			if (autoStart)
			{
				StartPulse();
			}
		}

		void OnEnable()
		{
			if(onEnable)
			{
				StartPulse();
			}
		}

		void OnDisable()
		{
			StopPulse();
		}
		
		void Update()
		{
			// rect is null until Start runs, so a pulse started on the first enable only takes
			// effect after that.
			if (active && rect != null)
			{
				// frequency is in radians per second, so 0.5 gives one full pulse about every 12.6
				// seconds.
				rect.localScale = Vector3.one * (amplitude * Mathf.Sin(Time.time * frequency) + offset);
			}
		}

		public void StartPulse()
		{
			active = true;
		}

		public void StopPulse()
		{
			active = false;
		}
	}
}
