using UnityEngine;

namespace com.galrarex {
	/// <summary>
	/// Strobe lights around a dancer: while enabled, the renderers under this object flash on and
	/// off every interval seconds; disabled, they stay dark.
	/// </summary>
	public class StrobeEffect : MonoBehaviour {
		public float interval = 0.08f;

		public bool IsStrobing { get; private set; }

		Renderer[] lights;
		float timer;
		bool lit;

		void Awake() {
			lights = GetComponentsInChildren<Renderer>(true);
			SetLit(false);
		}

		public void EnableStrobe(bool enable) {
			IsStrobing = enable;
			timer = 0;
			SetLit(enable);
		}

		void Update() {
			if (!IsStrobing)
				return;
			timer += Time.deltaTime;
			if (timer >= interval) {
				timer -= interval;
				SetLit(!lit);
			}
		}

		void SetLit(bool value) {
			lit = value;
			if (lights == null)
				return;
			foreach (var r in lights)
				r.enabled = value;
		}
	}
}
