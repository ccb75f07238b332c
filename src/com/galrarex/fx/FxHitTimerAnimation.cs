/*
 * Play jumps the object's scale to scaleFactor times its Awake scale and shrinks it linearly
 * toward (1,1,1) over duration seconds. When time runs out, it deactivates the GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex.fx
{
	[AddComponentMenu("FX/Punch Scale UI")]
	[RequireComponent(typeof(Image))]
	public class FxHitTimerAnimation : MonoBehaviour
	{
		public float duration = 10;
		public float scaleFactor = 2.0f;		

		private Vector3 startingSize;
		private bool lerp;
		private float currentTime;
		
		void Awake()
		{
			lerp = false;
			// Computed once in Awake, so changing scaleFactor afterward has no effect.
			startingSize = transform.localScale * scaleFactor;
		}

		public void Play(float t=-1.0f)
		{
			// A non-positive t, including the default -1, keeps the current duration.
			if(t>0.0f)
				duration=t;
			
			transform.localScale = startingSize;
			currentTime = 0;
			lerp = true;
		}

		private void OnDisable()
		{
			lerp = false;
			currentTime = 0;
		}

		void Update()
		{
			if (lerp)
			{
				currentTime += Time.deltaTime;
				if (currentTime > duration)
				{
					currentTime = duration;
					lerp = false;
					gameObject.SetActive(false);
				}

				// With duration 10 and scaleFactor 2 on a unit-scale object, the scale is 1.5
				// after 5 s.
				var alpha = currentTime / duration;
				transform.localScale = Vector3.Lerp(startingSize, Vector3.one, alpha);
			}
		}
	}
}
