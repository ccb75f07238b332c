/*
 * Each time the object is enabled, it slides from its current local position toward that position
 * plus velocity over duration seconds, with an exponential ease-out. On disable it snaps back to
 * the start. OnEnable records the two end points, and Update advances the clock until it reaches
 * duration.
 */
using UnityEngine;

namespace com.galrarex.fx
{
	[AddComponentMenu("FX/Move Ease Out Exponential")]
	public class FxExponentialOut : MonoBehaviour
	{
		public float duration;
		public Vector3 velocity;

		private Vector3 startPosition;
		private Vector3 endPosition;

		private bool lerp;
		private float currentTime;

		private void OnEnable() 
		{
			startPosition = transform.localPosition;
			endPosition = startPosition + velocity;
			currentTime = 0;
			lerp = true;
		}

		private void OnDisable()
		{
			lerp = false;
			currentTime = 0;
			transform.localPosition = startPosition;
		}

		private void Update()
		{
			if (lerp)
			{
				currentTime += Time.deltaTime;
				if (currentTime > duration)
				{
					currentTime = duration;
					lerp = false;
				}

				float time = ExponentialOut();
				transform.localPosition = Vector3.LerpUnclamped(startPosition, endPosition, time);
			}
		}

		private float ExponentialOut()
		{
			// At currentTime equal to duration this gives 1 - 2^-10, about 0.999, so the object
			// stops just short of endPosition. Halfway through it gives 1 - 1/32, about 0.97.
			return -Mathf.Pow(2, -10 * currentTime / duration) + 1;
		}
	}
}
