/*
 * Spawns on-screen rhythm targets ahead of their beats and feeds matching simulated inputs into
 * InputBase as Koreographer events fire. Start takes the first loaded koreography and the current
 * routine's track, computes the intro lead time in samples, skips events already past, creates a
 * RhythmTargetFactory and registers the timed callback. Once StartTargetDisplay sets
 * playbackStarted, Update walks the events in order through curCheckIdx, creating each target
 * introInSamples before its start sample, and rescans when playback jumps backward. The callback
 * maps each event's target type to OnInput or OnDirectCommand calls, and HoldTarget completions
 * send a HOLD input with a zero vector.
 */
using UnityEngine;
using SonicBloom.Koreo;
using System;
using System.Collections.Generic;

namespace com.galrarex
{
	public class InputKoreographer : InputBase
	{
		public InputGesture inputModule;
		public Canvas targetCanvas;
		public bool debugMode = false;
		
		/// <summary>
		/// Initialised to an empty lambda so the Invoke in Start never hits null when nobody has
		/// subscribed.
		/// </summary>
		public event Action OnInitialized = () => {};
		
		bool playbackStarted = false;
		
		List<KoreographyEvent> events;

		// The length of the "intro".
		float introInBeats = 1.5f;
		int introInSamples;

		/// <summary>
		/// Sample position seen at the end of the previous Update, used to detect backward jumps in
		/// playback.
		/// </summary>
		int lastCheckedSample = 0;
		
		// The current check index.
		int curCheckIdx = 0;
		
		Koreography koreography;
		KoreographyTrack track;

		string clipName;

		RhythmTargetFactory targetFactory;

		GameObject modal;

		void OnEnable()
		{
			RhythmTarget.OnComplete += OnRhythmTargetComplete;
		}
		void OnDisable()
		{
			RhythmTarget.OnComplete -= OnRhythmTargetComplete;
		}

		// Use this for initialization
		void Start ()
		{
			Debug.Log("InputKoreographer Start");

			// With no koreography loaded, location audio is set first, because the next line reads
			// index 0.
			if(Koreographer.Instance.GetNumLoadedKoreography() == 0)
				AudioManager.Get.SetLocationAudio(true);

			koreography = Koreographer.Instance.GetKoreographyAtIndex(0);
			clipName = koreography.SourceClipName;

			track = GameState.Get.current.routine.track;
			// Tempo is fixed at 120 in this formula. With a 44100 Hz clip: 1.5 * 60 / 120 = 0.75
			// s, and 0.75 * 44100 = 33075 samples of lead time.
			introInSamples = (int) (introInBeats * 60 / 120 * koreography.SampleRate);
			events = track.GetAllEvents();
			modal = null;

			curCheckIdx = 0;
			try
			{
				// Skips every event whose target would already have appeared. At currentPos 40000,
				// an event at 70000 gives 70000 - 33075 = 36925 < 40000 and is skipped, while one
				// at 80000 gives 46925 and is kept. The strict < keeps an event whose lead-in
				// equals currentPos.
				int currentPos = Koreographer.GetSampleTime(koreography.SourceClipName);
				// Adding the extra check in case we start on a check idx that has the same sampleTime as currentPos.
				while ((curCheckIdx < events.Count) && (events[curCheckIdx].StartSample - introInSamples < currentPos))
				{
					curCheckIdx++;
				}
			}
			catch (System.Exception e)
			{
				Debug.LogWarning("Oops. Problem advancing koreographer events: " + e.Message);
			}
			Debug.Log("Current routine: " + track.name + ", eventTrack: " + track.EventID + ", " + events.Count + " events (" + curCheckIdx + " skipped). durationInSamples=" + introInSamples);

			// The factory is added as a component here and destroyed in OnDestroy.
			targetFactory = gameObject.AddComponent<RhythmTargetFactory>();
			targetFactory.Initialize(targetCanvas);

			// Registered per track EventID; OnDestroy removes it through
			// UnregisterForAllEvents(this).
			Koreographer.Instance.RegisterForEventsWithTime(track.EventID, KoreographerRhythmTimedEventsCallback);

			this.OnInitialized.Invoke();
		}

		void OnDestroy()
		{
			if (modal != null) Destroy(modal);
			if (targetFactory != null) Destroy(targetFactory);

			// Koreographer.Instance may already be gone during scene teardown, hence the null
			// check.
			if(Koreographer.Instance != null)
				Koreographer.Instance.UnregisterForAllEvents(this);

			if(inputModule) Destroy(inputModule);
		}

