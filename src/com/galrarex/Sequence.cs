/*
 * Sequence is an animation asset made of frames, connections, category flags and a beat length,
 * plus runtime state kept in auto-properties. frameRate derives a transition's rate from beats and
 * bpm; other sequences use an explicit rate or the global default. EstimatedBeats guesses a beat
 * count from the frame count when none is set. CopySequenceData reads back the fields that
 * SequenceData's constructor stores.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using com.galrarex;

namespace com.galrarex {
[Serializable]
public class Sequence : ScriptableObject, IComparable<Sequence>
{
    public SequenceType    type;
    public int             id;
    public string          displayName;
    public MoveCategory    category;
    public SubCategory        subCategory;

    public bool            enabled = true;
    public bool            loop;
    public bool            holdable;
    public bool            reversible;
    public bool            locked;
    public bool            variableSpeed;

    /// <summary>
    /// -1 means unset, and frameRate and EstimatedBeats both test for it.
    /// </summary>
    public float           beats = -1f;

    public List<Frame>     frames;
    public List<Connection> connections;

    private float                   explicitFrameRate;
    public Sequence                 next{get;set;}
    public bool                     special{get;set;}
    public SequenceState            state{get;set;}
    public bool                     isConstructed{get;set;}
    public int                      pausedFrameId{get;set;}
    public bool                     isPaused{get;set;}
    public bool                     isPosed{get;set;}
    public bool                     isReversed{get;set;}
    public int                      bpm{get;set;}
    public Dictionary<int, Sequence> inMarkers{get;set;}
    public int                      transitionEndIndex{get;set;}

    public float frameRate {
        get {
            if (type == SequenceType.TRANSITION) {
                // An unset beat count gives the default rate. A zero beat count or zero bpm gives
                // 0, which also keeps the division below from running on zero beats.
                if (beats < 0f) {
                    return GlobalSystem.DEFAULT_FRAMERATE;
                }
                else if (beats == 0f || bpm == 0) {
                    return 0f;
                }
                // Example: 12 frames over 2 beats rounds to 6. At bpm 120 the integer division bpm
                // / 60 gives 2, so the rate is 12. bpm 90 also gives 1, and any bpm under 60 gives
                // 0.
                int beatsInTransition = Mathf.RoundToInt(frames.Count / beats);
                return (int)(beatsInTransition * (bpm / 60));
            } else {
                // For sequences that are not transitions, an explicit rate of 0 falls back to the
                // default. The setter only stores the explicit rate, which transitions never read.
                return (explicitFrameRate == 0) ? GlobalSystem.DEFAULT_FRAMERATE : explicitFrameRate;
            }
        }
        set {
            explicitFrameRate = value;
        }
    }

    /// <summary>
    /// ToString and CompareTo both use the Unity object name, so sorting orders sequences by asset
    /// name.
    /// </summary>
    public override string ToString() {
        return name;
    }


	public int CompareTo(Sequence other)
	{	
		return this.name.CompareTo(other.name);
	}

	public Sequence ShallowClone() {

		// MemberwiseClone copies fields only, so frames, connections and inMarkers are the same
		// collections as in the original.
		return this.MemberwiseClone() as Sequence;
	}
    
    /// <summary>
    /// Copies every field SequenceData holds except name.
    /// </summary>
    public void CopySequenceData(SequenceData sd) {
        this.enabled = sd.enabled;
        this.loop = sd.loop;
        this.holdable = sd.holdable;
        this.reversible = sd.reversible;
        this.locked = sd.locked;
        this.beats = sd.beats;

        this.displayName = sd.displayName;
        this.subCategory = sd.subCategory;

    }

    public float EstimatedBeats(int subsetFrameCount = -1, int frameCountOverride = 0) {
        float estBeats = 0;
        // A positive frameCountOverride replaces frames.Count, so a caller can estimate beats for
        // a length other than the stored frames.
        int frameCount = (frameCountOverride > 0) ? frameCountOverride : frames.Count;
        if (beats == -1) {
            // With no beat count set, fewer than 3 frames counts as half a beat. Otherwise it is
            // six frames per beat, rounded to the nearest half: 15 frames gives round(5) / 2 =
            // 2.5.
            estBeats = (frameCount < 3) ? .5f : Mathf.Round(frameCount / 6f * 2) / 2;
        }
        else {
            estBeats = beats;
        }
        // A subset scales the estimate by subsetFrameCount / frameCount and rounds again to a half
        // beat. Example: 2.5 beats with 6 of 15 frames gives round(2.5 * 0.4 * 2) / 2 = 1.
        if (subsetFrameCount != -1 && estBeats != 0) {
            float estBeatsForSubset = Mathf.Round((estBeats * (subsetFrameCount / (float)frameCount)) * 2) / 2;
            return estBeatsForSubset;
        }
        return estBeats;
    }
}

} // namespace com.galrarex
