using System.Linq;
using com.galrarex;
using com.pelvinix.Extensions;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

// What a floor battle scene holds on top of DanceScene (J14): the AI opponent, the stage markers, the battle bar,
// the burn meters, the burn effect, the who-starts randomizer and the battle results dialog. The level is Noogie
// against Scribbles on the studio's battle routine (Koreography/Studio_Battle).
static class BattleScene
{
	// The Random seed is set as the scene loads, so the randomizer's coin flip gives the first round to the player, or to the AI.
	public static DanceScene Build(bool playerStarts)
	{
		return DanceScene.Build<FloorBattleDance>(DanceMode.FLOOR_BATTLE, s =>
		{
			UnityEngine.Random.InitState(playerStarts ? 1 : 2);
			var battle = (FloorBattleDance)s.dance;

			foreach (var (tag, x) in new[] { ("PlayerMarker", -2f), ("OpponentMarker", 2f), ("BattleMarker", 0f) })
			{
				var marker = s.Root(tag);
				marker.tag = tag;
				marker.transform.localPosition = new Vector3(x, 0f, 0f);
				marker.SetActive(true);
			}

			var oppGo = s.Root("Opponent");
			oppGo.tag = "Opponent";
			var opp = oppGo.AddComponent<Character>();
			opp.id = CharacterId.SCRIBBLES;
			opp.characterSpriteContainer = DanceScene.Node("Sprites", oppGo.transform);
			opp.colorSprite = DanceScene.Node("Color", opp.characterSpriteContainer.transform).AddComponent<SpriteRenderer>();
			opp.shadowSprite = DanceScene.Node("Shadow", opp.characterSpriteContainer.transform).AddComponent<SpriteRenderer>();
			s.Fill(opp, 0);
			battle.opponentCharacter = opp;
			foreach (var c in new[] { s.player, opp })
			{
				c.sfx = DanceScene.Node("SFX", c.transform).AddComponent<CharacterSFX>();
				foreach (var beat in c.inputMetronome.beats) beat.AddComponent<SpriteRenderer>();
			}
			oppGo.SetActive(true);

			var hudController = s.hud.GetComponentInChildren<HUDController>(true);
			var bar = DanceScene.Node("BattleBar", s.hud.transform).AddComponent<BattleBar>();
			s.Fill(bar, 0);
			foreach (var stamina in new[] { bar.playerStaminaSlider, bar.opponentStaminaSlider })
				stamina.characterStaminaSlider.targetGraphic = stamina.characterStaminaSlider.gameObject.AddComponent<Image>();
			hudController.playerInfo = Filled<CharacterDanceInfo>(s, "PlayerInfo", s.hud.transform);
			hudController.opponentInfo = Filled<CharacterDanceInfo>(s, "OpponentInfo", s.hud.transform);
			hudController.playerBurnMeter = BurnMeter(s, "PlayerBurnMeter");
			hudController.opponentBurnMeter = BurnMeter(s, "OpponentBurnMeter");

			battle.playerBurnController = BurnController(s, "PlayerBurn");
			battle.opponentBurnController = BurnController(s, "OpponentBurn");
			battle.randomizer = Filled<CharacterRandomizer>(s, "Randomizer", s.hud.transform);
			battle.randomizer.gameObject.SetActive(false);

			// The burn effect: a pivot child holding the Travel and Burst states.
			var anim = s.Root("BurnAnim");
			var pivot = DanceScene.Node("Pivot", anim.transform);
			battle.burnAnimPrefab = anim.AddComponent<HierarchyStateMachine>();
			foreach (var state in new[] { "Travel", "Burst" })
				battle.burnAnimPrefab.states.Add(DanceScene.Node(state, pivot.transform).AddComponent<SpriteRenderer>().gameObject);

			Object.Destroy(battle.resultsDialog.gameObject);
			battle.resultsDialog = Object.Instantiate(Resources.Load<GameObject>("Prefabs/BattleResultsDialog")).GetComponent<ResultsDialog>();
			s.roots.Add(battle.resultsDialog.gameObject);
		});
	}

	// The characters' sound sets that LoadCharacterData instantiates, left behind at the scene root.
	public static void Dispose(DanceScene scene)
	{
		foreach (var creator in Object.FindObjectsOfType<DynamicSoundGroupCreator>().Where(c => c.name.EndsWith("Sfx(Clone)")))
			Object.Destroy(creator.gameObject);
		scene.Dispose();
	}

	static T Filled<T>(DanceScene s, string name, Transform parent) where T : Component
	{
		var c = DanceScene.Node(name, parent).AddComponent<T>();
		s.Fill(c, 0);
		return c;
	}

	static BurnController BurnController(DanceScene s, string name)
	{
		var burn = DanceScene.Node(name, s.hud.transform).AddComponent<BurnController>();
		burn.warningIndicator = DanceScene.Node("Warning", burn.transform).AddComponent<Image>();
		s.Fill(burn, 0);
		return burn;
	}

	static BurnMeterController BurnMeter(DanceScene s, string name)
	{
		var meter = DanceScene.Node(name, s.hud.transform).AddComponent<BurnMeterController>();
		meter.burnIndicatorPrefab = DanceScene.Node("Indicator", meter.transform);
		DanceScene.Node("Lit", meter.burnIndicatorPrefab.transform);
		return meter;
	}
}
