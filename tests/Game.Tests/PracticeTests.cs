using System;
using com.galrarex;
using UnityEngine;
using Xunit;

// J17: practice mode: after a four-beat intro the player dances unscored to the song; its end sends the dancer off.
// A song with a closing chorus starts over from its fourth second instead.
[Collection("Game")]
public class PracticeTests
{
	readonly GameFixture game;

	public PracticeTests(GameFixture game) { this.game = game; }

	// Practice from the map's popup on the studio routine given, in a scene whose ambient tint is the one given.
	static DanceScene Build(int routine, Color tint)
	{
		return DanceScene.Build<PracticeDance>(DanceMode.PRACTICE, s => ((PracticeDance)s.dance).colors = new[] { tint }, routine);
	}

	[Fact]
	public void APracticeSessionDancesUnscoredUntilTheSongEndsTheDancerExits()
	{
		var tint = new Color(0.2f, 0.4f, 0.6f, 1f);
		using (var scene = Build(1, tint))
		{
			var player = scene.player;
			scene.Begin();
			Assert.Equal(tint, RenderSettings.ambientLight);
			Assert.Equal(1f, scene.dance.battleCamera.PositionSlider);
			DanceScene.RunUntil(() => !player.muteInput, 3f);
			DanceScene.Beats("A", 2);
			Assert.Equal(MoveCategory.TOPROCK, player.currentSequence.category);
			Assert.Equal(0f, player.scoring.GetTotalScore());
			var beatMeter = scene.hud.GetComponentInChildren<BeatMeter>(true);
			Assert.True(beatMeter.gameObject.activeSelf);

			DanceScene.RunUntil(() => player.muteInput, 20f);
			Engine.Run(0.2f);
			Assert.True(player.muteInput);
			Assert.Equal(player.controlMap.what.name, player.currentSequence.name);
			Assert.False(beatMeter.gameObject.activeSelf);
			Assert.Equal(0f, player.scoring.GetTotalScore());
		}
	}

	// The studio routine's song closes with a chorus (CHORUS2_END at 24.5 s): practice rewinds it to 4 s and goes on.
	[Fact]
	public void AChorusThatDoesNotResumeTheDanceRewindsTheSong()
	{
		bool ended = false;
		Action end = () => ended = true;
		Dance.OnSongEnded += end;
		try
		{
			using (var scene = Build(0, Color.white))
			{
				scene.Begin();
				var music = AudioManager.Get.GetActiveAudioSourceFromDancePlaylist();
				DanceScene.RunUntil(() => music.time > 24.4f, 25f);
				Engine.Run(0.3f);
				Assert.InRange(music.time, 4f, 4.5f);
				Engine.Run(1.5f);
				Assert.False(ended);
				Assert.False(scene.player.muteInput);
			}
		}
		finally
		{
			Dance.OnSongEnded -= end;
		}
	}
}