		// Update is called once per frame
		void Update ()
		{
			// If it hasn't started yet, no need to process. If koreography hasn't been loaded, no need to process.
			if(!playbackStarted || koreography == null || string.IsNullOrEmpty(clipName))
			{
				return;
			}

			int currentPos = Koreographer.GetSampleTime(clipName);

			// Skip back to a previous sample index if it overlaps substantially.
			// The threshold is more than one possible target screen, i.e.: the duration between events should be more than one targetduration.
			if (currentPos + 1000 < lastCheckedSample)
			{
				// Rescans from the start only when the position falls more than 1000 samples
				// behind the last check. For example, lastCheckedSample 50000 and currentPos 48500
				// give 49500 < 50000, so a rescan runs. Smaller backward jitter is ignored.
				curCheckIdx = 0;
				while ((curCheckIdx < events.Count) && (events[curCheckIdx].StartSample - introInSamples < currentPos))
				{
					curCheckIdx++;
				}
			}

			try
			{
				while ((curCheckIdx < events.Count) && (events[curCheckIdx].StartSample - introInSamples < currentPos))
				{
					// The index advances before the target is built. If creation throws, the catch
					// below ends this frame's loop, and that event is not retried.
					KoreographyEvent evt = events[curCheckIdx];
					curCheckIdx++;

					if(evt.HasTouchTargetPayload())
					{
						// The factory may return null. The later type test is an exact match, so
						// only plain GestureTarget instances receive inputModule, not subclasses.
						RhythmTarget target = targetFactory.MakeRhythmTarget(evt);
						if(target != null)
						{
							// Assign the input controller to gesture targets
							if(target.GetType() == typeof(GestureTarget))
							{
								((GestureTarget)target).inputModule = this.inputModule;
							}

							target.PlayIntro();

							if(this.debugMode)
								target.ShowDebugText(evt.StartSample);

						}
					}
				}
			}
			catch (System.Exception e) {
				Debug.LogWarning("Error creating tap target: " + e.Message);
			}

			// Recorded every active frame, even when no target was spawned, so the backward-jump
			// test compares against the latest position.
			lastCheckedSample = currentPos;
		}

		/// <summary>
		/// Tap, SmallTap and the middle step of the alternating taps scale the anchor by 500. The
		/// fast taps pass the anchor unscaled.
		/// </summary>
		void KoreographerRhythmTimedEventsCallback(KoreographyEvent evt, int sampleTime, int sampleDelta, DeltaSlice deltaSlice)
		{
			if(evt.HasTouchTargetPayload())
			{
				if(evt.GetTargetType() ==  TouchTargetPayload.TargetType.Tap)
				{
					OnInput(ControlType.PRIMARY, evt.GetAnchorPosition() * 500f);
				}
				else if(evt.GetTargetType() ==  TouchTargetPayload.TargetType.SmallTap)
				{
					OnInput(ControlType.SECONDARY, evt.GetAnchorPosition() * 500f);
				}
				else if (evt.GetTargetType() == TouchTargetPayload.TargetType.FastTap || evt.GetTargetType() == TouchTargetPayload.TargetType.ReallyFastTap)
				{
					// For now just treating the special KORE tap targets as a quick double-tap
					OnInput(ControlType.PRIMARY, evt.GetAnchorPosition());
					// Two PRIMARY inputs are sent in the same call, with no delay between them.
					OnInput(ControlType.PRIMARY, evt.GetAnchorPosition());
				}
				else if (TouchTargetPayload.TargetType.X2TapSame == evt.GetTargetType())
				{
					// X2 spaces its three steps 0.5 s apart and X4 spaces them 0.1 s apart, so
					// they take 1 s and 0.2 s in total.
					PerformAltTap(evt, 0.5f);
				}
				else if (TouchTargetPayload.TargetType.X4TapSame == evt.GetTargetType())
				{
					PerformAltTap(evt, 0.1f);
				}
				else if (evt.GetTargetType() ==  TouchTargetPayload.TargetType.CircularClockwise)
				{
					OnDirectCommand(ControlType.CLOCKWISE);
				}
				else if (evt.GetTargetType() ==  TouchTargetPayload.TargetType.CircularCounterClockwise)
				{
					OnDirectCommand(ControlType.COUNTERCLOCKWISE);
				}
				else if (evt.GetTargetType() ==  TouchTargetPayload.TargetType.FlickUp)
				{
					OnInput(ControlType.FLICK, Vector2.up);
				}
				else if (evt.GetTargetType() ==  TouchTargetPayload.TargetType.FlickDown)
				{
					OnInput(ControlType.FLICK, Vector2.down);
				}
				else if (evt.GetTargetType() ==  TouchTargetPayload.TargetType.FlickLeft)
				{
					OnInput(ControlType.FLICK, Vector2.left);
				}
				else if (evt.GetTargetType() ==  TouchTargetPayload.TargetType.FlickRight)
				{
					OnInput(ControlType.FLICK, Vector2.right);
				}
				else if (evt.GetTargetType() == TouchTargetPayload.TargetType.PinchClose)
				{
					OnDirectCommand(ControlType.PINCH);
				}
				else if (evt.GetTargetType() == TouchTargetPayload.TargetType.PinchOpen)
				{
					OnDirectCommand(ControlType.EXPAND);
				}
				// Hold targets
				else if (TouchTargetPayload.TargetType.HoldToTap == evt.GetTargetType() || TouchTargetPayload.TargetType.HoldToRelease == evt.GetTargetType())
				{
					// Normal and long holds are told apart only by the vector's x value, 1 versus
					// 2.
					OnInput(ControlType.HOLD, Vector2.right);
				}
				else if (TouchTargetPayload.TargetType.LongHoldToTap == evt.GetTargetType() || TouchTargetPayload.TargetType.LongHoldToRelease == evt.GetTargetType())
				{
					OnInput(ControlType.HOLD, new Vector2(2f, 0f));
				}
				// DIRECTIONAL_TOUCH
				else if (TouchTargetPayload.TargetType.FreezeUp == evt.GetTargetType())
				{
					OnDirectCommand(ControlType.UP2);
				}
				else if (TouchTargetPayload.TargetType.FreezeDown == evt.GetTargetType())
				{
					OnDirectCommand(ControlType.DOWN2);
				}
				else if (TouchTargetPayload.TargetType.FreezeLeft == evt.GetTargetType())
				{
					OnDirectCommand(ControlType.LEFT2);
				}
				else if (TouchTargetPayload.TargetType.FreezeRight == evt.GetTargetType())
				{
					OnDirectCommand(ControlType.RIGHT2);
				}
				else
				{
					// Unmapped target types send no input and only log.
					Debug.LogWarning(evt.GetTargetType().ToString() + " is not yet registered.");
				}
			}
		}

