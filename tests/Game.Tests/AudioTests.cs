/*
 * xUnit tests in the shared "Game" collection drive AudioManager through the engine's frames. They
 * check which playlist clip plays, its volume, time and pause state, which MasterAudio sound
 * groups sound, which Koreography events are heard and whether a pad vibrates. The helpers build
 * each GameObject inactive, wire its fields and only then activate it, so the components wake up
 * with every reference already set. Most tests finish with Reset, or by destroying what they built
 * and stepping a frame, so the next test starts with no music playing and no dance state left
 * over.
 */
using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using DarkTonic.MasterAudio;
using Rewired;
using SonicBloom.Koreo;
using UnityEngine;
using Xunit;

// J24: audio (AudioManager's music and sound effects, CharacterSFX, BattleAudio).
[Collection("Game")]
public class AudioTests
{
	/// <summary>
	/// Shared across the collection; its Log is read from a count taken at a test's start so only
	/// that test's own messages are checked.
	/// </summary>
	readonly GameFixture game;

	public AudioTests(GameFixture game) { this.game = game; }

	static PlaylistController Controller(string name) { return PlaylistController.InstanceByName(name); }

	// Leaves no music, Koreography or dance choice behind for the next test, and the menu free to start.
	static void Reset(float trackLength)
	{
		// Puts normal time flow back before the playlists are touched.
		Time.timeScale = 1f;
		// Passing through a cutscene track is what lets the next SetMenuMusic start a menu loop
		// instead of keeping the one already playing, as the menu-loop test shows.
		AudioManager.Get.SetCutsceneMusic("StoryLoops/FK_STORY_09_ROOFTOP");
		MasterAudio.StopAllPlaylists();
		AudioManager.Get.ClearKoreographies();
		AudioManager.Get.ClearBattleMusic();
		var current = GameState.Get.current;
		// locationConfig can be null once no location is set; callers that did not change the
		// track length pass 0.
		if (current.locationConfig != null) current.locationConfig.trackLength = trackLength;
		current.routine = null;
		current.locationId = LocationId.NONE;
		current.danceMode = DanceMode.NONE;
	}

