using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace com.galrarex {
	/// <summary>
	/// Chooses the game's language among those I2 has loaded; callers keep the code in GameState.
	/// </summary>
	public class Localization : MonoBehaviour {
		public void Init() {
			LocalizationManager.InitializeIfNeeded();
			List<string> languages = LocalizationManager.GetAllLanguages();
			// Falls back to the first loaded language when the current one is not among them.
			if (languages.Count > 0 && !languages.Contains(LocalizationManager.CurrentLanguage)) {
				LocalizationManager.CurrentLanguage = languages[0];
			}
			Debug.LogFormat("Localization: {0} ({1})", LocalizationManager.CurrentLanguage, LocalizationManager.CurrentLanguageCode);
		}

		/// <summary>
		/// Steps to the next loaded language, wrapping round, and returns its code.
		/// </summary>
		public string ChangeLanguage() {
			List<string> languages = LocalizationManager.GetAllLanguages();
			if (languages.Count > 0) {
				int next = (languages.IndexOf(LocalizationManager.CurrentLanguage) + 1) % languages.Count;
				LocalizationManager.CurrentLanguage = languages[next];
			}
			return LocalizationManager.CurrentLanguageCode;
		}

		/// <summary>
		/// A code with no loaded language leaves the language unchanged.
		/// </summary>
		public void ChangeLanguage(string languageCode) {
			string language = LocalizationManager.GetLanguageFromCode(languageCode);
			if (LocalizationManager.HasLanguage(language)) {
				LocalizationManager.CurrentLanguage = language;
			}
		}
	}
}
