using UnityEngine;

namespace com.galrarex.fx
{
	/// <summary>
	/// Once enabled, waits delay seconds, then slides the object by direction over duration
	/// seconds; with hide set, the object is then deactivated. Disabling puts it back where it
	/// started.
	/// </summary>
	[AddComponentMenu("FX/Toaster")]
	public class FxToaster : MonoBehaviour
	{
		public float delay = 1;
		public float duration = 0.25f;
		public Vector3 direction;
		public bool hide;

		private Vector3 startPosition;
		private float currentTime;

		private void OnEnable()
		{
			startPosition = transform.localPosition;
			currentTime = 0;
		}

		private void OnDisable()
		{
			transform.localPosition = startPosition;
		}

		private void Update()
		{
			currentTime += Time.deltaTime;
			float t = duration > 0 ? Mathf.Clamp01((currentTime - delay) / duration) : (currentTime >= delay ? 1 : 0);
			transform.localPosition = startPosition + direction * t;
			if (t >= 1 && hide)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