	[Fact]
	public void MusicRunsFromTheMenuThroughTheDanceToTheResults()
	{
		// Marks where this test's log lines begin.
		int logged = game.Log.Count;
		var audio = AudioManager.Get;
		var menu = Controller("MenuPlaylist");
		var dance = Controller("DancePlaylist");
		// The global flow's main menu, extras and map each start the menu loop over what played before.
		foreach (var e in new[] { "GlobalMainMenu", "Extras", "GlobalMap" })
		{
			// Set before each step so every GoTo has to start the menu loop again rather than find
			// it already running.
			audio.SetCutsceneMusic("StoryLoops/FK_STORY_09_ROOFTOP");
			Menus.GoTo(e);
			Assert.StartsWith("FK_GAME_MENU_", menu.ActiveAudioSource.clip.name);
			Assert.True(menu.ActiveAudioSource.isPlaying);
		}

		var current = GameState.Get.current;
		current.locationId = LocationId.STUDIO;
		current.danceMode = DanceMode.SOLO_FREESTYLE;
		float trackLength = current.locationConfig.trackLength;
		current.routine = new RoutineConfig { koreographyResource = "Koreography/Studio_Freestyle" };
		var meta = new List<string>();
		// Collects the text of each event heard on the "Meta" track, in order.
		KoreographyEventCallbackWithTime heard = (e, sample, delta, slice) => meta.Add(e.GetTextValue());
		Koreographer.Instance.RegisterForEventsWithTime("Meta", heard);
		// The old volume is saved for the finally block; 0.5 is then expected on the dance
		// playlist's _playlistVolume.
		float volume = audio.musicVolume;
		audio.musicVolume = 0.5f;
		try
		{
			audio.SetLocationAudio(true);
			audio.StartBattleMusic();
			// 1.1 seconds is enough for the START event but not the END one.
			Engine.Run(1.1f);
			// The END event at sample 176400 of 44100 Hz gives the track's length.
			Assert.Equal(4f, current.locationConfig.trackLength);
			Assert.Equal("FK_STUDIO_FREESTYLE", dance.ActiveAudioSource.clip.name);
			Assert.True(dance.ActiveAudioSource.isPlaying);
			Assert.Equal(0.5f, dance._playlistVolume);
			Assert.False(menu.ActiveAudioSource.isPlaying);
			Assert.Equal(new[] { "START" }, meta);

			// Pausing the game pauses the dance music where it is.
			GlobalSystem.Instance.Paused = true;
			// While paused the clip's play position must not move.
			float at = dance.ActiveAudioSource.time;
			Engine.Run(0.5f);
			Assert.Equal(at, dance.ActiveAudioSource.time);
			GlobalSystem.Instance.Paused = false;
			// Unpaused time adds up to 1.1 + 3 = 4.1 seconds, past the 4-second track, so END is
			// heard.
			Engine.Run(3f);
			Assert.Equal(new[] { "START", "END" }, meta);

			// A PERFECT rank picks the five-crown results clip and its crowd sound.
			audio.PlaySoloResultsMusic(RoutineRank.PERFECT);
			Assert.Equal("FK_GAME_RESULTS_5CROWN", dance.ActiveAudioSource.clip.name);
			Assert.True(MasterAudio.IsSoundGroupPlaying("FK_GAME_RESULTS_5_CROWD"));

			audio.RecordCrackle(true);
			Engine.Run(1f);
			Assert.True(MasterAudio.IsSoundGroupPlaying("FK_SFX_RECORDCRACKLE_LOOP"));
			audio.RecordCrackle(false);
			Assert.False(MasterAudio.IsSoundGroupPlaying("FK_SFX_RECORDCRACKLE_LOOP"));
			// Nothing logged since the mark may begin with "Exception" or "Error".
			Assert.DoesNotContain(game.Log.Skip(logged), l => l.StartsWith("Exception") || l.StartsWith("Error"));
		}
		finally
		{
			// Unregisters by the delegate's target, the closure object holding meta.
			Koreographer.Instance.UnregisterForAllEvents(heard.Target);
			audio.musicVolume = volume;
			// Passing the saved length undoes the value the END event wrote.
			Reset(trackLength);
		}
	}

	[Fact]
	public void TheMenuLoopChangesOnEachReturnToTheMenuAndKeepsPlayingWhileThere()
	{
		var audio = AudioManager.Get;
		var menu = Controller("MenuPlaylist");
		var cutscene = Controller("CutscenePlaylist");
		audio.SetCutsceneMusic("StoryLoops/FK_STORY_09_ROOFTOP");
		Assert.Equal("FK_STORY_09_ROOFTOP", cutscene.ActiveAudioSource.clip.name);
		Assert.True(cutscene.ActiveAudioSource.isPlaying);

		// Starting the menu loop stops the cutscene track.
		audio.SetMenuMusic(0);
		Assert.False(cutscene.ActiveAudioSource.isPlaying);
		string first = menu.ActiveAudioSource.clip.name;
		Engine.Run(0.5f);
		// A second call while the loop plays keeps the same clip and its position, which after 0.5
		// seconds is past 0.4.
		audio.SetMenuMusic(0);
		Assert.Equal(first, menu.ActiveAudioSource.clip.name);
		Assert.True(menu.ActiveAudioSource.time > 0.4f);

		// An unknown track only logs a warning, yet it still counts as leaving the menu, so the
		// next SetMenuMusic picks a different loop.
		audio.SetCutsceneMusic("StoryLoops/NO_SUCH_TRACK");
		Assert.Contains("Warning: Couldn't find cutscene track: StoryLoops/NO_SUCH_TRACK", game.Log);
		audio.SetMenuMusic(0);
		Assert.NotEqual(first, menu.ActiveAudioSource.clip.name);
		Assert.StartsWith("FK_GAME_MENU_", menu.ActiveAudioSource.clip.name);
		Reset(0f);
	}

