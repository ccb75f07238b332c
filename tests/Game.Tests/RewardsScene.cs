using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

// What the results and breakdeck tests (J21, J22) share: pad presses, card states, a finished dance's dancer.
static class RewardsScene
{
	public static void Press(string action, float thenSeconds = 0.7f)
	{
		var player = ReInput.players.GetPlayer(0);
		player.Press(action);
		Engine.Step();
		player.Release(action);
		Engine.Run(thenSeconds);
	}

	public static void Push(float horizontal)
	{
		var player = ReInput.players.GetPlayer(0);
		player.SetAxis("Horizontal", horizontal);
		Engine.Step();
		player.SetAxis("Horizontal", 0);
		Engine.Step();
	}

	// Every card locked, then the given ones awarded.
	public static void SetCards(GameState gs, params BaseCharacterCardState[] awarded)
	{
		foreach (var card in gs.GetAllCards())
			card.awarded = awarded.Contains(card);
	}

	public static BaseCharacterCardState Recruit(CharacterId id, int index)
	{
		return GameState.Get.GetRecruitmentCardsForCharacter(id).ElementAt(index);
	}

	public static BaseCharacterCardState Move(CharacterId id, int index)
	{
		return GameState.Get.GetMoveCardsForCharacter(id).ElementAt(index);
	}

	public static BaseCharacterCardState Focused()
	{
		var selected = EventSystem.current.currentSelectedGameObject;
		return selected == null ? null : selected.GetComponent<BaseCardView>().baseModel;
	}

	// A dancer at the end of a dance: statistics made as Character.LoadStatistics makes them, holding what scoring added,
	// and the crowns SoloFreestyleDance.EndDance gives for the total score.
	public static StatisticsConfig Dancer(CharacterId id, float totalScore)
	{
		var go = new GameObject(id + " dancer");
		go.SetActive(false);
		var character = go.AddComponent<Character>();
		character.config = GameData.Get.GetCharacterConfig(id);
		character.id = id;
		character.stats = ScriptableObject.CreateInstance<StatisticsConfig>();
		character.stats.Init(character);
		character.stats.Reset();
		var stats = character.stats;
		stats.UpdateValue(Statistic.StatisticType.TOTAL_SCORE, totalScore);
		stats.UpdateValue(Statistic.StatisticType.BASE_SCORE, totalScore - 700);
		stats.UpdateValue(Statistic.StatisticType.UNIQUE_MOVE_COUNT, 2);
		stats.UpdateValue(Statistic.StatisticType.TOTAL_CROWD_REQUEST_COUNT, 4);
		stats.UpdateValue(Statistic.StatisticType.ACHIEVED_CROWD_REQUEST_COUNT, 3);
		stats.UpdateValue(Statistic.StatisticType.RANK, GameData.Get.CrownsForScore(totalScore, GameState.Get.current.routine.difficulty));
		return stats;
	}

	// A solo level against an opponent, as the map sets it up before the dance.
	public static LevelPlayConfig SoloLevel()
	{
		var level = new LevelPlayConfig { danceMode = DanceMode.SOLO_FREESTYLE, locationId = LocationId.STUDIO, opponentCharacterId = CharacterId.SCRIBBLES };
		level.SetCharacterForPlayer(PlayerId.SINGLE, CharacterId.NOOGIE);
		level.routine = new RoutineConfig { routineName = "Studio Jam" };
		return level;
	}

	public static void DestroyAll(params Object[] objects)
	{
		foreach (var o in objects)
			if (o != null) Object.Destroy(o is Component c ? c.gameObject : o);
		Engine.Step();
	}
}
