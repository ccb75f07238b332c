/*
 * Tests for localization, using objects built by hand. Node makes named objects, optionally
 * parented or inactive. Localized makes a TextMeshPro text with an I2 Localize component whose
 * callback points at a component of type T. Layout makes a LocalizationException with an active
 * base child and inactive language children. The first test activates a SplashMenu to set up
 * English, then switches the language through the Localization singleton and checks the texts. The
 * other tests check a missing term and a layout that falls back to its base form. Each test
 * destroys what it built.
 */
using System.Linq;
using com.galrarex;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J26: localization (I2 terms, Localization set up by SplashMenu, DynamicLocalize, SetVersionText, LocalizationException).
[Collection("Game")]
public class LocalizationTests
{
	readonly GameFixture game;

	public LocalizationTests(GameFixture game) { this.game = game; }

	static GameObject Node(string name, GameObject parent = null, bool active = true)
	{
		var go = new GameObject(name);
		// The active flag is set before parenting, so a node made inactive stays off under its
		// parent.
		go.SetActive(active);
		if (parent != null) go.transform.SetParent(parent.transform, false);
		return go;
	}

	// A text localized by term, with the scene's callback component on it.
	static TextMeshProUGUI Localized<T>(string term, string method) where T : MonoBehaviour
	{
		// The text starts inactive so its term and callback are set before activation at the end
		// runs the localization.
		var go = Node(term, null, false);
		var text = go.AddComponent<TextMeshProUGUI>();
		var localize = go.AddComponent<Localize>();
		localize.mTerm = term;
		localize.LocalizeCallBack = new EventCallback { Target = go.AddComponent<T>(), MethodName = method };
		go.SetActive(true);
		return text;
	}

	// A layout with its base form and the given language children (inactive).
	static LocalizationException Layout(params string[] languages)
	{
		var go = Node("Layout", null, false);
		var exception = go.AddComponent<LocalizationException>();
		// The base child is created active under the still-inactive root.
		exception.baseFormat = Node("Base", go);
		foreach (var language in languages) Node(language, go, false);
		return exception;
	}

	[Fact]
	public void TheSplashSetsUpTheLanguageAndTheTextsFollowIt()
	{
		int logged = game.Log.Count;
		// The splash stays inactive until its texts and clips are assigned.
		var splash = Node("Splash", null, false);
		var menu = splash.AddComponent<SplashMenu>();
		menu.inputInstruction = Node("Press", splash).AddComponent<Button>();
		menu.inputInstructionText = Node("PressText", splash).AddComponent<TextMeshProUGUI>();
		menu.loadingText = Node("Loading", splash).AddComponent<TextMeshProUGUI>();
		menu.needleDropClip = Resources.Load<AudioClip>("Audio/FK_SFX_NEEDLE_DROP");
		menu.recordCrackleLoop = Resources.Load<AudioClip>("Audio/FK_SFX_RECORDCRACKLE_LOOP");
		splash.SetActive(true);
		// One frame is enough for the splash to set English and log it.
		Engine.Step();
		Assert.Equal("English", LocalizationManager.CurrentLanguage);
		Assert.Contains("Log: Localization: English (en)", game.Log.Skip(logged));

		var version = Localized<SetVersionText>("VERSION", "OnLocalization");
		Assert.Equal("Version " + Application.version, version.text);
		var language = Localized<DynamicLocalize>("LANGUAGE", "OnModifyLocalization");
		Assert.Equal("Language", language.text);
		Assert.Contains("Log: LOC Language", game.Log.Skip(logged));
		var localization = Singleton<Localization>.Instance;
		// ChangeLanguage returns the new code; two calls go en → ja → en, and the texts follow
		// each switch.
		Assert.Equal("ja", localization.ChangeLanguage());
		Assert.Equal(("言語", "バージョン " + Application.version), (language.text, version.text));
		Assert.Equal("en", localization.ChangeLanguage());
		Assert.Equal("Language", language.text);

		// With English current, activation shows the "en" child and hides both "fr" and the base.
		var layout = Layout("fr", "en");
		layout.gameObject.SetActive(true);
		Assert.True(layout.transform.Find("en").gameObject.activeSelf);
		Assert.False(layout.transform.Find("fr").gameObject.activeSelf);
		Assert.False(layout.baseFormat.activeSelf);
		Assert.DoesNotContain(game.Log.Skip(logged), l => l.StartsWith("Exception") || l.StartsWith("Error"));

		foreach (var go in new[] { splash, version.gameObject, language.gameObject, layout.gameObject }) Object.Destroy(go);
		Engine.Step();
	}

	[Fact]
	public void ATermMissingFromTheTableLeavesNothingInTheText()
	{
		// The known term becomes "Draw!", the unknown one becomes empty, and the literal "|" is
		// kept, so the result is "Draw! |".
		Assert.Equal("Draw! |", Statistic.GenerateStatisticString("<RESULTS_DRAW> <NO_SUCH_TERM>|", null));
		Assert.Null(LocalizationManager.GetTranslation("NO_SUCH_TERM"));

		var version = Localized<SetVersionText>("NO_SUCH_TERM", "OnLocalization");
		version.text = "unchanged";
		// A forced relocalize with a term that has no translation leaves the text as it was.
		version.GetComponent<Localize>().OnLocalize(true);
		Assert.Equal("unchanged", version.text);
		Object.Destroy(version.gameObject);
	}

	[Fact]
	public void ALayoutWithoutTheLanguageGoesBackToItsBaseForm()
	{
		var layout = Layout("fr");
		// The starting state is reversed on purpose; English has no child here, so activation has
		// to bring the base back and hide "fr".
		layout.baseFormat.SetActive(false);
		layout.transform.Find("fr").gameObject.SetActive(true);
		layout.gameObject.SetActive(true);
		Assert.True(layout.baseFormat.activeSelf);
		Assert.False(layout.transform.Find("fr").gameObject.activeSelf);
		Object.Destroy(layout.gameObject);
	}
}
