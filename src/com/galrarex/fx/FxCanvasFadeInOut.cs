using UnityEngine;

namespace com.galrarex.fx
{
	/// <summary>
	/// Pulses a CanvasGroup while enabled: its alpha swings between minAlpha and 1, one full swing
	/// every period seconds of real time. Stop ends the pulse with the group fully visible.
	/// </summary>
	[AddComponentMenu("FX/Fade In Out CanvasGroup Loop")]
	[RequireComponent(typeof(CanvasGroup))]
	public class FxCanvasFadeInOut : MonoBehaviour
	{
		public float period = 1f;
		public float minAlpha = 0f;

		private CanvasGroup canvas;
		private bool pulsing;
		private float currentTime;

		private void Awake()
		{
			canvas = GetComponent<CanvasGroup>();
		}

		private void OnEnable()
		{
			pulsing = true;
			currentTime = 0;
		}

		public void Stop()
		{
			pulsing = false;
			if (canvas != null)
			{
				canvas.alpha = 1;
			}
		}

		private void Update()
		{
			if (!pulsing || canvas == null)
			{
				return;
			}
			currentTime += Time.unscaledDeltaTime;
			// Starts clear, is fully visible half way through the period, then fades again.
			float t = period > 0 ? (currentTime / period) % 1f : 0;
			float swing = 1f - Mathf.Abs(2f * t - 1f);
			canvas.alpha = Mathf.Lerp(minAlpha, 1f, swing);
		}
	}
}
