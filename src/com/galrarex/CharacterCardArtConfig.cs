/*
 * Per-character card art asset holding move card configs and recruit card art and combos. Its text
 * properties fetch localized strings on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;

namespace com.galrarex {

    [Serializable]
    public class CharacterCardArtConfig : ScriptableObject {
        public const Int32 MOVE_CARD_COUNT = 16;
        public const Int32 RECRUIT_CARDS_TOTAL = 4;
        public const Int32 COMBO_CARDS_TOTAL = 0;
        
        public CharacterId characterId;
        public List<CharacterMoveCardConfig> moveCards;
        public List<Sprite> recruitFaceSilhouettes;
        public Sprite recruitReverseBackground;
        public List<CharacterRecruitCardComboConfig> recruitReverseCombos;

        public String recruitReverseBio {
            get { return GetCardString("BIO"); }
        }

        public String recruitReversePronunciation {
            get { return GetCardString("PRONUNCIATION"); }
        }

        public List<String> recruitReverseFunFacts {
            get {
                // Yields RECRUIT_CARDS_TOTAL strings, one for each fact number formatted to two
                // digits, so with 4 the suffixes run from FACT_01 to FACT_04.
                return Enumerable.Range(1, RECRUIT_CARDS_TOTAL)
                    .Select(i => GetCardString($"FACT_{i:00}"))
                    .ToList();
            }
        }

        private String GetCardString(String suffix) {
            // The whole key is upper-cased, prefix included: for characterId NOOGIE and suffix BIO
            // it looks up CARDS/NOOGIE_BIO.
            return LocalizationManager.GetTranslation($"Cards/{this.characterId}_{suffix}".ToUpper(), true, 0, true, false, null, null);
        }
    }

    /// <summary>
    /// A named combo and the moves shown for it on the back of a recruit card.
    /// </summary>
    [Serializable]
    public class CharacterRecruitCardComboConfig {
        public String comboName;
        public List<MoveData> moves;

        [Serializable]
        public struct MoveData {
            public String moveName;
            public String sequenceId;
            public MoveCategory moveCategory;
            public Sprite moveSprite;
        }
    }
}
