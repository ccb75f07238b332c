/*
 * On every enable, snaps a RectTransform to startScale and bounces it down to its Awake scale over
 * duration. Run stops any running animation before starting a new one, so only one coroutine
 * drives the scale. A duration of zero or less just sets the original scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex.fx
{
	[AddComponentMenu("FX/Slap Down UI")]
	[RequireComponent(typeof(RectTransform))]
	public class FxSlapDown : MonoBehaviour
	{
		public Vector3 startScale = new Vector3(1.25f, 1.25f, 1.25f);
		public float duration = 0.5f;

		private RectTransform rt;
		private Vector3 origScale;

		private Coroutine runRoutine;

		void Awake()
		{
			rt = GetComponent<RectTransform>();
			// Captured once in Awake; it is the resting scale every run returns to.
			origScale = rt.localScale;
		}

		void OnEnable()
		{
			Run();
		}

		public void Run(float newDuration)
		{
			duration = newDuration;
			Run();
		}

		public void Run()
		{
			if (runRoutine != null)
			{
				StopCoroutine(runRoutine);
				runRoutine = null;
			}

			if (duration > 0)
			{
				runRoutine = StartCoroutine(RunRoutine());	
			}
			else
			{
				rt.localScale = origScale;
			}
		}

		private IEnumerator RunRoutine()
		{
			var t = 0.0f;
			while (t <= duration)
			{
				// Lerp goes from startScale to origScale, so a bounce ease value of 0 means full
				// startScale and 1 means resting size.
				rt.localScale = Vector3.Lerp(startScale, origScale, Easing.EaseOut(t / duration, EaseType.Bounce));
				t += Time.deltaTime;
				yield return null;
			}
			// The loop's last step can use a t slightly below duration, so the resting scale is
			// set explicitly at the end.
			rt.localScale = origScale;
			runRoutine = null;
		}
	}
}
