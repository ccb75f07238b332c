using UnityEngine;

namespace com.galrarex {
	/// <summary>
	/// A move category's effect, started by activating its object. End stops its particles from
	/// emitting and hides it once the last ones have had endDuration seconds to fade.
	/// </summary>
	public class VFXAnimator : MonoBehaviour {
		public float endDuration = 0.5f;

		void OnEnable() {
			CancelInvoke("Hide");
			foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
				ps.Play();
		}

		public void End() {
			foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
				ps.Stop();
			if (endDuration > 0 && gameObject.activeInHierarchy)
				Invoke("Hide", endDuration);
			else
				Hide();
		}

		void Hide() {
			gameObject.SetActive(false);
		}
	}
}
