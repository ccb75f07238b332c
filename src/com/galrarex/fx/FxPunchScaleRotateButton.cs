/*
 * On UI selection, punch-rotates the target around z by up to rotationMax degrees and scales it to
 * 1.3. On deselection, it completes those tweens at once and scales the target back to 1. The
 * target defaults to this object's transform.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace com.galrarex.fx
{
	[AddComponentMenu("FX/Punch Rotate + Scale UI")]
	public class FxPunchScaleRotateButton : UIBehaviour, ISelectHandler, IDeselectHandler
	{
		public Transform target;
		public float rotationMax = 15;
		public float elasticity = 0.6f;
		public float selectDuration = 0.5f;
		public float deselectDuration = 0.2f;

		private Tweener t1;
		private Tweener t2;

		protected override void OnEnable ()
		{
			if (target == null) {
				target = this.transform;
			}
			base.OnEnable ();
		}

		public void OnSelect (BaseEventData eventData)
		{
			t1 = target.DOPunchRotation (new Vector3 (0, 0, rotationMax), selectDuration, 10, elasticity);
			t2 = target.DOScale (1.3f, selectDuration);
		}

		public void OnDeselect (BaseEventData eventData)
		{
			// Kill(true) completes each tween before killing it, so the scale jumps to 1.3 before
			// the tween back to 1 starts.
			t1.Kill (true);
			t2.Kill (true);
			target.DOScale (1f, deselectDuration);
		}
	}
}
