/*
 * Move browser for the first Character found in the scene. On wake it starts the default top rock
 * and builds one button per move-list sequence, adding frame sprites when a frame prefab is set.
 * It also builds a long-path list when one exists. A click plays that sequence or path and locks
 * its button, and the loop toggle replays the last pressed entry with the new setting. Transitions
 * play between the move they leave and the one they lead to.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

using com.galrarex;

public class SequenceViewer : MonoBehaviour
{
    public Toggle showMoves;
    public Toggle showLongPaths;
    public GameObject movesContent;
    public GameObject longPathContent;
    public SequenceViewerItem sItemPrefab;
    public SequenceViewerItem lpItemPrefab;
    public ScrollRect scrollRect;
    public GameObject framePrefab;

    Character character;
    List<Sequence> sequences;
    LongPathList longPathList;
    List<Button> lastPressed;
    bool isLoop;

    /// <summary>
    /// The capturing group makes Split keep the digit runs in its result, so "kick3" splits into
    /// "kick", "3", "" and element 0 is the text before the first number.
    /// </summary>
    Regex regFrameNumber = new Regex(@"(\d+)");

    void Awake()
    {
        this.character = FindObjectOfType<Character>();
        // Nothing is built when the scene has no Character.
        if (this.character == null) return;
        this.character.JumpinOnBeat(this.character.controlMap.defaultTopRock);

        // Existing children of both content objects are only hidden, not destroyed, before new
        // items are added.
        foreach (Transform child in movesContent.transform)
        {
            child.gameObject.SetActive(false);
        }

        foreach (Transform child in longPathContent.transform)
        {
            child.gameObject.SetActive(false);
        }

        this.sequences = character.moveList.nodes;
        ConstructMoveContent(sequences);

        if (this.longPathList == null)
        {
            this.showLongPaths.gameObject.SetActive(false);
        }
        else
        {
            ConstructLongPathContent(longPathList.longPaths);
        }
        this.lastPressed = new List<Button>();
    }

    public void OnShowMoveList(bool on)
    {
        this.scrollRect.gameObject.SetActive(on);
        // Both show handlers point the single scroll rect at one content object and hide the
        // other; the bool only sets whether the scroll view itself is visible.
        this.scrollRect.content = this.movesContent.GetComponent<RectTransform>();
        this.movesContent.SetActive(true);
        this.longPathContent.SetActive(false);
    }

    public void OnShowLongPathList(bool on)
    {
        this.scrollRect.gameObject.SetActive(on);
        this.scrollRect.content = this.longPathContent.GetComponent<RectTransform>();
        this.movesContent.SetActive(false);
        this.longPathContent.SetActive(true);
    }

    void ConstructMoveContent(List<Sequence> moves)
    {
        foreach (Sequence seq in moves)
        {
            // Items are created at Vector3.one and then reparented; resetting localScale
            // afterwards undoes the scale SetParent applies to keep the world scale.
            SequenceViewerItem item = Object.Instantiate(sItemPrefab, Vector3.one, Quaternion.identity);
            item.Name.text = seq.name;

            if (seq.type == SequenceType.TRANSITION)
            {
                item.Button.image.color = Color.cyan;
            }

            // The listener captures this item and seqRef, so each button replays its own sequence
            // and locks its own button.
            Sequence seqRef = seq;
            item.Button.onClick.AddListener(() =>
            {
                OnSequenceClick(item.Button, seqRef);
            });

            if (this.framePrefab != null)
            {
                foreach (Frame frame in seq.frames)
                {
                    GameObject go = Object.Instantiate(this.framePrefab, Vector3.one, Quaternion.identity);
                    Image img = go.GetComponent<Image>();
                    img.sprite = frame.sprite;
                    go.transform.SetParent(item.FrameContainer.transform);
                }
            }


            item.transform.SetParent(this.movesContent.transform);
            item.transform.localScale = Vector3.one;
        }
    }

    void ConstructLongPathContent(List<LongPath> longPaths)
    {
        foreach (LongPath lp in longPaths)
        {
            SequenceViewerItem item = Object.Instantiate(lpItemPrefab, Vector3.one, Quaternion.identity);
            // A path named "combo" starting at frame 4 is labelled "combo sf:4"; Size shows how
            // many sequences the path holds.
            item.Name.text = lp.name + " sf:" + lp.startFrame;
            item.Size.text = "" + lp.path.Count;
            item.Accepted.isOn = lp.accepted;
            // Rejected paths are tinted red, and OnAcceptedToggleClick keeps this colour in step
            // with lp.accepted.
            item.Button.image.color = (lp.accepted) ? Color.white : Color.red;

            LongPath pathRef = lp;
            item.Button.onClick.AddListener(() =>
            {
                OnPathClick(item.Button, pathRef);
            });

            item.Accepted.onValueChanged.AddListener(value =>
            {
                OnAcceptedToggleClick(value, item, pathRef);
            });

            item.transform.SetParent(this.longPathContent.transform);
            item.transform.localScale = Vector3.one;
        }
    }


    void OnSequenceClick(Button b, Sequence seq)
    {
        Debug.Log("Sequence clicked " + seq.name);
        // Previously pressed buttons are unlocked before this one is disabled, so at most one
        // entry is locked at a time.
        ResetButtons();
        if (b != null)
        {
            b.interactable = false;
            this.lastPressed.Add(b);
        }
        if (seq.type == SequenceType.TRANSITION)
        {
            Sequence start = null;
            Sequence end = null;
            // For a transition, the name text before the first number names the move it starts
            // from, and its first connection is the move it leads to. For "kick3", start is looked
            // up as "kick".
            string[] seqNameSplit = this.regFrameNumber.Split(seq.name);
            if (seqNameSplit[0] != null)
            {
                start = MoveListUtil.GetSequenceByName(this.sequences, seqNameSplit[0]);
            }
            end = seq.connections[0].key;
            // If either end cannot be resolved, the click only locks the button and plays nothing.
            if (end != null && start != null)
            {
                PlayPath(new List<Sequence>() { start, seq, end }, 0);
            }
        }
        else
        {
            this.character.currentSequence = null;
            // Loop and next are set on the copy from ShallowClone rather than on the move-list
            // entry itself.
            Sequence copy = seq.ShallowClone();
            copy.loop = isLoop;
            copy.next = null;
            this.character.animationController.PlaySequence(copy, false);
        }
    }

    void OnPathClick(Button b, LongPath lp)
    {
        ResetButtons();
        if (b != null)
        {
            b.interactable = false;
            this.lastPressed.Add(b);
        }
        PlayPath(lp.path, lp.startFrame);
    }

    void OnAcceptedToggleClick(bool v, SequenceViewerItem item, LongPath lp)
    {
        // Writes straight into the LongPath object held by the list, so the choice persists for
        // later plays.
        lp.accepted = v;
        item.Button.image.color = (lp.accepted) ? Color.white : Color.red;
    }


    void PlayPath(List<Sequence> path, int startFrame = 0)
    {
        if (path == null || path.Count == 0) return;

        Sequence extracted = character.animationController.ExtractFramesFromPath(path, startFrame);

        // Frames of the last sequence with an id above the last extracted frame's id are appended,
        // so its move plays to the end; extracted must hold at least one frame.
        int lastId = extracted.frames[extracted.frames.Count - 1].id;
        List<Frame> toAdd = new List<Frame>();
        List<Frame> last = path[path.Count - 1].frames;
        foreach (Frame frame in last)
        {
            if (frame.id > lastId)
            {
                toAdd.Add(frame);
            }
        }
        List<Frame> first = path[0].frames;
        // A looping first sequence plays once in full before the path, and a looping last one once
        // in full after the trailing frames.
        if (path[0].loop)
        {
            extracted.frames.InsertRange(0, first);
        }
        extracted.frames.AddRange(toAdd);
        if (path[path.Count - 1].loop)
        {
            extracted.frames.AddRange(last);
        }
        extracted.loop = isLoop;
        extracted.type = SequenceType.MOVE;
        extracted.next = null;
        // Beats equal the frame count over 6, rounded to the nearest half, or 0.5 below three
        // frames. For 14 frames: 14/6 ≈ 2.33, ×2 ≈ 4.67, which rounds to 5, giving 2.5 beats.
        extracted.beats = (extracted.frames.Count < 3) ? 0.5f : Mathf.Round((extracted.frames.Count / (float)6) * 2) / 2f;
        character.animationController.PlaySequence(extracted, false);
    }

    void ResetButtons()
    {
        foreach (Button b in this.lastPressed)
        {
            b.interactable = true;
        }
        this.lastPressed.Clear();
    }

    public void OnLoopToggle(bool loop)
    {
        // Invoking the pressed button re-runs its click handler, so the new loop setting applies
        // at once; the handler unlocks and re-locks that same button.
        isLoop = loop;
        if (this.lastPressed.Count >= 1)
        {
            this.lastPressed[0].onClick.Invoke();
        }
    }
}
