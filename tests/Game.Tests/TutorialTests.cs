using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.galrarex;
using Rewired;
using UnityEngine;
using Xunit;

// J19: tutorials and lessons.
[Collection("Game")]
public class TutorialTests
{
	readonly GameFixture game;

	public TutorialTests(GameFixture game) { this.game = game; }

	// The basics tutorial's dance, as a new game's GlobalSystemIsFTUE sets it up, in a scene whose HUD canvas takes the tutorial.
	static DanceScene BasicsScene()
	{
		return DanceScene.Build<TutorialDance>(DanceMode.TUTORIAL, s => s.dance.targetCanvas = s.hud.GetComponent<Canvas>());
	}

	// The lesson the tutorial shows now, if any.
	static string ActiveLesson(DanceScene scene)
	{
		var lesson = scene.hud.GetComponentsInChildren<Lesson>().FirstOrDefault();
		return lesson ? lesson.name : null;
	}

	[Fact]
	public void BasicsTutorialRunsItsLessonsAsThePlayerDancesThenSetsItsFlagAndSaves()
	{
		int mark = game.Log.Count;
		bool ended = false;
		Action onEnd = () => ended = true;
		com.galrarex.Tutorial.TutorialEnd += onEnd;
		try
		{
			using (var scene = BasicsScene())
			{
				File.Delete(Path.Combine(Application.persistentDataPath, "v1_fk.sav"));
				scene.Begin();
				var seen = new List<string>();
				// A press on each beat: it dismisses the press-to-continue lessons; two A's dance toprock, two B's shuffle.
				for (int beat = 0; beat < 60 && !ended; beat++)
				{
					DanceScene.Tap(beat / 2 % 2 == 0 ? "A" : "B");
					for (int i = 0; i < 29 && !ended; i++)
					{
						Engine.Step();
						var lesson = ActiveLesson(scene);
						if (lesson != null && (seen.Count == 0 || seen[seen.Count - 1] != lesson)) seen.Add(lesson);
					}
				}
				Assert.Equal(new[] { "Welcome", "Toprock", "Marks", "Moves", "Score", "Freestyle" }, seen);
				Assert.True(ended);
				Engine.Step();
				Assert.True(GameState.Get.tutorialFlags.HasFlag(TutorialFlag.BASICS));
				Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "v1_fk.sav")));
				Assert.True(((TutorialDance)scene.dance).tutorialBlur.activeSelf);
				Assert.Equal("Map", Menus.FsmState);
			}
		}
		finally
		{
			com.galrarex.Tutorial.TutorialEnd -= onEnd;
			SelectScenes.Restore();
		}
		Assert.DoesNotContain(game.Log.Skip(mark), l => l.StartsWith("Exception"));
	}

	// A press before the dismissal delay does not skip a lesson; once its prompt shows, a press moves on.
	[Fact]
	public void APressBeforeTheDismissalDelaySkipsNoLesson()
	{
		using (var scene = BasicsScene())
		{
			scene.Begin();
			// Different buttons, so the two presses make no dance move.
			DanceScene.Tap("X");
			Engine.Run(0.3f);
			Assert.Equal("Welcome", ActiveLesson(scene));
			Engine.Run(0.3f);
			Assert.True(scene.hud.transform.Find("BasicTutorial(Clone)/Welcome/Next").gameObject.activeSelf);
			DanceScene.Tap("Y");
			Assert.Equal("Toprock", ActiveLesson(scene));
		}
	}

	// A move of another category than the lesson asks, here a stick push down from toprock into downrock, fails the
	// step: its failed prompt replaces the lesson text and the step does not end.
	[Fact]
	public void AMoveOfTheWrongCategoryFailsTheLessonStep()
	{
		using (var scene = BasicsScene())
		{
			scene.Begin();
			Engine.Run(0.6f);
			DanceScene.Tap("Y");
			for (int i = 0; i < 4 && scene.player.currentSequence.category != MoveCategory.TOPROCK; i++)
			{
				DanceScene.Tap("A");
				DanceScene.RunUntil(() => scene.player.currentSequence.category == MoveCategory.TOPROCK, 0.5f);
			}
			var pad = ReInput.players.GetPlayer(0);
			pad.SetAxis("Vertical", -1);
			Engine.Run(0.15f);
			pad.SetAxis("Vertical", 0);
			Engine.Run(0.5f);

			var lesson = scene.hud.transform.Find("BasicTutorial(Clone)/Toprock");
			Assert.Equal(MoveCategory.DOWNROCK, scene.player.currentSequence.category);
			Assert.True(lesson.Find("Failed").gameObject.activeSelf);
			Assert.False(lesson.Find("Text").gameObject.activeSelf);
			Engine.Run(1.5f);
			Assert.Equal("Toprock", ActiveLesson(scene));
		}
	}
}
