// Stand-in for I2 Localization: the Localize component, which puts its term's translation on the Text/TextMeshProUGUI beside it.
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		public string mTerm = string.Empty;
		public string mTermSecondary = string.Empty;
		public EventCallback LocalizeCallBack = new EventCallback();

		// Set while the callback runs; the callback may change MainTranslation before it is shown.
		public static string MainTranslation, SecondaryTranslation;
		public static string CallBackTerm, CallBackSecondaryTerm;
		public static Localize CurrentLocalizeComponent;

		public string Term
		{
			get { return mTerm; }
			set { SetTerm(value); }
		}

		void OnEnable()
		{
			LocalizationManager.OnLocalizeEvent += OnLanguageChanged;
			OnLocalize();
		}

		void OnDisable()
		{
			LocalizationManager.OnLocalizeEvent -= OnLanguageChanged;
		}

		void OnLanguageChanged()
		{
			OnLocalize(true);
		}

		public void SetTerm(string primary)
		{
			mTerm = primary;
			OnLocalize(true);
		}

		// A term with no translation leaves the text as it is.
		public void OnLocalize(bool Force = false)
		{
			if (!Force && !isActiveAndEnabled) return;
			if (string.IsNullOrEmpty(mTerm)) return;
			string main, secondary;
			LocalizationManager.TryGetTranslation(mTerm, out main);
			LocalizationManager.TryGetTranslation(mTermSecondary, out secondary);
			MainTranslation = main;
			SecondaryTranslation = secondary;
			CallBackTerm = mTerm;
			CallBackSecondaryTerm = mTermSecondary;
			CurrentLocalizeComponent = this;
			LocalizeCallBack.Execute(this);
			main = MainTranslation;
			CurrentLocalizeComponent = null;
			LocalizationManager.ApplyLocalizationParams(ref main, gameObject);
			if (string.IsNullOrEmpty(main)) return;
			var tmp = GetComponent<TextMeshProUGUI>();
			if (tmp != null) { tmp.text = main; return; }
			var text = GetComponent<Text>();
			if (text != null) text.text = main;
		}
	}

	// A method picked by name on a target component, as the inspector wires it.
	[Serializable]
	public class EventCallback
	{
		public MonoBehaviour Target;
		public string MethodName = string.Empty;

		public void Execute(UnityEngine.Object Sender = null)
		{
			if (Target == null || string.IsNullOrEmpty(MethodName)) return;
			var method = Target.GetType().GetMethod(MethodName,
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (method != null) method.Invoke(Target, null);
			else Debug.LogWarning("I2 Localization: no method " + MethodName + " on " + Target.GetType().Name);
		}
	}
}
