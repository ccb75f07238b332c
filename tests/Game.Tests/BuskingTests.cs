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
		Countdown.OnCountdownStarted += counted;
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
		finally { Countdown.OnCountdownStarted -= counted; }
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

	// Four beats of fast tapping: the first tap is judged against the beat, later ones only keep it going; a pause of
	// over a second fails it.
	[Theory]
	[InlineData(-0.6f, true, TargetState.EARLY, 50)]
	[InlineData(0f, true, TargetState.PERFECT, 100)]
	[InlineData(0.6f, true, TargetState.LATE, 50)]
	[InlineData(0f, false, TargetState.MISS, 0)]
	public void AFastTapCountsItsFirstTapAndFailsOnAPause(float first, bool keepTapping, TargetState state, float score)
	{
		var target = (FastTapTarget)Spawn(TouchTargetPayload.TargetType.ReallyFastTap);
		BuskingScene.RunTo(target.startTime + first);
		BuskingScene.Tap(target.tapTarget);
		for (float t = 0; t < 3f && done.Count == 0; t += 0.5f)
		{
			Engine.Run(0.5f);
			if (keepTapping) BuskingScene.Tap(target.tapTarget);
		}
		Assert.Equal(state, done.Single().state);
		Assert.Equal(score, done.Single().score);
	}

	// Three periods of alternate taps, one side a period (a beat, or half a beat for the fast kind), the first ones left
	// untapped: each tap scores, a missed side is a strike, three strikes fail it.
	[Theory]
	[InlineData(TouchTargetPayload.TargetType.X2TapSame, 0, TargetState.PERFECT, 150)]
	[InlineData(TouchTargetPayload.TargetType.X2TapSame, 1, TargetState.PARTIAL, 100)]
	[InlineData(TouchTargetPayload.TargetType.X2TapSame, 3, TargetState.MISS, 0)]
	[InlineData(TouchTargetPayload.TargetType.X4TapSame, 1, TargetState.PARTIAL, 125)]
	public void AltTapsScoreEachSideTappedInItsPeriodAndFailOnThreeStrikes(TouchTargetPayload.TargetType type, int untapped, TargetState state, float score)
	{
		var target = (AltTapTarget)Spawn(type, 3);
		var sides = new[] { target.leftTarget, target.rightTarget };
		var was = new bool[2];
		int periods = 0;
		for (float t = 0; t < 4f && done.Count == 0; t += Engine.FrameTime)
		{
			for (int i = 0; i < 2; i++)
			{
				if (sides[i].targetEnabled && !was[i] && periods++ >= untapped) BuskingScene.Tap(sides[i]);
				was[i] = sides[i].targetEnabled;
			}
			Engine.Step();
		}
		Assert.Equal(state, done.Single().state);
		Assert.Equal(score, done.Single().score);
	}

	// A freeze: its first handle grabbed before, on or after the beat and swept the way it points, or swept another way.
	[Theory]
	[InlineData(-0.4f, 1f, 0f, TargetState.EARLY, 75)]
	[InlineData(0f, 1f, 0f, TargetState.PERFECT, 150)]
	[InlineData(0.4f, 1f, 0f, TargetState.LATE, 75)]
	[InlineData(0f, 0f, 1f, TargetState.MISS, 0)]
	public void AFreezeCountsWhenItsHandleIsGrabbedAndWhichWayItIsSwept(float offset, float x, float y, TargetState state, float score)
	{
		var target = (FreezeTarget)Spawn(TouchTargetPayload.TargetType.FreezeRight);
		BuskingScene.RunTo(target.startTime + offset);
		BuskingScene.Flick(target.drag1, new Vector2(x, y));
		Assert.Equal(state, done.Single().state);
		Assert.Equal(score, done.Single().score);
	}

	// A circle drag is judged on when it starts (a little before the beat is still on it); never started, it is missed.
	[Theory]
	[InlineData(-0.4f, TargetState.EARLY, 75)]
	[InlineData(-0.1f, TargetState.PERFECT, 150)]
	[InlineData(0.4f, TargetState.LATE, 75)]
	[InlineData(null, TargetState.MISS, 0)]
	public void ACircleCountsByWhenItsDragStarts(float? offset, TargetState state, float score)
	{
		var target = (CircularTarget)Spawn(TouchTargetPayload.TargetType.CircularClockwise);
		if (offset.HasValue)
		{
			BuskingScene.RunTo(target.startTime + offset.Value);
			BuskingScene.Flick(target.dragTarget, Vector2.right);
		}
		else Engine.Run(2.5f);
		Assert.Equal(state, done.Single().state);
		Assert.Equal(score, done.Single().score);
	}

	// A pinch needs both handles on their marks within a tenth of a second; one alone, or one that has sprung back
	// before the other lands, is missed when the window closes.
	[Theory]
	[InlineData(true, 0f, TargetState.PERFECT, 300)]
	[InlineData(true, 0.3f, TargetState.MISS, 0)]
	[InlineData(false, 0f, TargetState.MISS, 0)]
	public void APinchNeedsBothHandlesOnTheirMarks(bool both, float gap, TargetState state, float score)
	{
		var target = (PinchExpandTarget)Spawn(TouchTargetPayload.TargetType.PinchOpen);
		Engine.Run(0.75f);
		BuskingScene.DragTo(target.drag1, target.drag1.dest.position);
		Engine.Run(gap);
		if (both) BuskingScene.DragTo(target.drag2, target.drag2.dest.position);
		DanceScene.RunUntil(() => done.Count > 0, 2.5f);
		Assert.Equal(state, done.Single().state);
		Assert.Equal(score, done.Single().score);
	}

	// Seven more taps on the first beat make ten targets; hitting 4, 5, 7, 9 or 10 of them lands just under grade C and
	// on grades C, B and A and full marks.
	[Theory]
	[InlineData(4, RoutineRank.FAIL)]
	[InlineData(5, RoutineRank.THREECROWNS)]
	[InlineData(7, RoutineRank.FOURCROWNS)]
	[InlineData(9, RoutineRank.FIVECROWNS)]
	[InlineData(10, RoutineRank.PERFECT)]
	public void TheRankFollowsTheAccuracyGrades(int hits, RoutineRank rank)
	{
		var track = BuskingScene.Routine.track;
		var first = track.GetAllEvents()[0];
		var added = Enumerable.Range(0, 7).Select(i => new SonicBloom.Koreo.KoreographyEvent { StartSample = first.StartSample, Payload = first.Payload }).ToList();
		added.ForEach(e => track.AddEvent(e));
		try
		{
			using (var b = BuskingScene.Build<RhythmDance>())
			{
				b.scene.Begin();
				var onFirstBeat = Enumerable.Range(0, 8).Select(i => b.Next<TimedTapTarget>(4f)).ToList();
				BuskingScene.RunTo(onFirstBeat[0].startTime);
				foreach (var t in onFirstBeat.Take(hits)) BuskingScene.Tap(t.tapTarget);
				var second = b.Next<TimedTapTarget>(1f);
				BuskingScene.RunTo(second.startTime);
				if (hits > 8) BuskingScene.Tap(second.tapTarget);
				var flick = b.Next<FlickTarget>(1f);
				BuskingScene.RunTo(flick.startTime);
				if (hits > 9) BuskingScene.Flick(flick.dragTarget, Vector2.right);
				DanceScene.RunUntil(() => b.scene.dance.resultsDialog.gameObject.activeSelf, 3f);

				Assert.Equal(hits / 10f, Stat(b.scene, Statistic.StatisticType.BUSKING_ACCURACY));
				Assert.Equal(rank, (RoutineRank)(int)Stat(b.scene, Statistic.StatisticType.BUSKING_RANK));
			}
		}
		finally { added.ForEach(e => track.RemoveEvent(e)); }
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
