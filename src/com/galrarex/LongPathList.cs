/*
 * Asset that holds two lists of LongPath entries, one for long paths and one for short paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex {
    [Serializable]
    public class LongPathList : ScriptableObject {
        public List<LongPath> longPaths;
        public List<LongPath> shortPaths;
    }
}  // namespace com.galrarex
