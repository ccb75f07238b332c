/*
 * Once enabled, waits delay seconds, cross-fades the UI Graphic's alpha to zero over duration, and
 * then either destroys or deactivates the GameObject.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace com.galrarex.fx
{
	[AddComponentMenu("FX/Fade OUT Graphic UI")]
	[RequireComponent(typeof(CanvasRenderer))]
	public class FxFadeOut : MonoBehaviour
	{
		private Graphic graphic;
		public float delay = 1.0f;
		public float duration = 1.0f;
		public bool destroy = false;

		private void Awake()
		{
			graphic = GetComponent<Graphic>();
		}

		private void OnEnable()
		{
			// Without a Graphic on the object, nothing runs and the object stays active.
			if (graphic)
			{
				StartCoroutine(DoFade());
			}
		}

		private IEnumerator DoFade()
		{
			yield return new WaitForSeconds(delay);

			graphic.CrossFadeAlpha(0, duration, false);

			// This second wait matches the fade length, so the object is removed only after the
			// fade has finished.
			yield return new WaitForSeconds(duration);

			if (destroy)
			{
				Destroy(gameObject);	
			}
			else
			{
				gameObject.SetActive(false);
			}

		}
	}
}
