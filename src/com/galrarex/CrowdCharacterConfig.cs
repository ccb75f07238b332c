/*
 * Stores a crowd character's animation frames per CrowdCharacterState. Because Unity serialization
 * cannot store a Dictionary, OnBeforeSerialize flattens sprites into the sprites_serialized list
 * of KVP entries and OnAfterDeserialize rebuilds the dictionary from it. The parameterless
 * constructor gives every state an empty Sprite array sized from NUM_FRAMES. IsFullyDefined then
 * reports whether a name is set and every one of those slots has been filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace com.galrarex
{
    /// <summary>
    /// Contains all the animation frames to render for a given character.
    /// </summary>
    [Serializable]
    public class CrowdCharacterConfig : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Textual name
        /// </summary>
        public string name;
        

        /// <summary>
        /// The actual frames
        /// </summary>
        public Dictionary<CrowdCharacterState, Sprite[]> sprites;

        public List<KVP> sprites_serialized;

        [Serializable]
        public struct KVP
        {
            public CrowdCharacterState Key;
            public Sprite[] Value;

            public KVP(KeyValuePair<CrowdCharacterState, Sprite[]> src)
            {
                Key = src.Key;
                Value = src.Value;
            }
        }

        /// <summary>
        /// Frame count per state; for example, IDLE gets a two-slot array. The constructor indexes
        /// this table for every enum value, so a state missing from it makes construction throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<CrowdCharacterState, int> NUM_FRAMES = new Dictionary<CrowdCharacterState, int>()
        {
            {CrowdCharacterState.IDLE, 2},
            {CrowdCharacterState.READY, 1},
            {CrowdCharacterState.CHEER, 2}
        };

        public CrowdCharacterConfig()
        {
            sprites = new Dictionary<CrowdCharacterState, Sprite[]>();
            foreach (var state in Enum.GetValues(typeof(CrowdCharacterState)).Cast<CrowdCharacterState>())
            {
                sprites[state] = new Sprite[NUM_FRAMES[state]];
            }
        }

        public CrowdCharacterConfig(string name) : this()
        {
            this.name = name;
        }

        public bool IsFullyDefined()
        {
            if (String.IsNullOrEmpty(name))
            {
                return false;
            }
            // SelectMany flattens every state's array, so one null slot anywhere fails the check;
            // a state with an empty array adds nothing and cannot fail it.
            return sprites.Values.SelectMany(x=>x).All(sprite => sprite != null);
        }
        
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("[CrowdCharacterConfig {0}]:\n", name);
            sprites.Each(pair =>
            {
                sb.AppendFormat("{0}: {1}\n", pair.Key, ListUtil.StringJoin(pair.Value, ", "));
            });
            return sb.ToString();
        }

        public void OnBeforeSerialize()
        {
            sprites_serialized = sprites.Select(x => new KVP(x)).ToList();
        }

        public void OnAfterDeserialize()
        {
            // ToDictionary throws if the serialized list holds the same Key twice.
            sprites = sprites_serialized.ToDictionary(kvp=>kvp.Key, kvp=>kvp.Value);
        }
    }
}
