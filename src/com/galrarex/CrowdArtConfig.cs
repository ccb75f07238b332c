using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex
{
    /// <summary>
    /// Each entry is one crowd character whose frames are picked at random.
    /// </summary>
    [CreateAssetMenu(fileName="CrowdArtConfig.asset", menuName="Floor Kids/CrowdArtConfig")]
    public class CrowdArtConfig : ScriptableObject
    {
        // All the character animations to randomly choose from
        public List<CrowdCharacterConfig> characters;
    }
}
