using com.galrarex;
using com.galrarex.fx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Builds the chorus mini-game as a dance or calibration scene holds it (J16, J23).
static class ChorusScene
{
	static GameObject Node(string name, Transform parent)
	{
		var go = new GameObject(name);
		go.AddComponent<RectTransform>();
		go.transform.SetParent(parent, false);
		return go;
	}

	// A bar: child 0 its frame, child 1 its row of 16 segments; a chorus segment holds bottom, top and label
	// images, a lead-in segment is one image.
	static RectTransform Bar(string name, Transform parent, bool leadIn = false)
	{
		var bar = Node(name, parent);
		bar.AddComponent<CanvasGroup>();
		Node("Frame", bar.transform);
		var row = Node("Segments", bar.transform);
		for (int i = 0; i < 16; i++)
		{
			var segment = Node("Segment" + i, row.transform);
			if (leadIn) segment.AddComponent<Image>();
			else foreach (var part in new[] { "Bottom", "Top", "Label" }) Node(part, segment.transform).AddComponent<Image>();
		}
		return (RectTransform)bar.transform;
	}

	static ChorusGame.ChorusResultsUI Results(GameObject panel)
	{
		return new ChorusGame.ChorusResultsUI
		{
			icon = Node("Icon", panel.transform).AddComponent<Image>(),
			bonusLabel = Node("Bonus", panel.transform).AddComponent<TextMeshProUGUI>(),
			detailsLabel = Node("Details", panel.transform).AddComponent<TextMeshProUGUI>(),
		};
	}

	// bars: the eight bars a dance mode's chorus data fills; none when the game builds its bars from Koreography.
	public static ChorusGame Build(int bars)
	{
		var go = new GameObject("ChorusGame");
		go.SetActive(false);
		go.AddComponent<RectTransform>();
		var game = go.AddComponent<ChorusGame>();
		game.leadInBar = Bar("LeadIn", go.transform, true);
		game.chorusBars = new RectTransform[bars];
		for (int i = 0; i < bars; i++) game.chorusBars[i] = Bar("Bar" + i, go.transform);
		var template = Node("Templates", go.transform);
		template.SetActive(false);
		game.chorusBarPrefab = Bar("ChorusBar", template.transform);
		var visual = Node("ScoreVisual", template.transform).AddComponent<ScoreVisual>();
		visual.gameObject.AddComponent<FxMoveAndFadeUI>();
		visual.valueLabel = Node("Value", visual.transform).AddComponent<Text>();
		game.scoreVisualPrefab = visual;
		game.instructionText = Node("Instruction", go.transform).AddComponent<TextMeshProUGUI>();
		game.singleplayerResultsObj = Node("Results1P", go.transform);
		game.singlePlayerResultsUI = Results(game.singleplayerResultsObj);
		game.multiplayerResultsObj = Node("Results2P", go.transform);
		game.multiplayerResultsUI = new[] { Results(Node("P1", game.multiplayerResultsObj.transform)), Results(Node("P2", game.multiplayerResultsObj.transform)) };
		go.SetActive(true);
		return game;
	}

	// The intro count-in the chorus starts with: a number and the two texts it alternates.
	public static Countdown Countdown(Transform parent)
	{
		var go = Node("Countdown", parent);
		go.SetActive(false);
		var countdown = go.AddComponent<Countdown>();
		countdown.countdownNumber = Node("Number", go.transform).AddComponent<Text>();
		countdown.counterObjs = new TextMeshProUGUI[2];
		for (int i = 0; i < 2; i++)
		{
			countdown.counterObjs[i] = Node("Counter" + i, go.transform).AddComponent<TextMeshProUGUI>();
			countdown.counterObjs[i].gameObject.AddComponent<FxSlapDown>();
		}
		go.SetActive(true);
		return countdown;
	}
}
