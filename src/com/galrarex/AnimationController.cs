/*
 * Drives a sprite animation from a queue of commands. QueueCommand keeps at most one pending
 * command, LateUpdate hands it to ExecuteCommand once nothing is playing along a path, and
 * ExecuteCommand dispatches on the command type. Moves between sequences ask the AnimationGraph
 * for a route of sequences. ExtractFramesFromPath stitches that route into one pooled Sequence
 * whose next link points at where the renderer should go afterwards. The SequenceRenderer added in
 * Awake plays everything and reports each change back, which keeps currentSequence up to date.
 * SetMoveList must run before any transition, because it creates the graph and the subcategory
 * cache.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.galrarex
{
public class AnimationController : MonoBehaviour {

	private SequenceRenderer sequenceRenderer;
    public Sequence currentSequence;
    private MoveList moveList;
    private AnimationGraph graph;
    private Queue<Command> queue;
    /// <summary>
    /// Capacity of the pending queue. With 1, a new command either replaces the waiting one or is
    /// dropped as a duplicate.
    /// </summary>
    private int maxQueueSize = 1;
    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check even when
    /// nothing has subscribed.
    /// </summary>
    public event System.Action<Sequence> OnSequenceChanged = (Sequence s) => { };
    public event System.Action<Sequence> OnSequenceReversed = (Sequence s) => { };
	public event System.Action<Command> OnCommandExecuted = (Command c) => { };
	public event System.Action<Command, string> OnCommandFailed = (Command c, string m) => { };
	public event System.Action<bool> OnMovePositionCommand = (bool b) => { };
    public event System.Action<float> OnSpeedChanged = (float f) => { };

    /// <summary>
    /// Cache of moves per subcategory, filled on demand by TransitionToSubCategoryMove and thrown
    /// away by SetMoveList.
    /// </summary>
    Dictionary<SubCategory, List<Sequence>> movesBySubCategory;

	/// <summary>
	/// Supplies the composite sequences built by ExtractFramesFromPath.
	/// </summary>
	SequenceObjectPooler sequencePool;

	public void Awake () {
		sequenceRenderer = this.gameObject.AddComponent<SequenceRenderer> ();
		queue = new Queue<Command>();
		// Routing the renderer's change event through HandleOnSequenceChanged keeps
		// currentSequence in step with what is actually playing. OnDestroy removes the handler
		// again.
		sequenceRenderer.OnSequenceChanged += HandleOnSequenceChanged;
		sequencePool = new SequenceObjectPooler(2);
	}
	void HandleOnSequenceChanged (Sequence s)
	{
		// A new sequence that is not flagged as constructed triggers a release on the pool before
		// it becomes current.
		if(!s.isConstructed)
			sequencePool.ReleaseObject();
		
		currentSequence = s;
		OnSequenceChanged(s);
	}
	void OnDestroy(){
		sequenceRenderer.OnSequenceChanged -= HandleOnSequenceChanged;
	}

    public void SetMoveList(MoveList l)
    {
        // Resets all state tied to the old list. Clearing currentSequence makes the next
        // MOVE_TO_SEQ play its target directly instead of routing from a sequence of the old list.
        graph = new AnimationGraph(l);
        moveList = l;
        movesBySubCategory = new Dictionary<SubCategory, List<Sequence>>();
        currentSequence = null;
    }

    public void SetRendererSprites(SpriteRenderer colorSprite, SpriteRenderer shadowSpriteObj){
        sequenceRenderer.SetSprites(colorSprite, shadowSpriteObj);
    }

    public void QueueCommand(Command c)
    {
		// When the queue is full, the incoming command is compared with the waiting one. An equal
		// command (CompareTo returns 0) is dropped, and any other command evicts it. Example: HOLD
		// is waiting and REVERSE arrives, so REVERSE replaces HOLD; an identical second REVERSE is
		// then ignored.
		if(queue.Count >= maxQueueSize){
			if(c.CompareTo(queue.Peek()) == 0){
				Debug.LogWarning("Unable to queue the exact same command: " + c.type + " (seq=" + ((object)c.sequence ?? "N/A") + ", cat=" + c.category + ", enabled=" + c.enabled + ", currentSeq=" + ((object)currentSequence ?? "N/A") + ")");
			} else {
				Debug.LogWarning("Command Queue is full" + "\nPrevious command: " + queue.Peek().type + " (seq=" + ((object)queue.Peek().sequence ?? "N/A") + ", cat=" + queue.Peek().category + ", enabled=" + queue.Peek().enabled + ") -- Replacing with: " + c.type + " (seq=" + ((object)c.sequence ?? "N/A") + ", cat=" + c.category + ", enabled=" + c.enabled + ")");
				queue.Dequeue();
				queue.Enqueue(c);
			}
			return;
		}
        queue.Enqueue(c);
    }

    void LateUpdate()
    {        
		// Commands wait while a path is playing, so a transition finishes before the next command
		// starts. At most one command runs per frame.
		if (currentSequence == null || !sequenceRenderer.isPlayingPath){
			if (queue != null && queue.Count > 0)
			{
				ExecuteCommand(queue.Dequeue());
			}
        }
    }

	public void ExecuteCommand(Command c){
		// Raised before dispatch, so listeners see every command, including ones that end up doing
		// nothing or failing.
		OnCommandExecuted(c);
		
        if(c.type == CommandType.MOVE_TO_SEQ)
        {
            //perform move to sequence query
            TransitionToSequence(c.sequence);
        }
        else if(c.type == CommandType.STARTING_MOVE)
        {
            if (c.sequence != null && c.sequence.next != null)
            {
                // The destination comes from the sequence's next link. The link is cleared before
                // currentSequence is set, so TransitionToSequence sees a current sequence with no
                // pending next and routes from it. A command whose sequence or next is null does
                // nothing.
                Sequence dest = c.sequence.next;
                c.sequence.next = null;
                currentSequence = c.sequence;
                TransitionToSequence(dest);
            }
        }
        else if(c.type == CommandType.HOLD)
        {
            //perform hold query
            PerformHold(c.enabled);
        }
        else if (c.type == CommandType.CATEGORY)
        {
            // Only logged: OnCommandFailed is not raised for this type.
            Debug.LogError("CATEGORY commands are deprecated. Use MoveListUtil to send a MOVE command instead");
        }
        else if (c.type == CommandType.SUBCATEGORY)
        {
			// The chosen destination, or null when none is found, is written back into the
			// command's sequence field.
			TransitionToSubCategoryMove(c.subCategory, c.category, out c.sequence);
            //perform jump to move of category
        }
        else if (c.type == CommandType.REVERSE)
        {
            //perform reverse
            PerformReverseMove(c.enabled);
        }
        else if (c.type == CommandType.INTERRUPT)
        {
			try{
            	// Plays the given sequence with the interrupt flag set. A UnityException from the
            	// renderer becomes a warning.
            	PlaySequence(c.sequence, true);
			}
			catch(UnityEngine.UnityException e){
				Debug.LogWarning(e.Message);
			}
        }
        else if (c.type == CommandType.POSE)
        {
            //perform post move pose
            PerformPose(c.enabled);
        }
        else if (c.type == CommandType.POSITION)
        {
            PerformMovePosition(c.enabled);
        }
        else
        {
			// Any type without a branch above ends here and is reported through OnCommandFailed.
			ThrowCommandFailed(c, "No handler for command " + c.type);
        }
    }

	/// <summary>
	/// Nothing is thrown here: the method logs a warning and raises OnCommandFailed.
	/// </summary>
	public void ThrowCommandFailed(Command c, string msg){
		Debug.LogWarning("Command Exception: " + msg);
		OnCommandFailed(c, msg);
	}

    public void PerformMovePosition(bool reverse)
    {
        // Only forwards the flag to OnMovePositionCommand subscribers; no animation state changes
        // here.
        OnMovePositionCommand(reverse);
    }

    //Transitions the object the currently animating one in the queue to the start
    //of the next one then plays that move
    //should we default to looping current move? if it loops, stick, else.. reverse until done ->
    private void TransitionToSequence(Sequence move)
    {
        if (move == null)
        {
            Debug.LogWarning("<color=red>Unable to transition. Move is null</color>");
            return;
        }
        else
        {
            // With nothing current there is no route to compute, so the target plays as it is.
            if (currentSequence == null)
            {
                move.next = null;
                PlaySequence(move);
            }
            else if (move != currentSequence && move != currentSequence.next && !sequenceRenderer.isPlayingPath && !currentSequence.special)
            {
				// This branch is reached only when the target differs from both the current
				// sequence and its pending next, no path is playing, and the current sequence is
				// not special. Special sequences include the out-and-back sequences built below.
				try{
					if (move.loop)
					{
						// Looping target: the route plays from the renderer's current frame, then
						// the renderer continues into the target through next.
						var path = FindPathToMove(currentSequence, move);
						Sequence seq = ExtractFramesFromPath(path, sequenceRenderer.currentFrameId);
						seq.next = move;
						PlaySequence(seq);
					}
					else
					{
						var path = FindPathToMove(currentSequence, move);
						// Non-looping target: route there and back again. The return route's first
						// entry is the target itself, which already ends the outbound route, so it
						// is removed before the two are joined.
						var backPath = FindPathToMove(move, currentSequence);
						backPath.RemoveAt(0);
						path.AddRange(backPath);

						var s = ExtractFramesFromPath(path, sequenceRenderer.currentFrameId);
						// The joined route returns to the original sequence through next. Marking
						// it special blocks other transitions until it ends, and borrowing the
						// target's names lets listeners report it as that move.
						s.next = currentSequence;
						s.type = SequenceType.MOVE;
						s.special = true;
						s.name = move.name;
						s.displayName = move.displayName;
						s.inMarkers.Clear();
						PlaySequence(s);
					}
				}
				catch(UnityException e){
					// A route or frame error aborts the transition with a warning and leaves the
					// current animation running.
					Debug.LogWarning(e.Message);
				}
            }
            else
            {
                Debug.Log("<color=orange>Same Move or In Transition:</color> Unable to transition to <color=green>" + move.name + "</color>");
            }
        }
    }

    private void PerformHold(bool enabled)
    {
        if (currentSequence == null) return;
        // Holding pauses only a holdable MOVE with nothing queued after it. A holdable sequence of
        // another type is unpaused instead, and any other sequence ignores the command.
        if (currentSequence.holdable && currentSequence.type == SequenceType.MOVE && currentSequence.next == null)
        {
            sequenceRenderer.Pause(enabled);
        }
        else if (currentSequence.holdable && currentSequence.next == null)
        {
            sequenceRenderer.Pause(false);
        }
    }

    private void PerformPose(bool enabled)
    {
        if (currentSequence == null) return;
        if (currentSequence.holdable && currentSequence.type == SequenceType.MOVE && currentSequence.next == null)
        {
            // If the sequence is already paused, the pose command switches the alternate frame
            // instead of pausing again.
            if (currentSequence.isPaused)
            {
                sequenceRenderer.ToggleAlternateFrame(enabled);
            }
            else
            {
                sequenceRenderer.Pause(enabled, enabled);
            }
        }
        else if(currentSequence.holdable && currentSequence.next == null)
        {
            sequenceRenderer.Pause(false);
        }
    }

    private void PerformReverseMove(bool enabled)
    {
        if (currentSequence == null) return;
        // Reversal applies only to a reversible MOVE with no pending next. A paused sequence is
        // resumed so the reversed playback actually runs.
        if (currentSequence.reversible && currentSequence.type == SequenceType.MOVE && currentSequence.next == null)
        {
            sequenceRenderer.Reverse(enabled);
            OnSequenceReversed(currentSequence);
            if (currentSequence.isPaused)
                sequenceRenderer.Pause(false);
        }

    }

    private void TransitionToSubCategoryMove(SubCategory sub, MoveCategory cat, out Sequence destination)
    {
		Debug.Log ("Sub cat: " + sub);

		destination = null;

        // No transition happens when no subcategory is given, or when the current sequence or the
        // one it is heading to already belongs to it.
        if (sub == SubCategory.NONE) return;
        if (currentSequence != null && (currentSequence.subCategory == sub || (currentSequence.next != null && currentSequence.next.subCategory == sub))) return;

        List<Sequence> moves = new List<Sequence>();
        // Moves for each subcategory are looked up once and cached until SetMoveList runs again.
        if (movesBySubCategory.ContainsKey(sub))
        {
            moves = movesBySubCategory[sub];
        }
        else
        {
            moves = MoveListUtil.GetAllMovesInSubCategory(moveList.nodes, sub);
            movesBySubCategory.Add(sub, moves);

        }
        int bestPath = int.MaxValue;
        int bestFrameCount = int.MaxValue;
        Sequence best = null;
        Sequence bestInitialPath = null;
        foreach (var move in moves)
        {
            //we dont care about the category argument if its none, since we know these moves are from the correct subCategory.
            if (cat != MoveCategory.NONE)
            {
                if (move.category != cat) continue;
            }
            if (move != currentSequence)
            {
                try
                {
                    var path = FindPathToMove(currentSequence, move);
                    // A candidate wins only if its route is no longer than the best so far and it
                    // has strictly fewer frames. Example: the best has a 3-entry route and 20
                    // frames. A 2-entry route with 25 frames is rejected, and a 3-entry route with
                    // 12 frames replaces it.
                    if (path.Count <= bestPath)
                    {
                        var seq = ExtractFramesFromPath(path, sequenceRenderer.currentFrameId);
                        if (seq.frames.Count < bestFrameCount)
                        {
                            Debug.Log("Found a shorter move: " + move.name + " frames: " + seq.frames.Count);
                            bestFrameCount = seq.frames.Count;
                            bestPath = path.Count;
                            best = move;
                            bestInitialPath = seq;
                        }
                    }
                }
                catch (UnityException e)
                {
                    // A candidate whose route or frames cannot be built is skipped, and the search
                    // goes on.
                    Debug.LogWarning(e.Message);
                }
            }
        }
        if (bestInitialPath != null && best != null)
        {
            Sequence seq = bestInitialPath;
            // The winning route plays first, then hands over to the chosen move through next.
            seq.next = best;
            destination = best;
            PlaySequence(seq);
        }
        else
        {
            Debug.LogWarning("TransitionToSubCategoryMove could not find a valid move.");
        }

    }

    #region Command Shortcuts
    public void PlayPauseRenderer(bool pause, bool reverse = false)
    {
        sequenceRenderer.PlayPause(pause, reverse);
    }

    public void NextFrame()
    {
        sequenceRenderer.FrameStep(false);
    }

    public void PrevFrame()
    {
        sequenceRenderer.FrameStep(true);
    }

	// In game, font rates are between 12 and 16; this uses a default 6-24 range,
	// and then normalizes the speed % so that the UI slider value is correct.
	public void SetFramerate(float fr, float minFramerate = 6f, float maxFramerate = 24f)
	{
		// The speed reported to listeners is the clamped rate mapped onto 0..1 of the allowed
		// range. For example, 15 in 6..24 gives (15-6)/18 = 0.5, and 30 is clamped to 24, giving
		// 1.
		fr = Mathf.Clamp (fr, minFramerate, maxFramerate);
		sequenceRenderer.SetFramerate(fr);
		OnSpeedChanged ((fr - minFramerate) / (maxFramerate - minFramerate));
	}

	public void PlaySequence(Sequence s, bool interrupt = false)
    {
        sequenceRenderer.PlaySequence(s, interrupt);
    }


	// Do not abuse these guys!
	public void RegisterStartCallback(SequenceRenderer.SequenceStartEvent callback){
		// These methods pass subscriptions straight to the renderer's events. Each one stays
		// attached until the matching UnRegister call is made with the same delegate.
		sequenceRenderer.OnSequenceStart += callback;
	}

	public void UnRegisterStartCallback(SequenceRenderer.SequenceStartEvent callback){
		sequenceRenderer.OnSequenceStart -= callback;
	}

	public void RegisterPausedCallback(System.Action<Sequence> callback){
		sequenceRenderer.OnSequencePause += callback;
	}

	public void UnRegisterPausedCallback(System.Action<Sequence> callback){
		sequenceRenderer.OnSequencePause -= callback;
	}

	public void RegisterFrameCallback(System.Action<Frame> callback){
		sequenceRenderer.OnFrame += callback;
	}

	public void UnRegisterFrameCallback(System.Action<Frame> callback){
		sequenceRenderer.OnFrame -= callback;
	}
    public void RegisterHoldFrameCallback(System.Action<Frame> callback)
    {
        sequenceRenderer.OnHoldFrame += callback;
    }

    public void UnRegisterHoldFrameCallback(System.Action<Frame> callback)
    {
        sequenceRenderer.OnHoldFrame -= callback;
    }
    #endregion

    //find shortest path
    private List<Sequence> FindPathToMove(Sequence current, Sequence move)
    {
        // Routes are computed from the renderer's current frame, so the same pair of sequences can
        // give different routes at different moments. The graph exists only after SetMoveList.
        return graph.FindPath(current, move, sequenceRenderer.currentFrameId);
    }
		
		/// <summary>
		/// Walks the route one sequence at a time. For each one, it appends to a pooled Sequence
		/// the frames needed to get from the current frame to the junction frame that leads into
		/// the next sequence. The last entry adds no frames: it is the destination, reached through
		/// the next link the caller sets, and it only triggers the beats estimate.
		/// </summary>
		public Sequence ExtractFramesFromPath(List<Sequence> path, int startFrame)
		{
			Sequence s = sequencePool.GetObject();
			int currentFrame = startFrame;
			int inFrame = -1;

			for (int i = 0; i < path.Count; i++)
			{
				Sequence current = null;
				Sequence nextMove = null;
				Frame continueTo = null;


				current = path[i];
				// Every sequence on the route loses its next link here; transition sequences get
				// theirs set again below.
				current.next = null;

				//keep track of first move's beats count
				if(i == 0)
				{
					// Appended to whatever name the pooled object already carries.
					s.name += "." + current.name;
				}
				//set destination based on next sequence
				if (i + 1 < path.Count)
				{
					nextMove = path[i + 1];
					//check to see if we have any junctions
					foreach (var item in current.connections)
					{
						//find a junction matching nextMove
						if (item != null && item.key == nextMove)
						{
							// The junction is the connection keyed by the next sequence on the
							// route, and its value is the frame at which to leave the current one.
							continueTo = item.value;
							break;
						}
					}
					if (current.type == SequenceType.MOVE)
					{
						//else we are continuing to loop or hold on the same frame
						if (currentFrame == continueTo.id)
						{
							//on our first path loop we need to add the first frame.
							if (inFrame == -1)
							{
								// Already on the junction frame, so nothing from this sequence is
								// added.
								inFrame = 0;
							}
						}
						else
						{
							// We aren't continuing to loop or hold, so we need to find the start frame.
							if (currentFrame > current.frames.Count)
							{
								// Only a start index beyond the frame count is rejected here. The
								// exception aborts the whole extraction and is caught by both
								// transition methods.
								throw new UnityEngine.UnityException("Start frame " + currentFrame + " does not exist in current sequence " + current.name);
							}
							// Frames are taken in play order from currentFrame, wrapping to the
							// start, up to and including the junction frame. Example: with six
							// frames whose ids equal their indices, currentFrame 4 and junction id
							// 1, the rotated list is 4,5,0,1,2,3 and frames 4,5,0,1 are added.
							var remainingFrames = current.frames.GetRange(currentFrame, current.frames.Count - currentFrame);
							var extraFrames = current.frames.GetRange(0, currentFrame);
							remainingFrames.AddRange(extraFrames);
							foreach (var item in remainingFrames)
							{
								s.frames.Add(item);

								if (item.id == continueTo.id)
								{
									break;
								}
							}

							if (s.frames.Count > 0)
							{
								if(remainingFrames.Count > 0){
									// Records, keyed by index in the combined list, where this
									// sequence's contribution begins.
									s.inMarkers.Add(s.frames.IndexOf(remainingFrames[0]), current);
								}
								// The next sequence on the route starts from the id of the last
								// frame added.
								currentFrame = s.frames[s.frames.Count - 1].id;
							}
                            if(inFrame == -1){
                                inFrame = s.frames.Count;
                            }
						}
					}
					else if (current.type == SequenceType.TRANSITION)
					{
						// A transition plays in full, then its junction frame is added as the
						// landing frame, and the following sequence starts from that frame.
						current.next = nextMove;
						s.frames.AddRange(current.frames);
						//Fence post destination
						s.frames.Add(continueTo);
						currentFrame = continueTo.id;

						if(s.frames.Count > 0 && current.frames.Count > 0){
							s.inMarkers.Add(s.frames.IndexOf(current.frames[0]), current);
						}
					}
				}
				else
				{
					// Beats are estimated once, after every frame has been added.
					s.beats = s.EstimatedBeats();
				}
			}

			return s;

		}
	}
}
