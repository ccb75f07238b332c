/*
 * LongPath records a named chain of Sequence nodes with a length, start frame and accepted flag.
 * MoveList is an asset holding a list of Sequence nodes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

namespace com.galrarex
{
    [Serializable]
    public class LongPath
    {
        public string   name;
        public int      length;
        public List<Sequence>   path;
        public int      startFrame;
        public bool accepted;
    }

    [Serializable]
    public class MoveList : ScriptableObject {
        public List<Sequence>  nodes;
    }
}
