/*
 * xUnit tests open the breakdeck card view from the map and drive it with the pad, checking its
 * pages, focus, detail view and card captures. InBreakdeck saves the level, tutorial flags and
 * awarded cards, puts in the test's own set, opens the view and runs the test body. Afterwards it
 * restores all of these and destroys what the view left in the scene. Card and pad helpers such as
 * Recruit, Move, Push, Press and Focused come in through the static import of RewardsScene.
 */
using System;
using System.Linq;
using com.galrarex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static RewardsScene;

// J22: the breakdeck card collection.
[Collection("Game")]
public class BreakdeckTests
{
	readonly GameFixture game;

	public BreakdeckTests(GameFixture game) { this.game = game; }

	// Opens the breakdeck by the map's X button (the map's tutorials seen), with the given cards awarded and Noogie last played.
	static void InBreakdeck(BaseCharacterCardState[] awarded, Action<BreakdeckView> body)
	{
		var gs = GameState.Get;
		var level = gs.currentLevelPlayConfig;
		var flags = gs.tutorialFlags;
		// The cards awarded now, saved so the finally block can award exactly these again.
		var cards = gs.GetAllCards().Where(c => c.awarded).ToArray();
		gs.currentLevelPlayConfig = SoloLevel();
		gs.tutorialFlags = TutorialFlag.ALL;
		SetCards(gs, awarded);
		Menus.GoTo("GlobalMap");
		Menus.Frames(2);
		Menus.Tap("X");
		// Gives the view 0.2 seconds to open; it is looked up afterwards and may be null.
		Engine.Run(0.2f);
		var view = UnityEngine.Object.FindObjectOfType<BreakdeckView>();
		try
		{
			body(view);
		}
		finally
		{
			gs.currentLevelPlayConfig = level;
			gs.tutorialFlags = flags;
			SetCards(gs, cards);
			// BreakdeckDetailView.Start leaves a copy of its recruitment card at the scene root.
			DestroyAll(UnityEngine.Object.FindObjectsOfType<CharacterRecruitmentCardReverseView>().Where(v => v.transform.parent == null)
				.Cast<UnityEngine.Object>().Append(view).ToArray());
		}
	}

	/// <summary>
	/// The card model the detail view currently shows.
	/// </summary>
	static BaseCharacterCardState Shown(BreakdeckView view)
	{
		return view.detailView.CurrentModel;
	}

	[Fact]
	public void BreakdeckShowsTheCardsByPageFocusesWithThePadAndZoomsOnSubmit()
	{
		// Marks where this test's log lines begin.
		int mark = game.Log.Count;
		// Noogie's six cards in page order, four recruitment cards then two moves; only the first,
		// second and last are awarded.
		var noogie = new[] { Recruit(CharacterId.NOOGIE, 0), Recruit(CharacterId.NOOGIE, 1), Recruit(CharacterId.NOOGIE, 2),
			Recruit(CharacterId.NOOGIE, 3), Move(CharacterId.NOOGIE, 0), Move(CharacterId.NOOGIE, 1) };
		InBreakdeck(new[] { noogie[0], noogie[1], noogie[5] }, view =>
		{
			Assert.NotNull(view);
			Assert.Contains(view, BaseDialog.activeDialogues);
			var pages = view.characterGridContainer.transform.Cast<Transform>().ToList();
			Assert.Equal(new[] { "Character Grid (NOOGIE)", "Character Grid (SCRIBBLES)" }, pages.Select(p => p.name));
			// Every card of the page is shown in that order, locked or not.
			Assert.Equal(noogie, pages[0].GetComponentsInChildren<BaseCardView>().Select(c => c.baseModel));
			Assert.Equal(2, view.pagination.NumPages);
			Assert.Equal(0, view.pagination.CurrentPage);
			Assert.Same(noogie[0], Focused());

			// Two rows a column: right goes two cards on, over the page's end to the next character.
			Push(1);
			Assert.Same(noogie[2], Focused());
			Push(1);
			Push(1);
			Assert.Same(Recruit(CharacterId.SCRIBBLES, 0), Focused());
			Assert.Equal(1, view.pagination.CurrentPage);
			// Paging back focuses the page's first card.
			Press("LB", 0.2f);
			Assert.Equal(0, view.pagination.CurrentPage);
			Assert.Same(noogie[0], Focused());

			Press("B", 0.2f);
			var detail = view.detailView;
			Assert.True(detail.gameObject.activeSelf);
			// The grid is disabled while the detail is open.
			Assert.False(view.enabled);
			Assert.Same(noogie[0], Shown(view));
			Assert.True(detail.recruitmentCard.gameObject.activeSelf);
			Assert.Equal(noogie[0].uniqueCardNumber.ToString(), detail.recruitmentCard.cardNumber.text);

			// The detail steps through the unlocked cards only; the card left behind is captured into a pooled texture.
			Push(1);
			Push(1);
			Engine.Run(0.1f);
			Assert.Same(noogie[5], Shown(view));
			Assert.True(detail.moveCard.gameObject.activeSelf);
			Assert.Equal("WINDMILL", detail.moveCard.moveName.text);
			var capture = detail.capture;
			var captured = detail.GetComponentsInChildren<RawImage>().Select(i => i.texture).OfType<RenderTexture>().ToList();
			Assert.Equal(2, captured.Count);
			// Both captures match the capture's size, and the newest is the capture camera's
			// current target.
			Assert.All(captured, t => Assert.Equal(new[] { capture.width, capture.height }, new[] { t.width, t.height }));
			Assert.Same(captured.Last(), capture.captureCamera.targetTexture);

			// The first A closes the detail and re-enables the grid; the second closes the
			// breakdeck.
			Press("A", 0.2f);
			Assert.False(detail.gameObject.activeSelf);
			Assert.True(view.enabled);
			Press("A", 0.2f);
			Assert.Null(UnityEngine.Object.FindObjectOfType<BreakdeckView>());
		});
		// Checked after InBreakdeck has cleaned up, so cleanup messages count too.
		Assert.DoesNotContain(game.Log.Skip(mark), l => l.StartsWith("Exception") || l.StartsWith("Error"));
	}

