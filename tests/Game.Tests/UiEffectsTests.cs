/*
 * Drives the UI effect components and layout helpers on bare objects built with ToolsUi. It covers
 * the results reveal (number count, slap-down badge, crown rank view), FxMove's delay and return,
 * the input-visual and sequence poolers, UIEventButton's routing of submit and cancel, and sizing
 * by physical screen height. Objects are built inactive, their fields are set, and only then are
 * they activated, so the components start with those fields in place. Each test destroys what it
 * built in finally and steps once, because Unity destroys objects at the end of the frame.
 */
using System.Linq;
using com.galrarex;
using com.galrarex.fx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J28: UI effects and layout helpers.
[Collection("Game")]
public class UiEffectsTests
{
	readonly GameFixture game;

	public UiEffectsTests(GameFixture game) { this.game = game; }

	[Fact]
	public void ResultsRevealCountsTheScoreHandsOutStarsOneByOneAndSlapsTheBadgeDown()
	{
		int mark = game.Log.Count;
		var panel = new GameObject("ResultsPanel");
		try
		{
			// The panel stays inactive while the children are added, so the effects start only
			// when it is activated with text, icons and images already set.
			panel.SetActive(false);
			var score = ToolsUi.Child<Text>(panel, "Score");
			score.text = "12345";
			score.gameObject.AddComponent<FxNumberCount>();
			var badge = ToolsUi.Child<FxSlapDown>(panel, "Badge");
			var crowns = ToolsUi.Child<AbstractGraphicRankView>(panel, "Crowns");
			crowns.achievedIcon = new Sprite { name = "CrownOn" };
			crowns.pendingIcon = new Sprite { name = "CrownOff" };
			var stars = Enumerable.Range(0, 3).Select(i => ToolsUi.Child<Image>(crowns.gameObject, "Crown" + i)).ToArray();
			panel.SetActive(true);
			// On activation the badge starts enlarged at 1.25; by the later check it has settled
			// to 1.
			Assert.Equal(new Vector3(1.25f, 1.25f, 1.25f), badge.transform.localScale);
			Engine.Step();

			// Asks for two crowns, 0.25 s apart. At 0.3 s the score is partway, strictly between 0
			// and 12345, and only the first crown is on.
			crowns.AnimateRankUpTo(2, 0.25f);
			Engine.Run(0.3f);
			// The counted text can carry thousands separators, as the final N0 text shows, so it
			// is parsed with AllowThousands.
			int shown = int.Parse(score.text, System.Globalization.NumberStyles.AllowThousands);
			Assert.InRange(shown, 1, 12344);
			Assert.Equal(new[] { "CrownOn", "CrownOff", "CrownOff" }, stars.Select(s => s.sprite.name));

			// By 1.2 s in total, the count has reached the N0 form of 12345 and the second crown
			// is on. The third crown, beyond rank 2, keeps the pending icon and color, and every
			// crown is back at unit scale.
			Engine.Run(0.9f);
			Assert.Equal(12345.ToString("N0"), score.text);
			Assert.Equal(1f, badge.transform.localScale.x, 3);
			Assert.Equal(new[] { "CrownOn", "CrownOn", "CrownOff" }, stars.Select(s => s.sprite.name));
			Assert.Equal(new[] { crowns.achievedColor, crowns.achievedColor, crowns.pendingColor }, stars.Select(s => s.color));
			Assert.All(stars, s => Assert.Equal(Vector3.one, s.transform.localScale));
			Assert.DoesNotContain(game.Log.Skip(mark), l => l.StartsWith("Exception"));
		}
		finally
		{
			Object.Destroy(panel);
			Engine.Step();
		}
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void FxMoveWaitsItsDelayThenTravelsAndGoesBackWhenDisabled(bool moveFrom)
	{
		var go = new GameObject("Toast");
		try
		{
			go.SetActive(false);
			go.transform.localPosition = new Vector3(10, 0, 0);
			var move = go.AddComponent<FxMove>();
			move.direction = new Vector3(0, 100, 0);
			move.moveFrom = moveFrom;
			move.delay = 0.5f;
			move.duration = 0.5f;
			go.SetActive(true);
			// With moveFrom false the object waits at its start and then travels by direction to
			// away. With moveFrom true it starts at away and comes back to the origin.
			var origin = new Vector3(10, 0, 0);
			var away = new Vector3(10, 100, 0);

			// 0.4 s is still inside the 0.5 s delay; the further 0.7 s brings the total to 1.1 s,
			// past delay plus duration (1.0 s).
			Engine.Run(0.4f);
			Assert.Equal(moveFrom ? away : origin, go.transform.localPosition);
			Engine.Run(0.7f);
			Assert.Equal(moveFrom ? origin : away, go.transform.localPosition);

			// Deactivating puts the object back at its starting position whichever way it moved.
			go.SetActive(false);
			Assert.Equal(origin, go.transform.localPosition);
		}
		finally
		{
			Object.Destroy(go);
			Engine.Step();
		}
	}

	[Fact]
	public void PoolsGrowWhenEmptyAndTakeBackTheOldestInUseCleanedUp()
	{
		var container = new GameObject("Pool");
		var prefab = new GameObject("InputVisual").AddComponent<InputVisual>();
		try
		{
			// The pool pre-creates 2 children; asking for a third with none free grows it to 3.
			var visuals = new InputVisualObjectPooler(2, prefab, container.transform);
			Assert.Equal(2, container.transform.childCount);
			var first = visuals.GetObject();
			var second = visuals.GetObject();
			var third = visuals.GetObject();
			Assert.Equal(3, container.transform.childCount);
			Assert.True(third.gameObject.activeSelf);
			// first is taken out of the container so the test can see that ReleaseObject takes
			// back the oldest object in use and parents it under the container again. The next
			// GetObject hands first back, and the one after that grows the pool to 4.
			first.transform.SetParent(null);
			visuals.ReleaseObject();
			Assert.Same(container.transform, first.transform.parent);
			Assert.Same(first, visuals.GetObject());
			visuals.GetObject();
			Assert.Equal(4, container.transform.childCount);

			// The released sequence comes back reset: name "TRANSITION", beats -1 and no frames. A
			// second release with the only object already returned still leaves the pool handing
			// out that same object.
			var sequences = new SequenceObjectPooler(1);
			var transition = sequences.GetObject();
			transition.name = "TopRock-Windmill";
			transition.beats = 2;
			transition.frames.Add(new Frame());
			sequences.ReleaseObject();
			sequences.ReleaseObject();
			Assert.Same(transition, sequences.GetObject());
			Assert.Equal("TRANSITION", transition.name);
			Assert.Equal(-1, transition.beats);
			Assert.Empty(transition.frames);
		}
		finally
		{
			Object.Destroy(container);
			Object.Destroy(prefab.gameObject);
			Engine.Step();
		}
	}

	[Fact]
	public void UIEventButtonHandsItsEventToTheFirstTargetThatTakesItOrUpTheHierarchy()
	{
		int mark = game.Log.Count;
		var menu = new GameObject("Menu");
		try
		{
			int menuSubmits = 0, okSubmits = 0, nextSubmits = 0;
			menu.AddComponent<Button>().onClick.AddListener(() => menuSubmits++);
			var ok = ToolsUi.Child<Button>(menu, "OK");
			ok.onClick.AddListener(() => okSubmits++);
			var next = ToolsUi.Child<Button>(menu, "Next");
			next.onClick.AddListener(() => nextSubmits++);
			var label = ToolsUi.Child<Text>(menu, "Label");

			// Submit sits under OK and has no explicit targets: its click reaches OK only, not the
			// Menu above it.
			var bubbling = ToolsUi.Child<Button>(ok.gameObject, "Submit").gameObject.AddComponent<UIEventButton>();
			var explicitly = ToolsUi.Child<Button>(menu, "SubmitToTargets").gameObject.AddComponent<UIEventButton>();
			// Label has no button and is passed over; Next takes the submit, so Menu after it is
			// never reached.
			explicitly.explicitTargets = new System.Collections.Generic.List<GameObject> { label.gameObject, next.gameObject, menu };
			var cancel = ToolsUi.Child<Button>(menu, "Cancel").gameObject.AddComponent<UIEventButton>();
			cancel.eventType = UIEventButton.EventType.Cancel;
			// One step before clicking, so the newly added components have run a frame.
			Engine.Step();

			ToolsUi.Click(bubbling.transform);
			Assert.Equal((0, 1, 0), (menuSubmits, okSubmits, nextSubmits));
			ToolsUi.Click(explicitly.transform);
			Assert.Equal((0, 1, 1), (menuSubmits, okSubmits, nextSubmits));
			// No object takes the cancel, so the button logs a warning instead.
			ToolsUi.Click(cancel.transform);
			Assert.Contains(game.Log.Skip(mark), l => l == "Warning: UIEventButton: Cancel event not handled by anyone");
		}
		finally
		{
			Object.Destroy(menu);
			Engine.Step();
		}
	}

	[Fact]
	public void ScreenSizeHelpersSizeByThePhoneHeightInInches()
	{
		int height = Screen.height;
		float dpi = Screen.dpi;
		var grid = new GameObject("Grid");
		var icon = new GameObject("Icon");
		try
		{
			// 480 px at 96 dpi is 480 / 96 = 5 inches.
			Screen.height = 480;
			Screen.dpi = 96; // 5 inches
			grid.SetActive(false);
			grid.AddComponent<GridLayoutGroup>();
			grid.AddComponent<GridLayoutResolution>();
			grid.SetActive(true);
			Assert.Equal(new Vector2(50, 50), grid.GetComponent<GridLayoutGroup>().cellSize);

			icon.SetActive(false);
			icon.AddComponent<RectTransform>().sizeDelta = new Vector2(100, 50);
			icon.AddComponent<CustomScreenSizeScale>().scaleList = new System.Collections.Generic.List<CustomScreenSizeScale.ScreenSizeScale>
			{
				new CustomScreenSizeScale.ScreenSizeScale { minHeight = 4, maxHeight = 5, scale = 1.5f },
				new CustomScreenSizeScale.ScreenSizeScale { minHeight = 4.5f, maxHeight = 5, scale = 2 },
				new CustomScreenSizeScale.ScreenSizeScale { minHeight = 5, maxHeight = 6, scale = 3 },
			};
			// At 5 inches the [4.5, 5] entry wins: [4, 5] and [5, 6] are not used. The scale of 2
			// turns 100x50 into 200x100.
			icon.SetActive(true);
			Assert.Equal(new Vector2(200, 100), icon.GetComponent<RectTransform>().sizeDelta);
		}
		finally
		{
			// Screen height, dpi and the objects are restored in finally so later tests see the
			// normal screen.
			Screen.height = height;
			Screen.dpi = dpi;
			Object.Destroy(grid);
			Object.Destroy(icon);
			Engine.Step();
		}
	}
}
