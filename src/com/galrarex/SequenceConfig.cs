/*
 * SequenceData is a serializable copy of a Sequence's editable settings plus its name.
 * SequenceConfig is an asset grouping a list of them with a move list, controls and combos. The
 * constructor snapshots a Sequence, and CopyFileSystemData later merges holdable and subCategory
 * from a Sequence into it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using com.galrarex;
using SonicBloom.Koreo;

namespace com.galrarex {
[Serializable]
public class SequenceData {
    public bool             enabled = true;
    public string           name;
    public bool             loop;
    public bool             holdable;
    public bool             reversible;
    public bool             locked;
    public float            beats;
    public string           displayName;
    public SubCategory         subCategory;

    /// <summary>
    /// Stores the fields that Sequence.CopySequenceData reads back, plus the name, which that
    /// method does not copy.
    /// </summary>
    public SequenceData(Sequence seq) {
        this.enabled = seq.enabled;
        this.name = seq.name;
        this.loop = seq.loop;
        this.holdable = seq.holdable;
        this.reversible = seq.reversible;
        this.locked = seq.locked;
        this.beats = seq.beats;

        this.displayName = seq.displayName;
        this.subCategory = seq.subCategory;
    }

    public void CopyFileSystemData(Sequence seq) {
        // When holdable goes from false to true, reversible is switched on as well. Turning
        // holdable off leaves reversible as it was.
        if (!this.holdable && seq.holdable) {
            this.reversible = true;
        }
        this.holdable = seq.holdable;
        if (seq.subCategory != SubCategory.NONE) { //If seq doesn't define a category don't override it
            this.subCategory = seq.subCategory;
        }
    }
}


[Serializable]
public class SequenceConfig : ScriptableObject {
    public List<SequenceData> config;
    public MoveList moveList;
    public ControlConfig controls;
    public List<ComboConfig> combos;
}

} // namespace com.galrarex
