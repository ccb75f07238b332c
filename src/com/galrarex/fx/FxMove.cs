/*
 * On every enable, after delay seconds, slides the object along direction over duration seconds,
 * with optional ease-in, ease-out or both. With moveFrom set, it instead starts at origin +
 * direction and slides back to the origin. OnEnable sets the end points and uses Waiters to start
 * the timed lerp that Update runs. Disable returns the object to the origin.
 */
using UnityEngine;

namespace com.galrarex.fx
{
	[AddComponentMenu("FX/Move")]
	public class FxMove : MonoBehaviour
	{
		public Vector3 direction;
		public bool moveFrom;
		public bool easeIn;
		public bool easeOut;
		public float delay = 1;
		public float duration = 1;

		private Vector3 originPosition;
		private Vector3 startPosition;
		private Vector3 endPosition;
		private bool originSet;

		private bool lerp;
		private float currentTime;

		private void Start() {
			lerp = false;
		}

		private void OnEnable()
		{
			// The origin is captured only on the first enable, so later runs start from the same
			// point.
			if (!originSet)
			{
				originPosition = transform.localPosition;
				originSet = true;
			}

			startPosition = moveFrom ? originPosition + direction : (originPosition);
			if (moveFrom)
			{
				transform.localPosition = startPosition;
			}
			// With moveFrom the path runs from origin+direction to origin; without it, from origin
			// to origin+direction.
			endPosition = moveFrom ? startPosition - direction : startPosition + direction;
			
			Waiters.Wait (delay).Then (() => {
				lerp = true;
				currentTime = 0;
			});
		}

		private void OnDisable()
		{
			lerp = false;
			currentTime = 0;
			transform.localPosition = originPosition;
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

				var time = currentTime / duration;

				if (easeIn && easeOut)
				{
					// Both eases together use smoothstep, so 0.25 becomes 0.15625.
					time = time * time * (3.0f - 2.0f * time);
				}
				else if (easeIn)
				{
					// Ease-in alone uses a quarter cosine: it starts slowly and reaches full speed
					// at the end.
					time = 1.0f - Mathf.Cos(time * Mathf.PI * 0.5f);
				}
				else if (easeOut)
				{
					time = Mathf.Sin(time * Mathf.PI * 0.5f);
				}

				transform.localPosition = Vector3.Lerp (startPosition, endPosition, time);
			}
		}
	}
}
