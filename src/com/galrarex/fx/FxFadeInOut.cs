/*
 * On enable, fades the Graphic on this object from transparent to opaque over duration seconds. On
 * disable, it sets the Graphic opaque and starts a fade back to zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex.fx
{
	[AddComponentMenu("FX/Fade Graphic UI")]
	[RequireComponent(typeof(CanvasRenderer))]
	public class FxFadeInOut : MonoBehaviour
	{
		private Graphic graphic;
		private Text text;
		public float duration = 0.3f;

		private void Awake()
		{
			graphic = GetComponent<Graphic>();
		}

		private void OnEnable()
		{
			// Alpha is forced to 0 first, so the cross-fade always starts from fully transparent.
			graphic.canvasRenderer.SetAlpha (0);
			graphic.CrossFadeAlpha (1, duration, false);
		}

		private void OnDisable()
		{
			graphic.canvasRenderer.SetAlpha (1);
			graphic.CrossFadeAlpha (0, duration, false);
		}
	}
}
