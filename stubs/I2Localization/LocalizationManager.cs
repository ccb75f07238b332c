// Stand-in for I2 Localization: LocalizationManager, with its languages and terms read from the engine's Resources/I2Languages.json.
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

		// The shipped table in I2's shape: its languages (name and code) and its terms, each with one text a language.
		class LanguageSource { public List<LanguageData> mLanguages; public List<TermData> mTerms; }
		class LanguageData { public string Name, Code; }
		class TermData { public string Term; public string[] Languages; }

		static readonly List<string> languages = new List<string>();
		static readonly List<string> languageCodes = new List<string>();
		static Dictionary<string, string[]> terms;
		static string currentLanguage;

		public static void InitializeIfNeeded()
		{
			if (terms != null) return;
			terms = new Dictionary<string, string[]>();
			string path = Path.Combine(Engine.ResourcesPath, "I2Languages.json");
			if (!File.Exists(path))
			{
				Debug.LogWarning("I2 Localization: no language table at " + path);
				return;
			}
			var source = JsonSerializer.Deserialize<LanguageSource>(File.ReadAllText(path), new JsonSerializerOptions { IncludeFields = true });
			foreach (var language in source.mLanguages) { languages.Add(language.Name); languageCodes.Add(language.Code); }
			foreach (var term in source.mTerms) terms[term.Term] = term.Languages;
			// The table's first language is the starting one here, whereas I2 starts from the
			// saved or the device's language.
			if (currentLanguage == null && languages.Count > 0) currentLanguage = languages[0];
		}

		public static string CurrentLanguage
		{
			get { InitializeIfNeeded(); return currentLanguage; }
			set
			{
				InitializeIfNeeded();
				// Only an exact name from the table is taken and the choice lives only in memory,
				// whereas I2 also accepts close matches and remembers the language across runs.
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
			InitializeIfNeeded();
			return new List<string>(languages);
		}

		public static bool HasLanguage(string Language)
		{
			InitializeIfNeeded();
			return languages.Contains(Language);
		}

		public static string GetLanguageCode(string Language)
		{
			InitializeIfNeeded();
			int i = languages.IndexOf(Language);
			return i < 0 ? string.Empty : languageCodes[i];
		}

		// Null when no loaded language has the code.
		public static string GetLanguageFromCode(string Code, bool exactMatch = true)
		{
			InitializeIfNeeded();
			if (string.IsNullOrEmpty(Code)) return null;
			for (int i = 0; i < languageCodes.Count; i++)
				if (string.Equals(languageCodes[i], Code, StringComparison.OrdinalIgnoreCase)
					|| (!exactMatch && Code.StartsWith(languageCodes[i] + "-", StringComparison.OrdinalIgnoreCase)))
					return languages[i];
			return null;
		}

		// A term the table lacks gives null, as I2 does; RTL fixing does not apply to the shipped languages.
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
			string[] texts;
			if (string.IsNullOrEmpty(Term) || !terms.TryGetValue(Term, out texts)) return false;
			int i = languages.IndexOf(overrideLanguage ?? currentLanguage);
			if (i < 0) return false;
			Translation = texts[i];
			return true;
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
