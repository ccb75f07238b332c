using System;
using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static com.galrarex.Statistic.StatisticType;

// J16: the chorus mini-game.
[Collection("Game")]
public class ChorusGameTests
{
	readonly GameFixture game;

	public ChorusGameTests(GameFixture game) { this.game = game; }

	// Runs frames until `time`, then taps: the press lands on the frame at `time`.
	static void TapAt(float time, string button = "B")
	{
		DanceScene.RunUntil(() => Time.time >= time - Engine.FrameTime * 1.5f, 30);
		DanceScene.Tap(button);
	}

	[Fact]
	public void SoloChorusScoresTapsOnTheBeatAndReportsTheGrade()
	{
		int mark = game.Log.Count;
		float began = -1;
		Action onBegan = () => began = Time.time;
		Dance.OnChorusBegan += onBegan;
		using (var scene = DanceScene.Build<SoloFreestyleDance>())
		{
			try
			{
				// The studio routine as shipped: its song's chorus runs the lead-in and the full eight bars.
				scene.Begin();
				DanceScene.RunUntil(() => began >= 0, 9);
				Assert.True(began >= 0);

				// After the one-bar lead-in, a tap on every beat of the eight bars and one between beats.
				float start = began + 2f;
				for (int beat = 0; beat < 32; beat++)
				{
					TapAt(start + beat * 0.5f + 0.03f);
					if (beat == 1) TapAt(start + 0.75f);
				}
				var stats = scene.player.stats;
				DanceScene.RunUntil(() => stats.Get(FUNK_CHORUS_1_TOTAL).value > 0, 4);

				// Copy bars 1-2 and 5-6 hold the 16 targets; the fast-tap bars 3-4 pay their own bonus.
				Assert.Equal(16, stats.Get(FUNK_CHORUS_1_TOTAL).value);
				Assert.Equal(16, stats.Get(FUNK_CHORUS_1_HITS).value);
				Assert.Equal(1, stats.Get(FUNK_CHORUS_1_ERRORS).value);
				Assert.Equal(7.5f, stats.Get(FUNK_CHORUS_1_GRADE).value);
				Assert.Equal(16, stats.Get(FUNK_CHORUS_FAST_HIT_COUNT).value);
				// The results detail shows the hit count and the grade as they are, not as percentages.
				var details = UnityEngine.Object.FindObjectOfType<ChorusGame>().singlePlayerResultsUI.detailsLabel.text;
				Assert.Contains("\t\t16\n", details);
				Assert.EndsWith("\t\t" + 7.5f, details);
			}
			finally
			{
				Dance.OnChorusBegan -= onBegan;
			}
		}
		Assert.DoesNotContain(game.Log.Skip(mark), l => l.StartsWith("Exception"));
	}

	// Two bars with a target on each beat: taps late by 0.6 of a segment snap back onto the 8 targets, taps
	// half a beat off are errors; each grade tier from the hits and errors.
	[Theory]
	[InlineData(8, 0, 10f)]
	[InlineData(8, 5, 5f)]
	[InlineData(4, 0, 2.5f)]
	[InlineData(1, 0, 0.5f)]
	[InlineData(0, 1, 0f)]
	public void GradeComesFromHitsAndErrors(int hits, int errors, float grade)
	{
		using (var scene = DanceScene.Build<SoloFreestyleDance>())
		{
			var player = scene.player;
			player.Initialize(GameData.Get.GetCharacterConfig(CharacterId.NOOGIE));
			var chorus = ChorusScene.Build(0);
			scene.roots.Add(chorus.gameObject);
			chorus.InitializeFromKoreography(new[] { player }, new List<string> { "10001000100010001000100010001000" });
			var result = new List<float>();
			player.OnChorusFinished += (number, g, hitCount, errorCount, targets) => result.AddRange(new[] { g, hitCount, errorCount, targets });

			chorus.Begin();
			var firstTop = chorus.chorusBars[0].GetChild(1).GetChild(0).GetChild(1).GetComponent<Image>();
			DanceScene.RunUntil(() => firstTop.color == chorus.hightlightColor, 3);
			float start = Time.time, segment = 0.125f;
			for (int beat = 0; beat < 8; beat++)
			{
				if (beat < hits) Tap(start + (beat * 4 + 0.6f) * segment);
				if (beat < errors) Tap(start + (beat * 4 + 2) * segment);
			}
			chorus.Finish();
			DanceScene.RunUntil(() => result.Count > 0, 1);
			Assert.Equal(new[] { grade, hits, errors, 8 }, result);
		}
	}

	// A second chorus built from Koreography counts only its own targets; beginning it again while the results of
	// the first still show plays it to the end, without the results hiding it.
	[Fact]
	public void ASecondChorusCountsItsOwnTargetsAndABeginOverTheResultsPlaysOn()
	{
		using (var scene = DanceScene.Build<SoloFreestyleDance>())
		{
			var player = scene.player;
			player.Initialize(GameData.Get.GetCharacterConfig(CharacterId.NOOGIE));
			var chorus = ChorusScene.Build(0);
			scene.roots.Add(chorus.gameObject);
			chorus.InitializeFromKoreography(new[] { player }, new List<string> { "11111111111111111111111111111111" });
			chorus.InitializeFromKoreography(new[] { player }, new List<string> { "10001000100010001000100010001000" });
			var targets = new List<int>();
			player.OnChorusFinished += (number, g, hitCount, errorCount, total) => targets.Add(total);

			chorus.Begin();
			Engine.Run(1f);
			chorus.Finish();
			Engine.Run(1f);
			Assert.Equal(new[] { 8 }, targets);

			chorus.Begin();
			Engine.Run(4f);
			Assert.True(chorus.gameObject.activeSelf);
			Assert.Single(targets);
		}
	}

	// An accepted input at `time`, as the player's input component raises it.
	static void Tap(float time)
	{
		while (Time.time + Engine.FrameTime / 2 < time) Engine.Step();
		InputBase.OnAcceptedInput(PressedButton.B, (int)PlayerId.SINGLE);
	}
}
