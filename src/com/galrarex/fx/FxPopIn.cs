/*
 * Scales the object up from zero to newSize over timeToLerp with DOTween's OutBack ease, which
 * overshoots slightly before settling. It runs once in Start, or on every enable when onEnable is
 * set.
 */
using UnityEngine;
using DG.Tweening;

namespace com.galrarex.fx
{
	[AddComponentMenu("FX/Pop In Scale")]
	public class FxPopIn : MonoBehaviour
	{
		public bool onEnable;
		public Vector3 newSize = Vector3.one;
		public float timeToLerp;

		private void Start()
		{
			if(!onEnable)
			{
				PopIn();
			}
		}

		private void OnEnable()
		{
			if(onEnable)
			{
				PopIn();
			}
		}

		private void PopIn()
		{
			transform.localScale = Vector3.zero;
			transform.DOScale(newSize, timeToLerp).SetEase(Ease.OutBack);
		}
	}
}