	[Fact]
	public void PagesWrapAroundButTheDetailStopsAtItsEndsReusingItsPooledTexture()
	{
		var first = Recruit(CharacterId.NOOGIE, 0);
		var last = Move(CharacterId.SCRIBBLES, 1);
		InBreakdeck(new[] { first, last }, view =>
		{
			// Paging back from the first page wraps to the last.
			Press("LB", 0.2f);
			Assert.Equal(1, view.pagination.CurrentPage);
			Assert.Same(Recruit(CharacterId.SCRIBBLES, 0), Focused());
			Press("RB", 0.2f);
			Assert.Equal(0, view.pagination.CurrentPage);
			Assert.Same(first, Focused());

			Press("B", 0.2f);
			// The detail does not wrap: left on the first card stays there.
			Push(-1);
			Assert.Same(first, Shown(view));
			// With only two cards unlocked, the first right reaches the last card and the second
			// stays on it.
			Push(1);
			Push(1);
			Engine.Run(0.1f);
			Assert.Same(last, Shown(view));
			var texture = view.detailView.GetComponentInChildren<RawImage>().texture;
			Assert.NotNull(texture);

			// The captured image fades after a second and its texture goes back to the pool for the next capture.
			Engine.Run(1.2f);
			Assert.True(view.detailView.GetComponentInChildren<RawImage>() == null);
			Push(-1);
			Engine.Run(0.1f);
			Assert.Same(first, Shown(view));
			Assert.Same(texture, view.detailView.GetComponentInChildren<RawImage>().texture);
		});
	}

	[Fact]
	public void ALockedCardShowsItsSilhouetteAndDoesNotOpen()
	{
		var windmill = Move(CharacterId.NOOGIE, 1);
		InBreakdeck(new[] { windmill }, view =>
		{
			var moves = view.characterGridContainer.GetComponentsInChildren<CharacterMoveCardView>();
			// The first move card is locked, so it has no unlocked group; the awarded windmill
			// card has no locked group and shows its number and name.
			Assert.True(moves[0].unlockedGroup == null);
			Assert.True(moves[0].lockedGroup.activeSelf);
			Assert.True(moves[1].lockedGroup == null);
			Assert.Equal(windmill.uniqueCardNumber.ToString(), moves[1].moveNumberLabel.text);
			Assert.Equal("WINDMILL", moves[1].moveLabel.text);

			// Focus starts on a locked card, and submitting it leaves the detail closed.
			Assert.False(Focused().awarded);
			Press("B", 0.2f);
			Assert.False(view.detailView.gameObject.activeSelf);
			Assert.True(view.enabled);
		});
	}
}
