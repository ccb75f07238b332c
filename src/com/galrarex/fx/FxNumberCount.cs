/*
 * Animates a UI Text counting from one number to another over duration seconds. Add raises the
 * target and restarts the count from the value currently shown, or from zero when reset is true.
 * If onEnable is set, enabling counts up from zero to the number already in the text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex.fx
{
	[AddComponentMenu("FX/Count Up Number UI")]
	[RequireComponent(typeof(Text))]
	public class FxNumberCount : MonoBehaviour
	{
		public Text txt { get; set; }
		public float duration = 1.0f;
		public bool onEnable = true;

		private float txtAnimTimer;
		private float newValue;
		private float lastValue;
		private float currentValue;

		void Awake()
		{
			txt = GetComponent<Text>();
		}

		public void Add(float v, bool reset=false)
		{
			if(!reset)
			{
				lastValue = currentValue;
			}
			else
			{
				txt.text = "0";
				lastValue = 0;
				currentValue = 0;
				newValue = 0;
			}

			newValue += v;
			txtAnimTimer = 0;
		} 

		void OnEnable()
		{
			if(onEnable)
			{
				// float.Parse throws a FormatException if the text is not a number.
				var v = float.Parse(txt.text);

				lastValue = 0;
				currentValue = 0;
				newValue = 0;
				Add(v);
			}
		}

		void Update()
		{
			// Once the timer passes duration, Update stops writing the text until Add resets the
			// timer.
			if (txtAnimTimer > duration)
				return;
			
			txtAnimTimer += Time.deltaTime;
			var time = txtAnimTimer/duration;
			
			// Mathf.Lerp clamps time, so the frame that passes duration shows newValue exactly.
			currentValue = Mathf.Lerp(lastValue, newValue, time);
			// Truncated to an int and shown with group separators and no decimals, so 1234.7 shows
			// as 1,234 under an English culture.
			txt.text = ((int)currentValue).ToString("N0");
		}
	}
}
