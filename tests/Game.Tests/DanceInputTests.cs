using System.Linq;
using com.galrarex;
using Rewired;
using UnityEngine;
using Xunit;

// J20: dance input: pad presses on the beat become the patterns of the control scheme (InputGamepad), touches become
// gestures (InputGesture), and both reach the dancer's controller as commands; holds and stick spins.
[Collection("Game")]
public class DanceInputTests
{
	readonly GameFixture game;

	public DanceInputTests(GameFixture game) { this.game = game; }

	[Fact]
	public void APadPatternAndATouchGestureReachTheDancerAsTheirCommands()
	{
		using (var scene = new InputScene())
		{
			// B on two beats is the Standard scheme's B pattern, an alt tap: from Ready the dancer starts into Shuffle.
			DanceScene.Beats("B", 2);
			var pad = scene.commands.Single(c => c.controlType == ControlType.B);
			Assert.Equal(CommandType.STARTING_MOVE, pad.type);
			DanceScene.RunUntil(() => scene.Player.currentSequence.name == "NoogieShuffle", 1f);
			Assert.Equal("NoogieShuffle", scene.Player.currentSequence.name);

			// Two taps close together within three quarters of a beat: a fast tap, the dancer kicks.
			scene.AddTouchInput();
			InputScene.TapAt(new Vector2(500, 500));
			Engine.Run(0.2f);
			InputScene.TapAt(new Vector2(505, 500));
			var touch = scene.commands.Single(c => c.controlType == ControlType.FAST_TAP);
			Assert.Equal(CommandType.MOVE, touch.type);
			Assert.Equal("NoogieKick", touch.sequence.name);
			DanceScene.RunUntil(() => scene.Player.currentSequence.name == "NoogieKick", 1f);
			Assert.Equal("NoogieKick", scene.Player.currentSequence.name);
		}
	}

	// In the dance, the Standard scheme's stick patterns: up takes the dancer from downrock back to toprock; a face
	// button tapped while the stick is held down, then the stick let go, is the freeze control; a lone press sends nothing.
	[Fact]
	public void TheStickPatternsLeaveDownrockAndFreeze()
	{
		using (var scene = new InputScene())
		{
			DanceScene.Beats("A", 2);
			InputScene.Hold("Vertical", 0.15f, -1f);
			DanceScene.RunUntil(() => scene.Player.currentSequence.name == "NoogieSweep", 1f);
			Assert.Equal("NoogieSweep", scene.Player.currentSequence.name);
			InputScene.Hold("Vertical", 0.15f);
			DanceScene.RunUntil(() => scene.Player.currentSequence.name == "NoogieToprock", 1f);
			Assert.Equal("NoogieToprock", scene.Player.currentSequence.name);

			var pad = ReInput.players.GetPlayer(0);
			pad.SetAxis("Vertical", -1f);
			Engine.Run(0.15f);
			DanceScene.Tap("B");
			pad.SetAxis("Vertical", 0f);
			DanceScene.RunUntil(() => scene.commands.Last().controlType == ControlType.DOWN2, 0.5f);
			DanceScene.Tap("X");
			DanceScene.RunUntil(() => scene.Player.currentSequence.name == "NoogieChair", 1.5f);
			Assert.Equal("NoogieChair", scene.Player.currentSequence.name);
			Assert.Equal(ControlType.DOWN2, scene.commands.Last().controlType);
		}
	}

	// Presses a beat apart fit the two-beat window as the B pattern; two beats apart the window never holds both.
	[Theory]
	[InlineData(0.5f, true)]
	[InlineData(1.0f, false)]
	public void TwoPressesMakeAPatternOnlyWithinTheBeatRange(float gap, bool matched)
	{
		using (var p = new PadInput())
		{
			DanceScene.Tap("B");
			Engine.Run(gap - Engine.FrameTime);
			DanceScene.Tap("B");
			Engine.Run(1.2f);
			Assert.Equal(matched, p.sent.Contains("B"));
			Assert.Equal(new[] { matched }, p.patterns.Distinct());
		}
	}

	// The game names a half turn by the sign of the stick's cross product: from right towards up is Clockwise.
	[Fact]
	public void TurningTheStickSpinsInItsDirection()
	{
		using (var p = new PadInput())
		{
			InputScene.TurnStick(15);
			Assert.Contains(PressedButton.Clockwise, p.accepted);
			Assert.DoesNotContain(PressedButton.CounterClockwise, p.accepted);
			p.accepted.Clear();
			Engine.Run(0.6f);
			InputScene.TurnStick(-15);
			Assert.Contains(PressedButton.CounterClockwise, p.accepted);
			Assert.DoesNotContain(PressedButton.Clockwise, p.accepted);
		}
	}

	// A face button held past the hold threshold (0.25 s) holds and lets go on release; let go before it, it is a
	// press, and two such presses a beat apart make the A pattern.
	[Fact]
	public void AButtonHeldIsAHoldButReleasedEarlyIsAPress()
	{
		using (var p = new PadInput())
		{
			InputScene.Hold("A", 0.5f);
			Engine.Run(0.2f);
			Assert.Equal(new[] { "HOLD (1.0, 0.0)", "HOLD (0.0, 0.0)" }, p.sent);

			p.sent.Clear();
			InputScene.Hold("A", 0.1f);
			Engine.Run(0.4f - Engine.FrameTime);
			InputScene.Hold("A", 0.1f);
			Engine.Run(1.2f);
			Assert.Equal(new[] { "A" }, p.sent);
		}
	}
}
