using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex
{
    /// <summary>
    /// Contains all the references to artwork associated with the
    /// loading and deck preview scene UI.
    /// </summary>
    [CreateAssetMenu(fileName="CardArtConfig.asset", menuName="Floor Kids/CardArtConfig")]
    public class CommonCardArtConfig : ScriptableObject
    {
        /// <summary>
        /// Parallel lists of recruit card faces; entries are read by position, so both lists are
        /// expected to stay in the same order.
        /// </summary>
        public List<Sprite> recruitUnlockedFaces;
        public List<Sprite> recruitLockedFaces;
        public Sprite moveLockedFace;
        public Sprite moveUnlockedReverse;
    }
}
