using UnityEngine;

namespace com.galrarex {
	/// <summary>
	/// Hue, saturation and lightness offsets for the graphic on this object (0 leaves it as drawn;
	/// saturation -1 is grey, lightness -1 black and +1 white). AnimateTo moves all three to new
	/// values after a delay, over a duration, on unscaled time.
	/// </summary>
	public class HueSaturationLightness : MonoBehaviour {
		public float hue;
		public float saturation;
		public float lightness;

		Vector3 from, to;
		float delay, duration, time = -1f;

		Vector3 hsl {
			get { return new Vector3(hue, saturation, lightness); }
			set { hue = value.x; saturation = value.y; lightness = value.z; }
		}

		public void AnimateTo(Vector3 target, float duration, float delay) {
			from = hsl;
			to = target;
			this.duration = duration;
			this.delay = delay;
			time = 0;
			if (duration <= 0 && delay <= 0)
				Finish();
		}

		void Update() {
			if (time < 0)
				return;
			time += Time.unscaledDeltaTime;
			if (time < delay)
				return;
			if (time >= delay + duration)
				Finish();
			else
				hsl = Vector3.Lerp(from, to, (time - delay) / duration);
		}

		void Finish() {
			hsl = to;
			time = -1f;
		}
	}
}
