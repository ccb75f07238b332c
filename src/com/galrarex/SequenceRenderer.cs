/*
 * Plays Sequence frames one at a time on an assigned SpriteRenderer and copies each sprite to an
 * optional shadow renderer. PlaySequence wraps a sequence's frames into a queue. Update pops the
 * next frame whenever a frame duration has passed, and NextFrame refills an empty queue from the
 * queued follow-up sequence or by looping. Pause and direction requests made while playing are
 * stored as pending actions and applied when a holdable frame is reached, while PlayPause,
 * FrameStep and a paused Reverse act at once. spriteRenderer is set by SetSprites, which must run
 * before frames play.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using com.galrarex;

namespace com.galrarex
{
	/// <summary>
	/// Copies a frame's fields and adds its position in the queued list plus a flag marking the
	/// last frame of a list queued without interrupt.
	/// </summary>
	public class FrameWrapper : Frame
	{
		public int index;
		public bool transitionEnd = false;

		public FrameWrapper(Frame f)
		{
			this.id = f.id;
			this.sprite = f.sprite;
			this.alternate = f.alternate;
			this.holdable = f.holdable;
			this.contactShadows = f.contactShadows;
		}
	}

	public class SequenceRenderer : MonoBehaviour
	{
		public delegate void SequenceChangedEvent(Sequence s);
		public delegate void SequenceStartEvent();

		public event SequenceChangedEvent OnSequenceChanged;
		public event SequenceStartEvent OnSequenceStart;
		public event Action<Sequence> OnSequencePause = delegate { };
		public event Action<Frame> OnFrame = delegate { };
		public event Action<Frame> OnHoldFrame = delegate { };

		protected SpriteRenderer spriteRenderer;
		public SpriteRenderer shadowSprite;
		private Queue<FrameWrapper> frameQueue;
		public Queue<Sequence> sequenceQueue;

		private PlayAction pauseAction;
		private PlayAction reverseAction;
		private bool useAlternateFrame = false;

		private float framerate;
		private float frameDuration;
		private float timeOfLastFrame;

		/// <summary>
		/// Set when a pending pause lands on a holdable frame; ToggleAlternateFrame swaps between
		/// its sprite and its alternates.
		/// </summary>
		private Frame heldFrame = null;

		/// <summary>
		/// Maps a frame index to a sequence that becomes current when that frame is dequeued; each
		/// entry is removed after it fires.
		/// </summary>
		private Dictionary<int, Sequence> inMarkers;

		public enum PausedType
		{
			PLAYING,
			HOLDING,
			POSING
		}

		private Sequence _currentSeq;
		private Sequence currentSequence
		{
			set
			{
				// Handlers run before the value is stored, so during the event currentSequence
				// still returns the old sequence.
				if (OnSequenceChanged != null)
					OnSequenceChanged(value);
				_currentSeq = value;
			}
			get
			{
				return this._currentSeq;
			}
		}

		public int currentFrameId
		{
			get
			{
				// Returns the id of the next frame to be shown, not the one on screen, or 0 when
				// nothing is queued.
				return this.frameQueue == null || this.frameQueue.Count == 0 ? 0 : this.frameQueue.Peek().id;
			}
		}
		
		public bool isPlayingPath
		{
			get
			{
				return this.currentSequence != null && this.currentSequence.type == SequenceType.TRANSITION;
			}
		}

		private void SetFrameQueue(IList<Frame> frames, bool interrupt = false)
		{
			// Markers are dropped on every rebuild; PlaySequence reassigns them after calling
			// this.
			this.inMarkers = null;
			var list = new List<FrameWrapper>();
			for (int i = 0; i < frames.Count; i++)
			{
				var f = new FrameWrapper(frames[i]);
				f.index = i;
				// NextFrame uses this flag to hand playback to the queued sequence; an
				// interrupting play never sets it.
				if (i == frames.Count - 1 && !interrupt)
					f.transitionEnd = true;
				list.Add(f);
			}
			this.frameQueue = new Queue<FrameWrapper>(list);
		}

		private void EnqueueFrameQueue(Frame f)
		{
			var wrapper = new FrameWrapper(f);
			this.frameQueue.Enqueue(wrapper);
		}

		void Awake()
		{
			this.frameQueue = new Queue<FrameWrapper>();
			this.sequenceQueue = new Queue<Sequence>();
			this.framerate = GlobalSystem.DEFAULT_FRAMERATE;
		}

		public void PlayPause(bool pause, bool reverse = false)
		{
			if (pause)
			{
				// Skips the pause event when playback is already stopped.
				if (framerate != 0f)
				{
					framerate = 0;
					currentSequence.isPaused = true;
					OnSequencePause(this.currentSequence);
				}
			}
			else
			{
				OnSequencePause(this.currentSequence);
				if (OnSequenceStart != null) OnSequenceStart();
				
				this.currentSequence.isPaused = false;
				this.framerate = this.currentSequence.frameRate;
				this.timeOfLastFrame = Time.time;
				if (reverse && !this.currentSequence.isReversed)
				{
					this.ChangePlayDirection(PlayAction.REVERSE);
					this.currentSequence.isReversed = true;
				}
				else if (!reverse && this.currentSequence.isReversed)
				{
					this.ChangePlayDirection(PlayAction.FORWARD);
					this.currentSequence.isReversed = false;
				}

				// Loop is forced on for one step so NextFrame refills an emptied queue instead of
				// stopping, then restored.
				if (!this.currentSequence.loop)
				{
					this.currentSequence.loop = true;
					this.NextFrame();
					this.currentSequence.loop = false;
				}
			}
		}

		public void FrameStep(bool reverse)
		{
			if ( framerate != 0f )
			{
				framerate = 0;
				currentSequence.isPaused = true;
				OnSequencePause(this.currentSequence);
			}
			bool toggleLoop = this.currentSequence.loop;
			if (!toggleLoop)
				this.currentSequence.loop = true;
			if (reverse && !this.currentSequence.isReversed)
			{
				this.ChangePlayDirection(PlayAction.REVERSE);
				this.currentSequence.isReversed = true;
			}
			else if (!reverse && this.currentSequence.isReversed)
			{
				this.ChangePlayDirection(PlayAction.FORWARD);
				this.currentSequence.isReversed = false;
			}

			this.NextFrame();

			if (!toggleLoop)
				this.currentSequence.loop = false;
		}

		public void ToggleAlternateFrame(bool useAltFrame)
		{
			// Only acts while paused on a held frame.
			if (heldFrame == null || !currentSequence.isPaused)
				return;
			if (useAltFrame && heldFrame.alternate != null && heldFrame.alternate.Count > 0)
			{
				int i = 0;
				if (heldFrame.alternate.Count > 1)
				{
					// The int overload excludes the upper bound, so any alternate can be picked.
					i = UnityEngine.Random.Range(0, heldFrame.alternate.Count);
				}
				spriteRenderer.sprite = heldFrame.alternate[i];
				if( shadowSprite != null )
				{
					shadowSprite.sprite = spriteRenderer.sprite;
				}
				currentSequence.isPosed = true;
			}
			else
			{
				spriteRenderer.sprite = heldFrame.sprite;
				if( shadowSprite != null )
				{
					shadowSprite.sprite = spriteRenderer.sprite;
				}
				currentSequence.isPosed = false;
			}
			currentSequence.state = SequenceState.POSE;
			OnSequencePause(currentSequence);
		}

		public void Pause(bool enabled, bool useAltFrame = false)
		{
			if (enabled)
			{
				this.pauseAction = PlayAction.PAUSE;
				// The pause takes effect only when NextFrame reaches a holdable frame.
				this.currentSequence.state = SequenceState.HOLD_PENDING;
				this.useAlternateFrame = useAltFrame;
			}
			else
			{
				this.useAlternateFrame = false;
				
				this.pauseAction = PlayAction.NONE;
				// Restoring the rate and resetting the timer makes the next frame wait a full
				// duration.
				this.framerate = this.currentSequence.frameRate;
				this.timeOfLastFrame = Time.time;
				currentSequence.isPaused = false;
				currentSequence.isPosed = false;

				this.currentSequence.state = this.currentSequence.isReversed ? SequenceState.REVERSE : SequenceState.FORWARD;
			}
			OnSequencePause(this.currentSequence);
		}

		public void Reverse(bool enabled)
		{
			// While paused, the requested direction applies at once. Otherwise it waits for a
			// holdable frame.
			if (this.currentSequence.isPaused)
			{
				this.reverseAction = enabled ? PlayAction.REVERSE : PlayAction.FORWARD;
				if (enabled != this.currentSequence.isReversed)
				{
					this.ChangePlayDirection(this.reverseAction);
					this.currentSequence.isReversed = enabled;
				}
			}
			else if (enabled)
			{
				this.reverseAction = PlayAction.REVERSE;
				this.currentSequence.state = SequenceState.REVERSE_PENDING;
			}
			else
			{
				this.reverseAction = PlayAction.FORWARD;
				this.currentSequence.state = SequenceState.FORWARD_PENDING;
			}
		}

		public void SetFramerate(float fr)
		{
			this.framerate = fr;
		}

		public void PlaySequence(Sequence s, bool interrupt = false)
		{

			this.timeOfLastFrame = Time.time;
			// A running transition can only be replaced by an interrupting play.
			if (!interrupt && this.currentSequence != null && this.currentSequence.type == SequenceType.TRANSITION)
				throw new UnityException("Sequence Renderer is busy playing transition");
			this.pauseAction = PlayAction.NONE;
			this.reverseAction = PlayAction.NONE;
			this.useAlternateFrame = false;
			this.sequenceQueue.Clear();

			//make sure this is properly reset
			s.bpm = 120;
			s.isReversed = false;
			s.isPaused = false;
			s.isPosed = false;
			s.pausedFrameId = -1;
			s.state = s.isReversed ? SequenceState.REVERSE : SequenceState.FORWARD;

			// The follow-up is queued so NextFrame switches to it once this sequence runs out.
			if (s.next != null)
			{
				s.next.isReversed = false;
				s.next.isPaused = false;
				s.next.state = s.next.isReversed ? SequenceState.REVERSE : SequenceState.FORWARD;
				s.next.bpm = 120;
				this.sequenceQueue.Enqueue(s.next);
			}

			this.currentSequence = s;
			this.framerate = s.frameRate;

			// Only a warning; rates outside 10 to 14 still play.
			if ( framerate > 14 || framerate < 10 )
			{
				string name = s.next == null ? "sequence " + s.name : "transition to " + s.next.name;
				Debug.LogWarning( "Frame rate is undesirable ("+ framerate + ") for " + name );
			}

			this.SetFrameQueue(s.frames, interrupt);
			if (s.inMarkers != null)
			{
				this.inMarkers = s.inMarkers;
			}
			if (OnSequenceStart != null) OnSequenceStart();
		}

		private void ChangePlayDirection(PlayAction action, bool reset = false)
		{
			// Id of the next frame to show, or -1 when the queue is empty.
			int newStartId =
				this.frameQueue.Count > 0
				? this.frameQueue.Peek().id
				: -1;
			if (action == PlayAction.REVERSE)
			{
				var frames = this.currentSequence.frames.ToArray();
				Array.Reverse(frames);
				if (reset || newStartId < 0)
				{
					this.SetFrameQueue(frames);
					return;
				}
				else
				{
					// Queues the reversed frames after the next one. Example: ids 1 to 5 with next
					// id 3 reverse to 5,4,3,2,1, index is 2, and the queue becomes 2,1. An id not
					// found leaves index 0.
					int index = 0;
					for (int i = 0; i < frames.Length; i++)
					{
						if (frames[i].id == newStartId)
						{
							index = i;
							break;
						}
					}
					this.frameQueue.Clear();
					for (int i = 0; i < frames.Length; i++)
					{
						if (i > index)
							this.EnqueueFrameQueue(frames[i]);
					}
				}
				this.currentSequence.state = SequenceState.REVERSE;
			}
			else if (action == PlayAction.FORWARD)
			{
				// Example: ids 1 to 5 with next id 3 give end 2 and a queue of 4,5.
				var frames = this.currentSequence.frames;
				int end = 0;
				for (int i = 0; i < frames.Count; i++)
				{
					if (frames[i].id == newStartId)
					{
						end = i;
						break;
					}
				}
				this.frameQueue.Clear();
				for (int i = 0; i < frames.Count; i++)
				{
					if (i > end)
						this.EnqueueFrameQueue(frames[i]);
				}
				this.currentSequence.state = SequenceState.FORWARD;
			}
			// A direction change also drops any pending pause.
			this.pauseAction = PlayAction.NONE;
		}

		private void NextFrame()
		{
			if ( this.currentSequence != null && this.frameQueue != null )
			{
				if (this.frameQueue.Count == 0)
				{
					bool fromSequenceQueue = false;
					if (this.sequenceQueue != null && this.sequenceQueue.Count > 0)
					{
						this.currentSequence = this.sequenceQueue.Dequeue();
						fromSequenceQueue = true;
					}

					// A non-looping sequence stops here with its last frame still on screen and
					// reports a pause.
					if (!this.currentSequence.loop)
					{
						OnSequencePause(this.currentSequence);
						return;
					}

					this.SetFrameQueue(this.currentSequence.frames);
					if (fromSequenceQueue)
					{
						// A queued sequence marked paused starts with framerate 0, so Update never
						// advances it.
						this.framerate = this.currentSequence.isPaused ? 0 : this.currentSequence.frameRate;
					}
					if (this.currentSequence.isReversed)
					{
						// reset rebuilds the whole reversed list, because the queue was just
						// refilled forward.
						this.ChangePlayDirection(PlayAction.REVERSE, true);
					}
					if (OnSequenceStart != null) OnSequenceStart();
				}

				var frame = this.frameQueue.Dequeue();

				if (inMarkers != null && inMarkers.ContainsKey(frame.index))
				{
					this.currentSequence.next = null;
					var nextSequence = inMarkers[frame.index];
					if (nextSequence != null)
					{
						nextSequence.next = null;
						// Keeps the queued follow-up linked as next of the marker's target
						// sequence.
						if (this.sequenceQueue.Count > 0)
							nextSequence.next = this.sequenceQueue.Peek();
					}
					this.currentSequence = nextSequence;
					inMarkers.Remove(frame.index);
				}

				// At a transition's last frame, the queued sequence takes over from the matching
				// point. Example: ending on frame id 6 queues that sequence's frames with ids 7
				// and up.
				if (frame.transitionEnd && this.sequenceQueue != null && this.sequenceQueue.Count > 0)
				{
					this.currentSequence = this.sequenceQueue.Dequeue();
					this.framerate = this.currentSequence.frameRate;

					foreach (Frame f in this.currentSequence.frames)
					{
						if (f.id > frame.id)
							this.EnqueueFrameQueue(f);
					}
				}

				// Pending direction and pause requests are applied only on holdable frames, so
				// playback turns or stops on a pose.
				if (frame.holdable)
				{
					OnHoldFrame(frame);
					if (reverseAction == PlayAction.REVERSE)
					{
						if (!this.currentSequence.isReversed)
						{
							this.currentSequence.isReversed = true;
							this.currentSequence.state = SequenceState.REVERSE;
							this.ChangePlayDirection(this.reverseAction);
						}
					}
					else if (reverseAction == PlayAction.FORWARD && this.currentSequence.isReversed)
					{
						this.currentSequence.isReversed = false;
						this.currentSequence.state = SequenceState.FORWARD;
						this.ChangePlayDirection(this.reverseAction);
					}

					if (pauseAction == PlayAction.PAUSE)
					{
						this.pauseAction = PlayAction.NONE;
						if (!this.currentSequence.isPaused)
						{
							heldFrame = frame;
							this.currentSequence.pausedFrameId = frame.id;
							this.currentSequence.isPaused = true;
							this.currentSequence.state = SequenceState.HOLD;
							this.framerate = 0;
							if (this.useAlternateFrame)
								this.ToggleAlternateFrame(true);
							OnSequencePause(this.currentSequence);
						}
					}
				}

				this.spriteRenderer.sprite = frame.sprite;
				if( shadowSprite != null )
				{
					shadowSprite.sprite = frame.sprite;
				}

				// leftover is how late this frame came; subtracting it keeps the cadence. Example:
				// last 1.0, duration 0.1, now 1.13 gives leftover 0.03 and a new last of 1.10.
				var leftover = Time.time - (this.timeOfLastFrame + this.frameDuration);
				// A zero framerate makes the duration and leftover infinite, so the timer falls
				// back to now.
				this.timeOfLastFrame = float.IsInfinity(leftover) ? Time.time : Time.time - leftover;
				this.OnFrame(frame);
			}
		}
		
		private void CastContactShadow(Frame f)
		{
			// Spawns the shadow effect where a ray through each contact point hits a collider,
			// only when the tag editor has shadows enabled.
			if (f.contactShadows.Count >= 1 && TagEditorController.Get != null && TagEditorController.Get.shadowsEnabled)
			{
				foreach (Shadows shadow in f.contactShadows)
				{
					Vector3 v = new Vector3(shadow.contactPos.x, shadow.contactPos.y, this.gameObject.transform.position.z);
					Vector3 camPos = Camera.main.WorldToScreenPoint(v);
					RaycastHit hitInfo;
					Ray ray = Camera.main.ScreenPointToRay(camPos);
					if (Physics.Raycast(ray, out hitInfo) && hitInfo.collider != null)
					{
						Vector3 shadowPosition = hitInfo.point;
						shadowPosition.y += 0.05f;
						Instantiate(TagEditorController.Get.shadowFX, shadowPosition, Quaternion.identity);
					}
				}
			}
		}

		void Update()
		{
			// A framerate of 0 yields an infinite duration, so the check never passes and playback
			// stays frozen.
			frameDuration = 1f / framerate;
			if (Time.time >= this.timeOfLastFrame + frameDuration)
			{
				this.NextFrame();
			}
		}

		public void SetSprites( SpriteRenderer colorSprite, SpriteRenderer shadowSpriteObj )
		{
			spriteRenderer = colorSprite;
			shadowSprite = shadowSpriteObj;
		}
	}
}
