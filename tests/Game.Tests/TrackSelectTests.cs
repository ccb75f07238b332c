using System.Linq;
using com.galrarex;
using Rewired;
using UnityEngine;
using Xunit;

// J9: track select and the local multiplayer menu.
[Collection("Game")]
public class TrackSelectTests : System.IDisposable
{
	public void Dispose() { SelectScenes.Restore(); }

	static void Tap(int player, string action)
	{
		var pad = ReInput.players.GetPlayer(player);
		pad.Press(action);
		Menus.Frames(1);
		pad.Release(action);
		Menus.Frames(1);
	}

	// The studio's enabled routines are listed; moving the focus down chooses the next routine for
	// the play and shows its rank in stars.
	[Fact]
	public void FocusedRoutineBecomesTheCurrentOneWithItsRank()
	{
		var state = SelectScenes.NewGame(CharacterId.NOOGIE);
		state.current.locationId = LocationId.STUDIO;
		var routines = GameData.Get.GetLocationConfig(LocationId.STUDIO).routines.Where(r => r.enabled).ToList();
		state.ProcessRewards(new Reward[] { new NewRankReward(routines[1].id, RoutineRank.THREECROWNS) });
		var select = SelectScenes.TrackSelect();
		select.gameObject.SetActive(true);
		Engine.Run(0.5f);
		var items = select.routineContainer.GetComponentsInChildren<SinglePlayerTrackSelectItem>();
		Assert.Equal(routines.Select(r => r.routineName), items.Select(i => i.name));
		Assert.Same(routines[0], state.current.routine);

		Menus.Push("Horizontal", 1);
		Engine.Run(0.5f);
		Assert.Same(routines[1], state.current.routine);
		Assert.Equal(routines[1].routineName.ToUpper(), items[1].titleText.text);
		Assert.True(items[1].titleText.gameObject.activeSelf);
		Assert.False(items[0].titleText.gameObject.activeSelf);
		var stars = items[1].stars.GetComponentsInChildren<UnityEngine.UI.Image>();
		Assert.Equal(3, stars.Count(s => s.color == items[1].stars.achievedColor));
	}

	// The multiplayer menu with both players' picks made by their own pads (player 2's push also moves
	// player 1, who takes every pad) and readied, standing on the track panel.
	static MultiplayerMenu ReadyBothPlayers(LevelPlayConfig level)
	{
		var menu = SelectScenes.Multiplayer();
		menu.gameObject.SetActive(true);
		Engine.Run(0.5f);
		Assert.Equal(CharacterId.SCRIBBLES, level.GetCharacterForPlayer(PlayerId.P1));
		Assert.Equal(CharacterId.NOOGIE, level.GetCharacterForPlayer(PlayerId.P2));
		ReInput.players.GetPlayer(2).SetAxis("Horizontal", 1);
		Menus.Frames(1);
		ReInput.players.GetPlayer(2).SetAxis("Horizontal", 0);
		Tap(0, "B");
		Tap(2, "B");
		Assert.True(menu.panels[0].activeSelf);
		Engine.Run(0.5f);
		Tap(0, "B");
		Engine.Run(0.5f);
		Assert.True(menu.panels[1].activeSelf);
		return menu;
	}

	// Both players pick characters and the first track; the confirmation shows them and the battle starts.
	[Fact]
	public void TwoPlayersPickCharactersAndTrackForABattle()
	{
		var state = SelectScenes.NewGame(CharacterId.NOOGIE);
		var flow = SelectScenes.FlowAt(Flow.Multiplayer);
		var level = state.currentLevelPlayConfig;
		var menu = ReadyBothPlayers(level);
		Tap(0, "B");
		var routine = GameData.Get.GetLocationConfig(LocationId.STUDIO).routines[0];
		Assert.Same(routine, level.routine);
		Assert.Equal(LocationId.STUDIO, level.locationId);
		Assert.True(menu.panels[2].activeSelf);
		Assert.Equal(routine.routineName, menu.panels[2].GetComponent<MultiplayerConfirmation>().TrackName.text);

		Engine.Run(0.5f);
		Tap(0, "B");
		Assert.Equal(CharacterId.NOOGIE, level.GetCharacterForPlayer(PlayerId.P1));
		Assert.Equal(CharacterId.SCRIBBLES, level.GetCharacterForPlayer(PlayerId.P2));
		Assert.Equal(DanceMode.FLOOR_BATTLE, level.danceMode);
		Assert.Equal(Flow.AfterMultiplayer, flow.ActiveStateName);
	}

	// A track of a locked location is refused and keeps the track panel; cancel steps back to the
	// characters, clearing the readies, and cancel again leaves the menu.
	[Fact]
	public void LockedTrackIsRefusedAndCancelStepsBack()
	{
		var state = SelectScenes.NewGame(CharacterId.NOOGIE);
		var flow = SelectScenes.FlowAt(Flow.Multiplayer);
		var menu = ReadyBothPlayers(state.currentLevelPlayConfig);
		var locked = menu.trackSelect.GetComponentsInChildren<MultiPlayerTrackSelectItem>().Single(i => i.locked);
		Assert.Equal("???", locked.label.text);
		locked.Select();
		Tap(0, "B");
		Assert.Null(state.current.routine);
		Assert.True(menu.panels[1].activeSelf);

		Engine.Run(0.5f);
		Tap(0, "A");
		Assert.True(menu.panels[0].activeSelf);
		Engine.Run(0.5f);
		Tap(0, "A");
		Assert.Equal(Flow.MainMenu, flow.ActiveStateName);
	}
}
