/*
 * Fades a CanvasGroup from alpha 0 to 1 over duration each time the object is enabled. It uses
 * real time, so the fade still runs when Time.timeScale is zero. Update adds the real seconds
 * between frames, and Stop or disable makes the group fully visible at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex.fx
{
	[AddComponentMenu("FX/Fade CanvasGroup UI")]
	[RequireComponent(typeof(CanvasGroup))]
	public class FxFadeInOutCanvasGroup : MonoBehaviour
	{
		private CanvasGroup canvas;
		public float duration = 0.3f;

		private bool lerp;
		private float currentTime;
		private float lastTime;

		private void Awake()
		{
			canvas = GetComponent<CanvasGroup> ();
		}

		private void OnEnable()
		{
			canvas.alpha = 0;
			lerp = true;
			currentTime = 0;
			lastTime = 0;
		}

		private void OnDisable()
		{
			canvas.alpha = 1;
			lerp = false;
			currentTime = 0;
			lastTime = 0;
		}

		// Ends the fade with the group fully visible.
		public void Stop()
		{
			canvas.alpha = 1;
			lerp = false;
		}

		private void Update()
		{
			// A lastTime of 0 marks the first frame after enabling: it is set to the current time
			// here, so that frame adds no time.
			if (lastTime == 0) 
			{
				lastTime = Time.realtimeSinceStartup;
			}

			if (lerp)
			{
				currentTime += Time.realtimeSinceStartup - lastTime;
				if (currentTime > duration)
				{
					currentTime = duration;
					lerp = false;
				}

				// Alpha rises linearly, so 0.15 s into a 0.3 s fade gives alpha 0.5.
				var time = currentTime/duration;
				canvas.alpha = time;

				lastTime = Time.realtimeSinceStartup;
			}
		}
	}
}
