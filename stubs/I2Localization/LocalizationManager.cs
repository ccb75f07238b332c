// Stand-in for I2 Localization: LocalizationManager, with its terms read from the engine's Resources/I2Languages.json (English).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		public delegate void OnLocalizeCallback();
		public static event OnLocalizeCallback OnLocalizeEvent;

		// The shipped table holds one language; its terms map to English text.
		static readonly string[] languages = { "English" };
		static readonly string[] languageCodes = { "en" };
		static Dictionary<string, string> terms;
		static string currentLanguage;

		public static void InitializeIfNeeded()
		{
			if (terms != null) return;
			terms = new Dictionary<string, string>();
			string path = Path.Combine(Engine.ResourcesPath, "I2Languages.json");
			if (File.Exists(path))
				terms = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
			else
				Debug.LogWarning("I2 Localization: no language table at " + path);
			if (currentLanguage == null) currentLanguage = languages[0];
		}

		public static string CurrentLanguage
		{
			get { InitializeIfNeeded(); return currentLanguage; }
			set
			{
				InitializeIfNeeded();
				if (!HasLanguage(value) || value == currentLanguage) return;
				currentLanguage = value;
				LocalizeAll(true);
			}
		}

		public static string CurrentLanguageCode
		{
			get { return GetLanguageCode(CurrentLanguage); }
			set { string language = GetLanguageFromCode(value); if (language != null) CurrentLanguage = language; }
		}

		public static List<string> GetAllLanguages(bool SkipDisabled = true)
		{
			return new List<string>(languages);
		}

		public static bool HasLanguage(string Language)
		{
			return Array.IndexOf(languages, Language) >= 0;
		}

		public static string GetLanguageCode(string Language)
		{
			int i = Array.IndexOf(languages, Language);
			return i < 0 ? string.Empty : languageCodes[i];
		}

		// Null when no loaded language has the code.
		public static string GetLanguageFromCode(string Code, bool exactMatch = true)
		{
			if (string.IsNullOrEmpty(Code)) return null;
			for (int i = 0; i < languageCodes.Length; i++)
				if (string.Equals(languageCodes[i], Code, StringComparison.OrdinalIgnoreCase)
					|| (!exactMatch && Code.StartsWith(languageCodes[i] + "-", StringComparison.OrdinalIgnoreCase)))
					return languages[i];
			return null;
		}

		// A term the table lacks gives null, as I2 does; RTL fixing does not apply to English.
		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0,
			bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null,
			string overrideLanguage = null)
		{
			string translation;
			TryGetTranslation(Term, out translation, overrideLanguage);
			if (applyParameters) ApplyLocalizationParams(ref translation, localParametersRoot);
			return translation;
		}

		public static bool TryGetTranslation(string Term, out string Translation, string overrideLanguage = null)
		{
			InitializeIfNeeded();
			Translation = null;
			if (string.IsNullOrEmpty(Term)) return false;
			if (overrideLanguage != null && !HasLanguage(overrideLanguage)) return false;
			return terms.TryGetValue(Term, out Translation);
		}

		// Replaces each {[NAME]} with the value a LocalizationParamsManager on root holds for NAME.
		public static void ApplyLocalizationParams(ref string translation, GameObject root)
		{
			if (string.IsNullOrEmpty(translation) || root == null) return;
			foreach (var manager in root.GetComponents<LocalizationParamsManager>())
				translation = manager.ApplyTo(translation);
		}

		public static void LocalizeAll(bool Force = false)
		{
			OnLocalizeEvent?.Invoke();
		}
	}
}
