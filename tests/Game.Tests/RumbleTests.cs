/*
 * Checks that rumble reaches only the pad of the player who acted, through RumbleManager.Get. The
 * nested Pads adds one joystick each to players 0 and 1. After every frame it records the highest
 * level each pad's motors reached, with motor 0 in x and motor 1 in y. Disposing it unhooks that
 * watch, stops all rumble and removes the joysticks, so later tests start with no pads. The tests
 * drive a menu move, event data, direct triggers and dance actions, then compare these peaks or a
 * pad's current vibration.
 */
using System;
using System.Collections.Generic;
using com.galrarex;
using com.galrarex.rumble;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// J25: rumble (RumbleManager.Get as RewiredRumbleManager and its generators; NullRumbleManager).
[Collection("Game")]
public class RumbleTests
{
	public RumbleTests(GameFixture game) { }

	// Both players with a pad; runs the frames and gives the strongest level each pad's motors reached.
	sealed class Pads : IDisposable
	{
		public readonly Joystick[] pads = new Joystick[2];
		public readonly Vector2[] peak = new Vector2[2];

		public Pads()
		{
			for (int i = 0; i < 2; i++) pads[i] = ReInput.players.GetPlayer(i).controllers.AddJoystick();
			Engine.PostFrame += Watch;
		}

		void Watch()
		{
			for (int i = 0; i < 2; i++)
				peak[i] = new Vector2(Mathf.Max(peak[i].x, pads[i].GetVibration(0)), Mathf.Max(peak[i].y, pads[i].GetVibration(1)));
		}

		public void Dispose()
		{
			Engine.PostFrame -= Watch;
			// Rumble is stopped before the pads are removed so no vibration is left playing.
			RumbleManager.Get.Stop();
			for (int i = 0; i < 2; i++) ReInput.players.GetPlayer(i).controllers.RemoveJoystick(pads[i]);
		}
	}

	[Fact]
	public void AMenuMoveRumblesThePadThatMovedAndStops()
	{
		Menus.EnsureEventSystem();
		var root = new GameObject("Menu");
		var first = Menus.Button(root.transform, "First");
		var second = Menus.Button(root.transform, "Second");
		var group = root.AddComponent<MenuGroup>();
		group.Initialize(false, false, true);
		Engine.Step();
		using (var pads = new Pads())
		{
			var player = ReInput.players.GetPlayer(1);
			// Player 1 pushes down for one frame; 0.2 s later the selection has moved, pad 1 has
			// peaked at 0.1 on motor 0 and is still again, and pad 0 never moved.
			player.SetAxis("Vertical", -1);
			Engine.Step();
			player.SetAxis("Vertical", 0);
			Engine.Run(0.2f);

			Assert.Same(second.gameObject, Menus.Selected);
			Assert.Equal(new Vector2(0.1f, 0f), pads.peak[1]);
			Assert.Equal(Vector2.zero, pads.peak[0]);
			Assert.Equal(0f, pads.pads[1].GetVibration(0));
		}
		EventSystem.current.SetSelectedGameObject(null);
		UnityEngine.Object.Destroy(root);
		Engine.Step();
	}

	[Fact]
	public void AConfirmRumblesItsPadAPlainEventNoneAndAnUnaddressedTriggerEveryPad()
	{
		var rumble = RumbleManager.Get;
		var events = EventSystem.current;
		using (var pads = new Pads())
		{
			// The submit event carries controller 0 and rumbles pad 0 at 0.2; the plain event data
			// has no controller and rumbles no pad.
			rumble.PlayDefaultForEvent(new ControllerBaseEventData<ISubmitHandler>(events, 0));
			rumble.PlayDefaultForEvent(new BaseEventData(events));
			Engine.Run(0.2f);
			Assert.Equal(new Vector2(0.2f, 0f), pads.peak[0]);
			Assert.Equal(Vector2.zero, pads.peak[1]);

			// A trigger with no player plays on every pad; pad 1 is checked because its peak was
			// still zero.
			rumble.Play(RumbleTrigger.DisabledMenu);
			Engine.Step();
			Assert.Equal(new Vector2(0.3f, 0.7f), pads.peak[1]);
		}
	}

