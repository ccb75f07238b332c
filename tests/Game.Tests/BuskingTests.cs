using System;
using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using UnityEngine;
using Xunit;

// J15: busking with rhythm targets: the routine's targets come up ahead of their beats, touches complete them, the bar
// and the rank follow the accuracy; DebugRhythmDance logs each hit's timing.
[Collection("Game")]
public class BuskingTests : IDisposable
{
	readonly GameFixture game;
	readonly List<TargetScorePayload> done = new List<TargetScorePayload>();
	readonly Action<TargetScorePayload> completed;

	public BuskingTests(GameFixture game)
	{
		this.game = game;
		completed = done.Add;
		RhythmTarget.OnComplete += completed;
	}

	GameObject bench;

	public void Dispose()
	{
		RhythmTarget.OnComplete -= completed;
		if (bench) { UnityEngine.Object.Destroy(bench); Engine.Step(); }
	}

	float Stat(DanceScene s, Statistic.StatisticType t) { return s.player.stats.Get(t).value; }

	[Fact]
	public void TargetsTouchedOnAndOffTheBeatAndOneMissedGiveScoreMedalsAndRank()
	{
		var counts = new List<int>();
		Action<int, float> counted = (n, d) => counts.Add(n);
		global::Countdown.OnCountdownStarted += counted;
		try
		{
			using (var b = BuskingScene.Build<RhythmDance>())
			{
				b.scene.Begin();
				var first = b.Next<TimedTapTarget>(4f);
				BuskingScene.RunTo(first.startTime);
				BuskingScene.Tap(first.tapTarget);
				Assert.Contains("PERFECT!", b.Popups());
				var second = b.Next<TimedTapTarget>(1f);
				BuskingScene.RunTo(second.startTime + 0.4f);
				BuskingScene.Tap(second.tapTarget);
				Assert.Contains("LATE", b.Popups());
				DanceScene.RunUntil(() => b.scene.dance.resultsDialog.gameObject.activeSelf, 3f);

				Assert.Equal(new[] { "TimedTapTarget PERFECT 100", "TimedTapTarget LATE 50", "FlickTarget MISS 0" }, done.Select(d => d.type.Name + " " + d.state + " " + d.score));
				Assert.Equal(new[] { 4 }, counts);
				Assert.Equal(150, Stat(b.scene, Statistic.StatisticType.BUSKING_SCORE));
				Assert.Equal(2f / 3f, Stat(b.scene, Statistic.StatisticType.BUSKING_ACCURACY), 3);
				Assert.Equal(1, Stat(b.scene, Statistic.StatisticType.BUSKING_PERFECT_COUNT));
				Assert.Equal(1, Stat(b.scene, Statistic.StatisticType.BUSKING_LATE_COUNT));
				Assert.Equal(RoutineRank.THREECROWNS, (RoutineRank)(int)Stat(b.scene, Statistic.StatisticType.BUSKING_RANK));
				// Two hits of three: past grade C (0.5) the first medal is won, the second is (0.667 - 0.5) / 0.2 full.
				Assert.Equal("150", b.bar.scoreField.text);
				Assert.Equal(new[] { 1f, 0.833f, 0f }, b.bar.medals.Select(m => (float)Math.Round(m.progressDisplay.fillAmount, 3)));
			}
		}
		finally { global::Countdown.OnCountdownStarted -= counted; }
	}

	[Fact]
	public void NoTargetHitIsNoSuccess()
	{
		using (var b = BuskingScene.Build<RhythmDance>())
		{
			b.scene.Begin();
			DanceScene.RunUntil(() => b.scene.dance.resultsDialog.gameObject.activeSelf, 7f);
			Assert.Equal(3, done.Count(d => d.state == TargetState.MISS));
			Assert.Equal(0, Stat(b.scene, Statistic.StatisticType.BUSKING_ACCURACY));
			Assert.Equal(RoutineRank.INCOMPLETE, (RoutineRank)(int)Stat(b.scene, Statistic.StatisticType.BUSKING_RANK));
		}
	}

