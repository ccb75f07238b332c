using UnityEngine;

namespace com.galrarex.fx
{
	/// <summary>
	/// On enable, moves the UI element by velocity and fades its CanvasGroup from opaque to clear,
	/// both over duration seconds. Disabling puts it back and makes it opaque for the next use.
	/// </summary>
	[AddComponentMenu("FX/Move And Fade UI")]
	public class FxMoveAndFadeUI : MonoBehaviour
	{
		public float duration = 1;
		public Vector3 velocity;

		private CanvasGroup canvas;
		private Vector3 startPosition;
		private bool lerp;
		private float currentTime;

		private void OnEnable()
		{
			canvas = GetComponent<CanvasGroup>();
			if (canvas == null)
			{
				canvas = gameObject.AddComponent<CanvasGroup>();
			}
			startPosition = transform.localPosition;
			currentTime = 0;
			lerp = true;
			canvas.alpha = 1;
		}

		private void OnDisable()
		{
			lerp = false;
			transform.localPosition = startPosition;
			if (canvas != null)
			{
				canvas.alpha = 1;
			}
		}

		private void Update()
		{
			if (!lerp)
			{
				return;
			}
			currentTime += Time.deltaTime;
			if (currentTime >= duration)
			{
				currentTime = duration;
				lerp = false;
			}
			float time = duration > 0 ? currentTime / duration : 1;
			transform.localPosition = startPosition + velocity * time;
			canvas.alpha = 1 - time;
		}
	}
}
