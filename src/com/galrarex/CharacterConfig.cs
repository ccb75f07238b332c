/*
 * Holds one character's editor-set data: name, id, sprites, base stats and string paths for three
 * assets that load lazily. Each asset property loads through CachingResources on first access and
 * keeps the result in a private field; Dispose clears some of those fields. Extension methods on
 * CharacterId check for the NONE value and look up a character's name through GameData.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace com.galrarex {

    public static class CharacterIdExtensions {
        public static Boolean IsDefined(this CharacterId c) {
            return c != CharacterId.NONE;
        }
        
        public static String ToFullNameString(this CharacterId c) {
            return GameData.Get.GetCharacterConfig(c).name;
        }
    }
    
    
    [Serializable]
    public class CharacterConfig : IDisposable {
        public String name;
        public CharacterId id;
        public Boolean enabled;

        [Space(15)]
        [Header("UI Sprite Data")]
        public Sprite portraitSprite;
        public Sprite fullsizeSprite;
        
        [LazyLoadResource(typeof(SequenceConfig))]
        public String sequenceConfigResource;
        private SequenceConfig _data;

        [LazyLoadResource(typeof(CharacterCardArtConfig))]
        public String artConfigResource;
        private CharacterCardArtConfig _art;
        
        [LazyLoadResource(typeof(DynamicSoundGroupCreator))]
        public String sfxConfigResource;
        private DynamicSoundGroupCreator _sfx;

        [Header("Base Stats")]
        [Range(0, 3)] public float topRockStat;
        [Range(0, 3)] public float downRockStat;
        [Range(0, 3)] public float powerStat;
        [Range(0, 3)] public float freezeStat;

        public SequenceConfig data {
            // Resolves the path with ToResourcePath on the first read and caches the result. A
            // null load result is not kept, so the next read tries the load again.
            get { return _data ?? (_data = CachingResources.Load<SequenceConfig>(sequenceConfigResource.ToResourcePath())); }
        }

        public CharacterCardArtConfig art {
            get { return _art ?? (_art = CachingResources.Load<CharacterCardArtConfig>(artConfigResource.ToResourcePath())); }
        }

        public DynamicSoundGroupCreator sfx {
            get { return _sfx ?? (_sfx = CachingResources.Load<DynamicSoundGroupCreator>(sfxConfigResource.ToResourcePath())); }
        }

        /// <summary>
        /// Drops the cached sequence and art so that the next read reloads them; the cached sound
        /// group creator in _sfx is kept.
        /// </summary>
        public void Dispose() {
            this._data = null;
            this._art = null;
        }
    }

}