	[Fact]
	public void TheDebugSessionLogsEachHitsTimingAndOffersARestart()
	{
		using (var b = BuskingScene.Build<DebugRhythmDance>())
		{
			var debug = (DebugRhythmDance)b.scene.dance;
			b.scene.Begin();
			var first = b.Next<TimedTapTarget>(4f);
			Assert.Equal("154350", first.debugText.text);
			BuskingScene.RunTo(first.startTime + 0.3f);
			BuskingScene.Tap(first.tapTarget);
			DanceScene.RunUntil(() => debug.restart.gameObject.activeSelf, 4f);

			var log = debug.debugLog.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).ToArray();
			Assert.Single(log);
			Assert.StartsWith("LATE: 0.3", log[0]);
			Assert.StartsWith("0.3", debug.average.text);
			Assert.False(debug.resultsDialog.gameObject.activeSelf);
		}
	}

	// Made by the factory as InputKoreographer makes it, then touched: before, on, or after its beat, or not at all.
	[Theory]
	[InlineData(-0.4f, TargetState.EARLY, 50)]
	[InlineData(0f, TargetState.PERFECT, 100)]
	[InlineData(0.4f, TargetState.LATE, 50)]
	[InlineData(null, TargetState.MISS, 0)]
	public void ATapCountsByHowFarFromItsBeatItIsTouched(float? offset, TargetState state, float score)
	{
		var target = (TimedTapTarget)Spawn(TouchTargetPayload.TargetType.Tap);
		if (offset.HasValue)
		{
			BuskingScene.RunTo(target.startTime + offset.Value);
			BuskingScene.Tap(target.tapTarget);
		}
		else Engine.Run(2f);
		Assert.Equal(state, done.Single().state);
		Assert.Equal(score, done.Single().score);
	}

	// A one-second hold: pressed on its beat or late, released at its end or early.
	[Theory]
	[InlineData(0f, 1f, TargetState.PERFECT, 200)]
	[InlineData(0f, 0.3f, TargetState.EARLY, 100)]
	[InlineData(0.35f, 1f, TargetState.LATE, 100)]
	[InlineData(0.6f, 1f, TargetState.MISS, 0)]
	public void AHoldCountsByWhenItIsPressedAndReleased(float press, float release, TargetState state, float score)
	{
		var target = (HoldTarget)Spawn(TouchTargetPayload.TargetType.HoldToRelease, 2);
		BuskingScene.RunTo(target.startTime + press);
		BuskingScene.Down(target.tapTarget);
		BuskingScene.RunTo(target.startTime + release);
		BuskingScene.Up(target.tapTarget);
		Assert.Equal(state, done.Single().state);
		Assert.Equal(score, done.Single().score);
	}

	[Theory]
	[InlineData(1f, 0f, TargetState.PERFECT)]
	[InlineData(0f, 1f, TargetState.MISS)]
	public void AFlickCountsOnlyTheWayItsArrowPoints(float x, float y, TargetState state)
	{
		var target = (FlickTarget)Spawn(TouchTargetPayload.TargetType.FlickRight);
		BuskingScene.RunTo(target.startTime);
		BuskingScene.Flick(target.dragTarget, new Vector2(x, y));
		Assert.Equal(state, done.Single().state);
	}

	RhythmTarget Spawn(TouchTargetPayload.TargetType type, int beats = 0)
	{
		DanceScene.Level(DanceMode.RHYTHM).routine = BuskingScene.Routine;
		var canvas = BuskingScene.Bench();
		var factory = canvas.gameObject.AddComponent<RhythmTargetFactory>();
		factory.Initialize(canvas);
		var target = factory.MakeRhythmTarget(BuskingScene.Event(type, beats));
		target.PlayIntro();
		Engine.Step();
		bench = canvas.gameObject;
		return target;
	}
}
