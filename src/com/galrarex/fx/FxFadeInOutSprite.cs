/*
 * Each time the object is enabled, it jumps to its Awake position plus movement and tweens back to
 * that position over duration with DOTween. Meanwhile the sprite fades from clear white to opaque
 * in half that time.
 */
using UnityEngine;
using DG.Tweening;

namespace com.galrarex.fx
{
	[AddComponentMenu("FX/Fade Sprite")]
	[RequireComponent(typeof(SpriteRenderer))]
	public class FxFadeInOutSprite : MonoBehaviour
	{
		public Vector3 movement;
		public float duration;

		private SpriteRenderer	spriteRenderer;
		private Vector3			origin;
		private Vector3			start;

		private void Awake()
		{
			// The origin is recorded once, so every enable returns to the same point even if the
			// object was moved in between.
			origin = transform.localPosition;
			spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		}

		private void OnEnable()
		{
			spriteRenderer.color = new Color(1, 1, 1, 0);
			// Any tween still running on the transform from an earlier enable is killed, so it
			// can't compete with the new move.
			transform.DOKill();
			start = origin + movement;
			transform.localPosition = start;
			transform.DOLocalMove(origin, duration);
			spriteRenderer.DOFade(1, duration / 2.0f);
		}
	}
}