	[Fact]
	public void PausingTheGameLeavesTheMenuMusicToPauseMenuMusic()
	{
		var audio = AudioManager.Get;
		var menu = Controller("MenuPlaylist").ActiveAudioSource;
		audio.SetCutsceneMusic("StoryLoops/FK_STORY_09_ROOFTOP");
		audio.SetMenuMusic(0);
		// A game pause alone leaves menu music playing; only PauseMenuMusic stops and resumes it.
		GlobalSystem.Instance.Paused = true;
		Assert.True(menu.isPlaying);
		audio.PauseMenuMusic(true);
		Assert.False(menu.isPlaying);
		audio.PauseMenuMusic(false);
		Assert.True(menu.isPlaying);
		GlobalSystem.Instance.Paused = false;

		var cutscene = Controller("CutscenePlaylist").ActiveAudioSource;
		audio.SetCutsceneMusic("StoryLoops/FK_STORY_09_ROOFTOP");
		// Cutscene music, unlike menu music, follows the game pause.
		GlobalSystem.Instance.Paused = true;
		Assert.False(cutscene.isPlaying);
		GlobalSystem.Instance.Paused = false;
		Assert.True(cutscene.isPlaying);
		Reset(0f);
	}

	[Fact]
	public void TheTutorialLayersPlayTogetherWithOneHeard()
	{
		var audio = AudioManager.Get;
		audio.SetTutorialAudio(true);
		var layer1 = Controller("TutorialPlaylistController1").ActiveAudioSource;
		var layer2 = Controller("TutorialPlaylistController2").ActiveAudioSource;
		try
		{
			// One frame starts both layers; both loop, but only the first is audible.
			Engine.Step();
			Assert.True(layer1.isPlaying && layer2.isPlaying);
			Assert.True(layer1.loop && layer2.loop);
			Assert.True(layer1.volume > 0f);
			Assert.Equal(0f, layer2.volume);
			Assert.Equal(1, Koreographer.Instance.GetNumLoadedKoreography());

			// Selecting layer 2 swaps which layer carries the volume.
			audio.SetTutorialAudioLayers(2);
			Assert.Equal(0f, layer1.volume);
			Assert.True(layer2.volume > 0f);

			// Run 0.1 seconds past the one-second fade; both layers stop and the playlist volume
			// is back to 1.
			audio.FadeoutPlaylist(1f);
			Engine.Run(1.1f);
			Assert.False(layer1.isPlaying || layer2.isPlaying);
			Assert.Equal(1f, Controller("TutorialPlaylistController2")._playlistVolume);
		}
		finally
		{
			// Object.Destroy takes effect at the end of the frame, hence the Step before Reset.
			Object.Destroy(Object.FindObjectOfType<DynamicSoundGroupCreator>().gameObject);
			Engine.Step();
			Reset(0f);
		}
	}

	/// <summary>
	/// Inactive while wiring so BattleAudio sees playOnStart and its controller when it starts.
	/// </summary>
	static PlaylistController Battle(bool playOnStart)
	{
		var go = new GameObject("Battle");
		go.SetActive(false);
		var controller = go.AddComponent<PlaylistController>();
		var battle = go.AddComponent<BattleAudio>();
		battle.playOnStart = playOnStart;
		battle.playlistController = controller;
		go.SetActive(true);
		return controller;
	}