	[Fact]
	public void AnUpkeepRumbleSwellsUntilStoppedForItsPadOnly()
	{
		var rumble = RumbleManager.Get;
		using (var pads = new Pads())
		{
			// Each pad gets its own upkeep rumble, so stopping pad 0 should leave pad 1 running.
			rumble.Play(0, RumbleTrigger.CharacterFreeze);
			rumble.Play(1, RumbleTrigger.CharacterPower);
			Engine.Run(0.5f);
			float level = pads.pads[0].GetVibration(0);
			// Halfway into the swell the level is between 0 and 1, and it keeps rising after
			// another 0.5 s.
			Assert.True(level > 0f && level < 1f);
			Engine.Run(0.5f);
			Assert.True(pads.pads[0].GetVibration(0) > level);

			rumble.Stop(0);
			Engine.Step();
			Assert.Equal(0f, pads.pads[0].GetVibration(0));
			Assert.True(pads.pads[1].GetVibration(0) > 0f);
		}
	}

	// The dancer's fall (the fall command the dance controller sends) and an off-beat press in the chorus each rumble
	// the dancer's pad with their own pattern.
	[Fact]
	public void AFallAndAChorusErrorRumbleTheDancersPad()
	{
		using (var scene = DanceScene.Build<SoloFreestyleDance>())
		{
			scene.Begin();
			var player = scene.player;
			DanceScene.RunUntil(() => !player.muteInput, 4f);
			var chorus = ChorusScene.Build(0);
			scene.roots.Add(chorus.gameObject);
			// The chorus is built for this player alone from a single pattern string.
			chorus.InitializeFromKoreography(new[] { player }, new List<string> { "10001000100010001000100010001000" });
			using (var pads = new Pads())
			{
				// The fall rumbles pad 0 at (1, 0.65) and leaves pad 1 still.
				player.commandController.SendFallCommand(player.controlMap.fall);
				Engine.Run(0.1f);
				Assert.Equal(new Vector2(1f, 0.65f), pads.peak[0]);
				Assert.Equal(Vector2.zero, pads.peak[1]);

				chorus.Begin();
				var firstTop = chorus.chorusBars[0].GetChild(1).GetChild(0).GetChild(1).GetComponent<Image>();
				DanceScene.RunUntil(() => firstTop.color == chorus.hightlightColor, 3);
				Assert.Equal(0f, pads.pads[0].GetVibration(0));
				// The peak is cleared so only the tap's rumble is measured.
				pads.peak[0] = Vector2.zero;
				// The tap comes just short of a quarter second after the highlight, and the test
				// counts it as the off-beat press.
				Engine.Run(0.25f - Engine.FrameTime);
				DanceScene.Tap("B");
				Engine.Run(0.1f);
				Assert.Equal(new Vector2(0.3f, 0.7f), pads.peak[0]);
				Assert.Equal(Vector2.zero, pads.peak[1]);
			}
		}
	}

	// A stick circle in downrock spins the dancer into the power move, whose upkeep rumble (CharacterSFX) starts on the pad.
	[Fact]
	public void APowerMoveByPadRumblesTheDancersPad()
	{
		using (var scene = new InputScene())
		using (var pads = new Pads())
		{
			// The dancer needs a CharacterSFX for the power move's upkeep rumble to start.
			scene.Player.sfx = DanceScene.Node("SFX", scene.Player.transform).AddComponent<CharacterSFX>();
			DanceScene.Beats("A", 2);
			InputScene.Hold("Vertical", 0.15f, -1f);
			DanceScene.RunUntil(() => scene.Player.currentSequence.name == "NoogieSweep", 1f);
			InputScene.TurnStick(15);
			DanceScene.RunUntil(() => scene.Player.currentSequence.name == "NoogieWindmill", 1f);
			Engine.Run(0.5f);
			Assert.Equal("NoogieWindmill", scene.Player.currentSequence.name);
			// A level strictly between 0 and 1 shows the rumble is still swelling.
			Assert.InRange(pads.pads[0].GetVibration(0), 0.01f, 0.99f);
		}
	}

	[Fact]
	public void TheNullRumbleManagerPlaysNothing()
	{
		var go = new GameObject("Rumble");
		var none = go.AddComponent<NullRumbleManager>();
		Assert.Null(none.Play(RumbleTrigger.CharacterFall));
		Assert.Null(none.Play(0, RumbleTrigger.ChorusError));
		UnityEngine.Object.Destroy(go);
	}
}
