/*
 * Pools blank TRANSITION Sequence assets created at runtime and prewarms n of them in the
 * constructor. CreateObject builds each one with empty frame and marker collections. CleanUp
 * clears those collections and resets the name, type, chain and flags, so a reused sequence starts
 * blank.
 */
using UnityEngine;
using System.Collections.Generic;
using com.galrarex;

public class SequenceObjectPooler : ObjectPooler<Sequence>
{

    public SequenceObjectPooler(int n) {
        for (int i = 0; i < n; i++) {
            CreateObject();
        }
    }

    public override Sequence GetObject()
    {
        if (_available.Count == 0)
        {
            CreateObject();
        }
        Sequence o = _available[0];
        _inUse.Add(o);
        _available.RemoveAt(0);
        return o;
    }

    protected override void CreateObject()
    {
        Sequence o = ScriptableObject.CreateInstance<Sequence>();
        o.name = "TRANSITION";
        o.displayName = string.Empty;
        o.isConstructed =true;
        o.type = SequenceType.TRANSITION;
        o.frames = new List<Frame>();
        o.inMarkers = new Dictionary<int,Sequence>();
        o.next =null;
        o.special = false;

        _available.Add(o);
    }

    protected override void CleanUp(Sequence obj)
    {
       obj.frames.Clear();
       obj.inMarkers.Clear();
       // beats is set to -1 only on release, and freshly created sequences keep their own default.
       obj.beats =-1;
       obj.name = "TRANSITION";
       obj.displayName = string.Empty;
       obj.type = SequenceType.TRANSITION;
       obj.next = null;
       obj.special = false;
    }
}