	[Fact]
	public void BattleAudioStartsTheDemoPlaylistOnlyWhenSetToPlayOnStart()
	{
		var quiet = Battle(false);
		var demo = Battle(true);
		// One frame runs the components' Start.
		Engine.Step();
		Assert.False(quiet.ActiveAudioSource.isPlaying);
		Assert.True(demo.ActiveAudioSource.isPlaying);
		Assert.Equal("FK_BATTLE_DEMO", demo.ActiveAudioSource.clip.name);
		Object.Destroy(quiet.gameObject);
		Object.Destroy(demo.gameObject);
		Engine.Step();
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		// worldPositionStays false keeps the child's local transform as created.
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// A dancer as the dance scenes hold it, with its sound effects below it.
	static Character Dancer(PlayerId pid)
	{
		var go = new GameObject("Character");
		go.SetActive(false);
		var c = go.AddComponent<Character>();
		c.pid = pid;
		c.characterSpriteContainer = Child(go, "Sprites");
		c.colorSprite = Child(c.characterSpriteContainer, "Color").AddComponent<SpriteRenderer>();
		c.shadowSprite = Child(c.characterSpriteContainer, "Shadow").AddComponent<SpriteRenderer>();
		var metronome = Child(go, "InputMetronome");
		// The metronome's own object stays inactive, so activating the dancer does not activate
		// it.
		metronome.SetActive(false);
		c.inputMetronome = metronome.AddComponent<CharacterInputMetronome>();
		c.acceptedInputFeedback = Child(go, "AcceptedInput").AddComponent<AcceptedInputFeedback>();
		c.strobeEffect = Child(go, "Strobe").AddComponent<StrobeEffect>();
		c.sfx = Child(go, "SFX").AddComponent<CharacterSFX>();
		go.SetActive(true);
		return c;
	}

	// A dancer with its sound effects in the solo dance: the move a transition leads to clicks, then its foley
	// and its new-move bonus sound.
	[Fact]
	public void AScoredMoveClicksAndItsBonusSounds()
	{
		// The extra setup gives the solo player a CharacterSFX under an "SFX" node.
		using (var scene = DanceScene.Build<SoloFreestyleDance>(more: s => s.player.sfx = DanceScene.Node("SFX", s.player.transform).AddComponent<CharacterSFX>()))
		{
			scene.Begin();
			// Waits up to 4 seconds for the player's input to be unmuted.
			DanceScene.RunUntil(() => !scene.player.muteInput, 4f);
			DanceScene.Beats("A", 2);
			DanceScene.Beats("B", 2);
			// Waits up to a second for the transition to reach its move.
			DanceScene.RunUntil(() => scene.player.currentSequence.name == "NoogieShuffle", 1f);
			Assert.Equal("NoogieShuffle", scene.player.currentSequence.name);
			Assert.True(MasterAudio.IsSoundGroupPlaying("FK_SFX_A55_CLICK_TOPROCK"));
			Assert.True(MasterAudio.IsSoundGroupPlaying("FK_SFX_Noogie_TOPROCK_NoogieShuffle"));
			Assert.True(MasterAudio.IsSoundGroupPlaying("FK_SFX_FLAVOR_BONUS"));
		}
	}

	[Fact]
	public void CharacterSfxSoundsTheDancersEventsAndRumblesItsPad()
	{
		int logged = game.Log.Count;
		// A virtual joystick on player 1 gives the rumble a pad to vibrate.
		var pad = ReInput.players.GetPlayer(1).controllers.AddJoystick();
		var dancer = Dancer(PlayerId.P1);
		try
		{
			Engine.Step();
			dancer.RaiseUpkeepFailure();
			Assert.True(MasterAudio.IsSoundGroupPlaying("FK_SFX_RETURNTOIDLE"));

			// The strobe starts its sound and drops the dance music's lowpass cutoff to 100.
			dancer.SetStrobeEffect(true);
			Assert.True(MasterAudio.IsSoundGroupPlaying("FK_SFX_POWER_STROBE_4BARS"));
			Assert.True(AudioManager.Get.audioMixer.GetFloat("DanceMusicLowpassCutoff", out float cutoff));
			Assert.Equal(100f, cutoff);
			// Half a second lets the rumble reach the pad.
			Engine.Run(0.5f);
			Assert.True(pad.GetVibration(0) > 0f);
			Assert.DoesNotContain(game.Log.Skip(logged), l => l.StartsWith("Exception") || l.StartsWith("Error"));
		}
		finally
		{
			// Undoes the strobe's sound, cutoff and rumble and removes the virtual pad before
			// destroying the dancer.
			AudioManager.Get.StopSoundEffect("FK_SFX_POWER_STROBE_4BARS");
			AudioManager.Get.audioMixer.SetFloat("DanceMusicLowpassCutoff", 22000f);
			com.galrarex.rumble.RumbleManager.Get.Stop();
			ReInput.players.GetPlayer(1).controllers.RemoveJoystick(pad);
			Object.Destroy(dancer.gameObject);
			Engine.Step();
		}
	}
}