		private void OnRhythmTargetComplete(TargetScorePayload payload)
		{
			// Only HoldTarget completions produce input; every other completed target is ignored.
			if(payload.type == typeof(HoldTarget))
			{
				OnInput(ControlType.HOLD, Vector2.zero);
			}
		}

		public void StartTargetDisplay()
		{
			playbackStarted = true;
		}
		
		public void StopTargetDisplay()
		{
			playbackStarted = false;
		}

		/// <summary>
		/// Relies on events, which Start fills, and counts only events whose payload is a
		/// TouchTargetPayload.
		/// </summary>
		public int GetTotalTargetEvents()
		{
			int frequency = 0;

			Debug.Log("There are " + events.Count + " events");
			for(int i = 0; i < events.Count; i++)
			{
				KoreographyEvent evt = events [i];

				if (evt.Payload is TouchTargetPayload)
				{
					frequency++;
				}
			}

			Debug.Log ("Found " + frequency + " touch target events");
			return frequency;
		}

		void OnAudioTimeChanged()
		{
			curCheckIdx = 0;

			AudioSource audio = AudioManager.Get.GetActiveAudioSourceFromDancePlaylist();

			// Without an active audio source, curCheckIdx stays at 0 and lastCheckedSample is left
			// unchanged.
			if(audio==null) return;

			int position = audio.timeSamples;

			// Resets the track back to the beginning while accounting for the length of the intro.
			while (curCheckIdx < events.Count && events[curCheckIdx].StartSample - introInSamples < position) {
				curCheckIdx++;
			}

			lastCheckedSample = position;
		}

		private void PerformAltTap(KoreographyEvent evt, float speed = 0.5F)
		{
			// PRIMARY at zero, then after speed seconds SECONDARY at the scaled anchor, then after
			// another speed seconds PRIMARY at zero. The closures capture evt.
			OnInput(ControlType.PRIMARY, Vector2.zero);
			
			Waiters.Wait(speed).Then(()=>{
				OnInput(ControlType.SECONDARY, evt.GetAnchorPosition() * 500f);
				Waiters.Wait(speed).Then(()=>{
					OnInput(ControlType.PRIMARY, Vector2.zero);
				});
			});
		}
	}
}
