/*
 * Routes game music and sound effects through MasterAudio playlists and Koreographer beat maps,
 * and other code reaches it through the static Get accessor on the global system. The setup
 * methods SetLocationAudio, SetTutorialAudio, StartCalibrationTrack, SetMenuMusic and
 * SetCutsceneMusic each clear the DancePlaylist songs, and all but SetTutorialAudio also unload
 * loaded koreography. They then queue or trigger clips, start playback and record the playlist
 * name in currentPlaylist. Fading, pausing and menu blips all act on that name, so they depend on
 * which setup method ran last. Music and effect volumes are copied into GameState whenever they
 * are set, and Start reads them back from GameState.
 */
using DarkTonic.MasterAudio;
using SonicBloom.Koreo;
using SonicBloom.Koreo.Players.MasterAudio;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace com.galrarex
{
    public class AudioManager : MonoBehaviour
    {
        public enum FadeType { IN, OUT };
        /// <summary>
        /// Backing value for sfxVolume. It stays 0 until Start copies the saved value from
        /// GameState, so an effect played before then with no override volume passes 0 to
        /// PlaySound.
        /// </summary>
        private float _sfxVolume = 0.0f;

		/// <summary>
		/// Name of the playlist most recently started by a setup method; it is null until one runs.
		/// FadeoutPlaylist treats the value TutorialPlaylist specially and fades each numbered
		/// tutorial controller instead of looking up a controller by that name.
		/// </summary>
		private string currentPlaylist;
		/// <summary>
		/// Reads and writes the MasterAudio playlist master volume directly. The setter also stores
		/// the value in GameState, which Start reads back.
		/// </summary>
		public float musicVolume
		{
			get
			{
				return MasterAudio.PlaylistMasterVolume;
			}
			set
			{
				MasterAudio.PlaylistMasterVolume = value;
				GameState.Get.musicVolume = value;
			}
		}
        /// <summary>
        /// Kept locally and mirrored into GameState. PlaySoundEffect and PlayNextMenuSequenceClip
        /// pass it as the per-call volume.
        /// </summary>
        public float sfxVolume
        {
            get { return _sfxVolume; }
            set { _sfxVolume = value; GameState.Get.sfxVolume = value; }
        }
#region Audio Time Stuff
        /// <summary>
        /// Invoked after ScrubTrack and GoToTime change the playback position. It starts as an
        /// empty delegate, so it can be invoked without a null check while nothing is subscribed.
        /// </summary>
        public static Action OnAudioTimeChanged = () => { };
#endregion


        /////////////////////////////////////////////////////////////////////////////////////
        /// INIT
        /////////////////////////////////////////////////////////////////////////////////////
        public static AudioManager Get
        {
            // Returns null instead of throwing while the global system instance is absent, so
            // callers have to check the result.
            get
            {
                if (GlobalSystem.Instance != null)
				    return GlobalSystem.Instance.audioManager;
                else return null;
            }
        }
        /// <summary>
        /// Assigning through the properties pushes the saved volumes into MasterAudio and writes
        /// the same values back to GameState.
        /// </summary>
        void Start()
		{
			musicVolume = GameState.Get.musicVolume;
			sfxVolume = GameState.Get.sfxVolume;
		}

		public UnityEngine.Audio.AudioMixer audioMixer;
		public PlaylistControllerSuperVisor superVisor;
		public Koreography tutorialKoreography;
		public const float TransitionFadeDuration = 1f;

        /// <summary>
        /// Removes every Koreographer event registration held for this component. The null check
        /// covers the case where no Koreographer instance exists at teardown.
        /// </summary>
        void OnDestroy()
        {
            if(Koreographer.Instance != null)
                Koreographer.Instance.UnregisterForAllEvents(this);
        }

        /////////////////////////////////////////////////////////////////////////////////////
        /// PUBLIC METHODS
        /////////////////////////////////////////////////////////////////////////////////////
        public void SeekMusicTo(float t)
        {
            // Does nothing when no DancePlaylist source exists. Unlike GoToTime, it does not
            // compare t with the clip length and does not invoke OnAudioTimeChanged.
            var source = GetActiveAudioSourceFromDancePlaylist();
            if (source != null)
            {
                source.time = t;
            }
        }

        public void JumpToChorus(int i)
        {
            Debug.LogWarning("JumpToChorus not implemented for Master Audio yet!");
        }

        /// <summary>
        /// Gets the active audio source from playlist controller "DancePlaylist" name.
        /// </summary>
        /// <returns>The active audio source from dance playlist.</returns>
        public AudioSource GetActiveAudioSourceFromDancePlaylist()
        {
            // Returns early while no playlist controllers are registered, before any lookup by
            // name.
            if (PlaylistController.Instances == null || PlaylistController.Instances.Count == 0)
                return null;
            
            // A missing controller falls through to the null return below.
            var plController = PlaylistController.InstanceByName("DancePlaylist", false);
            if(plController != null)
                return plController.ActiveAudioSource;
            return null;
        }

        public void ScrubTrack(float seconds)
        {
            // Acts on the first registered playlist controller rather than one chosen by name. The
            // new time is applied only when it lies strictly inside the clip: from time 10 in a
            // 180 s clip, seconds -12 gives -2 and is ignored, while 5 moves playback to 15. The
            // event is invoked even when the move is rejected.
            AudioSource audio = PlaylistController.Instances[0].ActiveAudioSource;
            var t = audio.time + seconds;
            if(t < audio.clip.length && t > 0)
                audio.time = t;
            OnAudioTimeChanged();
        }

        public void GoToTime(float position)
        {
            AudioSource audio = PlaylistController.Instances[0].ActiveAudioSource;
            // A position beyond the clip length returns without changing the time or invoking the
            // event.
            if (position > audio.clip.length)
                return;
            audio.time = position;
            OnAudioTimeChanged();
        }

        public void ClearKoreographies()
        {
            // Loaded koreography is first copied into a separate list, so unloading inside the
            // loop does not change the list being iterated. SetLocationAudio and
            // StartCalibrationTrack read GetKoreographyAtIndex(0) right after loading, which
            // relies on this having emptied the loaded set first.
            List<Koreography> koreos = new List<Koreography>();
            Koreographer.Instance.GetAllLoadedKoreography(koreos);
            for (int i = 0; i < koreos.Count; i++)
            {
                Debug.Log("Unloading Koreography: " + koreos[i].name);
                Koreographer.Instance.UnloadKoreography(koreos[i]);
            }
        }

        public void ClearBattleMusic()
        {
            // Empties the DancePlaylist song list, so the next AddSongToPlaylist calls start from
            // an empty list. The log then reads the count back to confirm that it is zero.
            MasterAudio.GrabPlaylist("DancePlaylist", true).MusicSettings.Clear();
            Debug.Log("ClearBattleMusic ... should now have 0 tracks. Actual: " + MasterAudio.GrabPlaylist("DancePlaylist", true).MusicSettings.Count);
        }

        /// <summary>
        /// Sound group creator taken from the instantiated tutorial prefab. Its musicPlaylists
        /// count sets how many numbered tutorial controllers SetTutorialAudioLayers and the
        /// tutorial branch of FadeoutPlaylist iterate over, so those need SetTutorialAudio to have
        /// run first.
        /// </summary>
        DynamicSoundGroupCreator tutorialAudio;
        public void SetTutorialAudio(bool playImmediately = true)
        {
            Debug.Log("Setting Tutorial Audio");
            ClearBattleMusic();

            // Each call instantiates a new tutorial prefab, and only the latest creator is kept in
            // tutorialAudio.
            var prefab = Instantiate(CachingResources.Load<GameObject>("Audio/TutorialAudio"));
            tutorialAudio = prefab.GetComponent<DynamicSoundGroupCreator>();

            // Loaded alongside any koreography that is already loaded, because this method calls
            // ClearBattleMusic but not ClearKoreographies.
            Koreographer.Instance.LoadKoreography(tutorialKoreography);

            if (playImmediately)
            {
                // Menu music is paused after a one-second wait rather than at once, so it is still
                // playing while the tutorial playlists start.
                Waiters.Wait(1f, null).Then(delegate ()
                {
                    PauseMenuMusic(true);
                });
                // Controllers are numbered from 1 up to the playlist count. Each starts its
                // matching Tutorial playlist at full controller volume, and every controller after
                // the first is muted, so only layer 1 is heard until SetTutorialAudioLayers
                // changes it. With two playlists, controller 1 plays Tutorial1 audibly and
                // controller 2 plays Tutorial2 muted.
                for (int i = 1; i <= tutorialAudio.musicPlaylists.Count; i++)
                {
                    PlaylistController controller = PlaylistController.InstanceByName("TutorialPlaylistController" + i, true);
                    controller.StartPlaylist("Tutorial" + i);
                    controller._playlistVolume = 1f;
                    if (i > 1)
                    {
                        controller.MutePlaylist();
                    }
                    // Every song in each tutorial playlist is set to loop and takes the current
                    // music volume as its song volume.
                    for (int j = 0; j < controller.CurrentPlaylist.MusicSettings.Count; j++)
                    {
                        controller.CurrentPlaylist.MusicSettings[j].isLoop = true;
                        controller.CurrentPlaylist.MusicSettings[j].volume = musicVolume;
                    }
                }
                // Only set when playback starts here. With playImmediately false, currentPlaylist
                // keeps its earlier value.
                currentPlaylist = "TutorialPlaylist";
            }
        }

        public void SetTutorialAudioLayers(int layer)
        {
            float curtime = PlaylistController.InstanceByName("TutorialPlaylistController1", true).ActiveAudioSource.time;
            // Unmutes the one controller whose number equals layer and mutes all the others. A
            // layer outside 1 to the playlist count mutes them all.
            for (int i = 1; i <= tutorialAudio.musicPlaylists.Count; i++)
            {
                var controller = PlaylistController.InstanceByName("TutorialPlaylistController" + i, true);
                if (i == layer)
                    controller.UnmutePlaylist();
                else controller.MutePlaylist();
            }
        }
        public void SetLocationAudio(bool playImmediately = true)
        {
            // When the current state has no location config, the method only logs a warning.
            var locationConfig = GameState.Get.current.locationConfig;
            if (locationConfig != null)
            {
                Debug.Log("Setting Location Audio for " + locationConfig.name + ", DanceMode=" + GameState.Get.current.danceModeConfig.id);

                ClearKoreographies();
                ClearBattleMusic();
                // The tutorial layers are faded only when the tutorial was the last thing started.
                // No other playlist is faded out here.
                if (currentPlaylist == "TutorialPlaylist")
                {
                    FadeoutPlaylist(1.0f);
                }

                // The ambient track is added to DancePlaylist first, with its configured gain, so
                // it comes before the routine clip added further down.
                if (locationConfig.ambientTrack != null)
                {
                    MasterAudio.AddSongToPlaylist("DancePlaylist", locationConfig.ambientTrack, true, 1f, locationConfig.ambientGain);
                }

                var routine = GameState.Get.current.routine;
                // Falls back to the location's first routine when none has been chosen. It writes
                // that routine into GameState so that later calls see the same choice.
                if (routine == null)
                {
                    routine = locationConfig.routines[0];
                    Debug.Log("First routine selected because no previous was set " + routine.routineName);
                    GameState.Get.current.routine = routine;
                }

                var koreo = routine.koreography;
                Debug.Log("Current routine: " + routine.routineName);
                Debug.Log("Loaded koreography for routine: " + koreo);
                Koreographer.Instance.LoadKoreography(koreo);

                // Scans the Meta track from its last event backward and stops at the first event
                // whose text is END, so the latest END wins. Track length in seconds is that
                // event's start sample divided by the sample rate: END at sample 8,820,000 at
                // 44,100 Hz gives 200 s. If there is no END event, trackLength keeps its old
                // value.
                var metatrack = koreo.GetTrackByID("Meta");
                var list = metatrack.GetAllEvents();
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    var s = list[i].GetTextValue();
                    if (s == "END")
                    {
                        locationConfig.trackLength = (float)list[i].StartSample / (float)koreo.SampleRate;
                        Debug.Log("Found END of track event at sample " + list[i].StartSample + ". Track Length set to: " + GameState.Get.current.locationConfig.trackLength);
                        break;
                    }
                }
                // Adds the source clip of the koreography at index 0. After ClearKoreographies,
                // this is expected to be the routine koreography just loaded.
                MasterAudio.AddSongToPlaylist("DancePlaylist", Koreographer.Instance.GetKoreographyAtIndex(0).SourceClip, false);

                if (playImmediately)
                {
                    Waiters.Wait(1f, null).Then(delegate ()
                    {
                        PauseMenuMusic(true);
                    });

                    // If the DancePlaylist controller is not ready, the method returns here. The
                    // songs stay queued, nothing is started and currentPlaylist is unchanged.
                    PlaylistController controller = PlaylistController.InstanceByName("DancePlaylist", true);
                    if (!controller.ControllerIsReady)
                    {
                        return;
                    }
                    // The playlist is started explicitly only when there is an ambient track.
                    // Without one, currentPlaylist is still set and faded in without this call.
                    if (locationConfig.ambientTrack != null)
                    {
                        MasterAudio.StartPlaylist("DancePlaylist", "DancePlaylist");
                    }
                    currentPlaylist = "DancePlaylist";
                    FadeinPlaylist();
                }
            }
            else
            {
                Debug.LogWarning("Couldn't find music for location: null, danceMode: " + GameState.Get.current.danceModeConfig.id);
            }
        }

        /// <summary>
        /// Plays whatever songs earlier setup queued into DancePlaylist, such as SetLocationAudio
        /// with playImmediately false, then fades up to the music volume. Unlike the setup paths,
        /// it does not check whether the controller is ready.
        /// </summary>
        public void StartBattleMusic()
        {
            Debug.Log("Starting Battle Music");
            MasterAudio.StartPlaylist("DancePlaylist", "DancePlaylist");
            currentPlaylist = "DancePlaylist";
            FadeinPlaylist();
        }

        public void StartCalibrationTrack(Koreography koreography)
        {
            Debug.Log("Start latency calibration track");
            ClearKoreographies();
            ClearBattleMusic();
            // Fades out whatever currentPlaylist names before that name is overwritten with
            // DancePlaylist below.
            FadeoutPlaylist(1.0f);

            Koreographer.Instance.LoadKoreography(koreography);
            MasterAudio.AddSongToPlaylist("DancePlaylist", Koreographer.Instance.GetKoreographyAtIndex(0).SourceClip, false);

            PlaylistController controller = PlaylistController.InstanceByName("DancePlaylist", true);
            if (!controller.ControllerIsReady)
            {
                return;
            }
            MasterAudio.StartPlaylist("DancePlaylist", "DancePlaylist");
            currentPlaylist = "DancePlaylist";
            FadeinPlaylist();
        }

        public void PlayMultiplayerResultsMusic()
        {
            PlaylistController controller = PlaylistController.InstanceByName("DancePlaylist", true);
            // Switches the DancePlaylist controller to ResultsPlaylist, then triggers one of five
            // result clips by name. The integer overload of Random.Range excludes its upper bound,
            // so each index from 0 to 4 can be picked.
            controller.ChangePlaylist("ResultsPlaylist", false);

            string[] tracks = { "FK_GAME_MULTIPLAYER_RESULTS_A", "FK_GAME_MULTIPLAYER_RESULTS_B", "FK_GAME_MULTIPLAYER_RESULTS_C", "FK_GAME_MULTIPLAYER_RESULTS_D", "FK_GAME_MULTIPLAYER_RESULTS_E" };
            controller.TriggerPlaylistClip(tracks[UnityEngine.Random.Range(0, tracks.Length)]);

            PlaySoundEffect("FK_GAME_RESULTS_5_CROWD");
        }

        public void PlaySoloResultsMusic(RoutineRank rank)
        {
            PlaylistController controller = PlaylistController.InstanceByName("DancePlaylist", true);
            controller.ChangePlaylist("ResultsPlaylist", false);

            // The rank's integer value is clamped to between 1 and 5 crowns and selects both a
            // music clip and a crowd effect. A rank value of 7 plays the 5CROWN clip and the
            // 5_CROWD effect, and 0 plays the 1-crown pair.
            int crowns = (int)rank;
            if (crowns > 5) crowns = 5;
            else if (crowns < 1) crowns = 1;

            controller.TriggerPlaylistClip("FK_GAME_RESULTS_" + crowns + "CROWN");
            PlaySoundEffect("FK_GAME_RESULTS_" + crowns + "_CROWD");
        }

        public void PlayWinMusic()
        {
            // Changes the DancePlaylist controller's playlist without clearing songs or updating
            // currentPlaylist, so later fades and pauses still target the earlier name.
            MasterAudio.StartPlaylist("DancePlaylist", "WinPlaylist");
        }

        public void PlayLoseMusic()
        {
            MasterAudio.StartPlaylist("DancePlaylist", "LosePlaylist");
        }

		/// <summary>
		/// Menu loop clip names. The index SetMenuMusic picks also selects the row in menuBlips, so
		/// both arrays need the same length and order.
		/// </summary>
		string[] menuTracks = { "MenuLoops/FK_GAME_MENU_A_MUSIC", "MenuLoops/FK_GAME_MENU_B_MUSIC", "MenuLoops/FK_GAME_MENU_C_MUSIC", "MenuLoops/FK_GAME_MENU_D_MUSIC", "MenuLoops/FK_GAME_MENU_E_MUSIC" };
        /// <summary>
        /// One row of blip sounds per menu track. The rows differ in length, and
        /// PlayNextMenuSequenceClip wraps at each row's own length.
        /// </summary>
        string[][] menuBlips = {
            new string[] { "FK_GAME_MENU_A_SELECT_1", "FK_GAME_MENU_A_SELECT_2", "FK_GAME_MENU_A_SELECT_3", "FK_GAME_MENU_A_SELECT_4", "FK_GAME_MENU_A_SELECT_5", "FK_GAME_MENU_A_SELECT_6", "FK_GAME_MENU_A_SELECT_7", "FK_GAME_MENU_A_SELECT_8" },
            new string[] { "FK_GAME_MENU_B_SELECT_1", "FK_GAME_MENU_B_SELECT_2", "FK_GAME_MENU_B_SELECT_3", "FK_GAME_MENU_B_SELECT_4", "FK_GAME_MENU_B_SELECT_5", "FK_GAME_MENU_B_SELECT_6", "FK_GAME_MENU_B_SELECT_7", "FK_GAME_MENU_B_SELECT_8" },
            new string[] { "FK_GAME_MENU_C_SELECT_1", "FK_GAME_MENU_C_SELECT_2", "FK_GAME_MENU_C_SELECT_3", "FK_GAME_MENU_C_SELECT_4", "FK_GAME_MENU_C_SELECT_5", "FK_GAME_MENU_C_SELECT_6", "FK_GAME_MENU_C_SELECT_7", "FK_GAME_MENU_C_SELECT_8", "FK_GAME_MENU_C_SELECT_9", "FK_GAME_MENU_C_SELECT_10" },
            new string[] { "FK_GAME_MENU_D_SELECT_1", "FK_GAME_MENU_D_SELECT_2", "FK_GAME_MENU_D_SELECT_3", "FK_GAME_MENU_D_SELECT_4", "FK_GAME_MENU_D_SELECT_5", "FK_GAME_MENU_D_SELECT_6", "FK_GAME_MENU_D_SELECT_7", "FK_GAME_MENU_D_SELECT_8" },
            new string[] { "FK_GAME_MENU_E_SELECT_1", "FK_GAME_MENU_E_SELECT_2", "FK_GAME_MENU_E_SELECT_3", "FK_GAME_MENU_E_SELECT_4", "FK_GAME_MENU_E_SELECT_5", "FK_GAME_MENU_E_SELECT_6", "FK_GAME_MENU_E_SELECT_7", "FK_GAME_MENU_E_SELECT_8" }
        };
		/// <summary>
		/// Starts at 1, so the reroll in SetMenuMusic cannot pick index 1 on its first call.
		/// </summary>
		int currentMenuIndex = 1;
        /// <summary>
        /// Position within the current blip row. Starting at -1 makes the first blip index 0. The
        /// position carries over when the menu track changes and wraps if the new row is shorter.
        /// </summary>
        int lastMenuBlip = -1;
        public void SetMenuMusic(int trackNum, bool immediate = true)
        {
            // Returns at once while the menu playlist is current, so repeated calls keep the same
            // loop playing.
            if (currentPlaylist == "MenuPlaylist")
                return;
			
            MasterAudio.StopAllPlaylists();
			ClearBattleMusic();
			ClearKoreographies();

			int index = currentMenuIndex;
			// Rerolls until the pick differs from the current menu track, so the same loop never
			// plays twice in a row.
			while(index == currentMenuIndex)
				index = UnityEngine.Random.Range(0, menuTracks.Length);
			currentMenuIndex = index;

			// Triggers the chosen loop by clip name on MenuPlaylist, after all playlists were
			// stopped above.
			MasterAudio.TriggerPlaylistClip("MenuPlaylist", menuTracks[currentMenuIndex]);
			
			currentPlaylist = "MenuPlaylist";
            FadeinPlaylist();
        }

        /// <summary>
        /// Fades whichever playlist currentPlaylist names up to the music volume, over a quarter
        /// second by default.
        /// </summary>
        private void FadeinPlaylist(float fadeDuration = 0.25f)
        {
            MasterAudio.FadePlaylistToVolume(currentPlaylist, musicVolume, fadeDuration);
        }

        public void FadeoutPlaylist(float fadeDuration)
        {
            Debug.Log("Fading out " + currentPlaylist);
            // With no current playlist, the method only logs. For each controller found, the
            // volume before the fade is saved and written back once the controller stops, so its
            // next start plays at the old level instead of at 0.
            if (!string.IsNullOrEmpty(currentPlaylist))
            {
                if (currentPlaylist == "TutorialPlaylist")
                {
                    for (int i = 1; i <= tutorialAudio.musicPlaylists.Count; i++)
                    {
                        PlaylistController pc = PlaylistController.InstanceByName("TutorialPlaylistController" + i, true);
                        if (pc != null)
                        {
                            var volumeBeforeFade = pc._playlistVolume;
                            pc.FadeToVolume(0f, fadeDuration, delegate ()
                            {
                                pc.StopPlaylist(false);
                                pc._playlistVolume = volumeBeforeFade;
                            });
                        }
                    }
                }
                else
                {
                    PlaylistController pc = PlaylistController.InstanceByName(currentPlaylist, true);
                    if (pc != null)
                    {
                        var volumeBeforeFade = pc._playlistVolume;
                        pc.FadeToVolume(0f, fadeDuration, delegate ()
                        {
                            pc.StopPlaylist(false);
                            pc._playlistVolume = volumeBeforeFade;
                        });
                    }
                }
            }
        }

		public void SetCutsceneMusic(string trackname)
		{			
			MasterAudio.StopAllPlaylists();
			ClearBattleMusic();
			ClearKoreographies();
			
			// A missing clip only logs a warning. currentPlaylist is still switched and faded in.
			if(!MasterAudio.TriggerPlaylistClip("CutscenePlaylist", trackname))
			{
				Debug.LogWarning("Couldn't find cutscene track: "+trackname);
			}
			
			currentPlaylist = "CutscenePlaylist";			
            FadeinPlaylist();
		}

		public void PauseMenuMusic(bool paused)
		{
            Debug.Log("AudioManager PauseMenuMusic: " + paused);
            PlaylistController pc = PlaylistController.InstanceByName("MenuPlaylist", true);
	        // Returns without change while the MenuPlaylist controller is not ready.
	        if (!pc.ControllerIsReady) {  return; }

			if(paused)
				MasterAudio.PausePlaylist("MenuPlaylist");
			else
				MasterAudio.UnpausePlaylist("MenuPlaylist");
		}

        public void SetPaused(bool paused)
        {
            Debug.Log("AudioManager SetPaused: " + paused);
            // Menu music is left to PauseMenuMusic. When currentPlaylist names no known playlist,
            // the method warns instead of pausing.
            if (currentPlaylist == "MenuPlaylist")
                return;
            if (MasterAudio.GrabPlaylist(currentPlaylist, false) == null)
            {
                Debug.LogWarning("Oops. Couldn't find playlist: " + currentPlaylist);
                return;
            }

            if (paused)
            {
                MasterAudio.PausePlaylist(currentPlaylist);
            }
            else
            {
                MasterAudio.UnpausePlaylist(currentPlaylist);
            }
        }

        public void RecordCrackle(bool b)
        {
            // Starts the crackle loop at a fixed volume of 1 regardless of sfxVolume, and stops
            // every playing instance of it when b is false.
            if (b)
                PlaySoundEffect("FK_SFX_RECORDCRACKLE_LOOP", 1f);
            else StopSoundEffect("FK_SFX_RECORDCRACKLE_LOOP");
        }

        public PlaySoundResult PlaySoundEffect(string id, float overrideVolume = 0f)
        {
            // An override of 0 or less means sfxVolume is used, and any positive override replaces
            // it: override 0.5 plays at 0.5, while override 0 plays at the effects volume.
            return MasterAudio.PlaySound(id, overrideVolume > 0f ? overrideVolume : sfxVolume, null, 0f, null, false, false);
        }

        public void StopSoundEffect(string id)
        {
            MasterAudio.StopAllOfSound(id);
        }
        
        public PlaySoundResult PlayNextMenuSequenceClip()
        {
            // Returns null unless the menu playlist is current.
            if (currentPlaylist != "MenuPlaylist")
                return null;

            lastMenuBlip++;
            // Steps to the next blip in the current track's row and wraps to 0 past its end: in a
            // row of 8 blips, index 7 is followed by 0.
            if (lastMenuBlip >= menuBlips[currentMenuIndex].Length)
                lastMenuBlip = 0;

            return MasterAudio.PlaySound(menuBlips[currentMenuIndex][lastMenuBlip], sfxVolume, null, 0f, null, false, false);
        }
    }
}
