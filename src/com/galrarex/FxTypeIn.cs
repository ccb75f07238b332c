using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex {
	/// <summary>
	/// Types finalString into the label on this object (TextMesh Pro or legacy Text) a character at
	/// a time, charactersPerSecond fast, on unscaled time so it also types in a paused game.
	/// </summary>
	public class FxTypeIn : MonoBehaviour {
		public bool playOnEnable = true;
		public string finalString;
		public float charactersPerSecond = 40f;

		public bool isAnimating { get; private set; }

		float typed;

		void OnEnable() {
			if (playOnEnable)
				Play();
		}

		void OnDisable() {
			Stop(true);
		}

		// With no finalString set, the label's current text is what gets typed.
		public void Play() {
			if (string.IsNullOrEmpty(finalString))
				finalString = GetText();
			typed = 0;
			isAnimating = true;
			SetText(string.Empty);
		}

		public void Play(string text) {
			finalString = text;
			Play();
		}

		/// <summary>
		/// Stops typing; complete shows the whole string, otherwise the text stays as far as it got.
		/// </summary>
		public void Stop(bool complete) {
			if (isAnimating && complete)
				SetText(finalString);
			isAnimating = false;
		}

		void Update() {
			if (!isAnimating)
				return;
			string s = finalString ?? string.Empty;
			typed += charactersPerSecond * Time.unscaledDeltaTime;
			int n = Mathf.Min(s.Length, (int)typed);
			SetText(s.Substring(0, n));
			if (n >= s.Length)
				isAnimating = false;
		}

		string GetText() {
			var tmp = GetComponent<TMP_Text>();
			if (tmp != null) return tmp.text;
			var text = GetComponent<Text>();
			return text != null ? text.text : string.Empty;
		}

		void SetText(string s) {
			var tmp = GetComponent<TMP_Text>();
			if (tmp != null) tmp.text = s;
			var text = GetComponent<Text>();
			if (text != null) text.text = s;
		}
	}
}
