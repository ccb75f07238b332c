/*
 * Defines the saved card state for each character: recruitment, move and combo cards share a
 * character id, a slot index and an awarded flag. Static CreateAll factories build the full
 * unawarded set from GameData. GetConfig methods map a state back to its art data through the
 * character id and slot index. BreakdeckCardOrdering sorts a mixed deck by character, then card
 * kind, then slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.galrarex {
    [Serializable]
    public abstract class BaseCharacterCardState {
        public Int32 uniqueCardNumber;
        public CharacterId characterId;
        public Int32 indexInGroup;
        public Boolean awarded;

        public void Award() {
            this.awarded = true;
        }

        public override String ToString() {
            // An awarded move card prints as "[ CharacterMoveCardState NOOGIE #2 ]"; a locked one
            // wraps the same text in "[= locked = " and "=]".
            return $"{(awarded ? "[" : "[= locked = ")} {this.GetType().Name} {characterId} #{indexInGroup} {(awarded ? "]" : "=]")}";
        }
    }

    [Serializable]
    public class CharacterRecruitmentCardState : BaseCharacterCardState {
        /// <summary>
        /// Yields RECRUIT_CARDS_TOTAL states per character, with indices 0 to 3; uniqueCardNumber
        /// is left at 0.
        /// </summary>
        public static IEnumerable<CharacterRecruitmentCardState> CreateAll() {
            foreach (var cid in GameData.Get.AllCharacterIds()) {
                for (var i = 0; i < CharacterCardArtConfig.RECRUIT_CARDS_TOTAL; i++) {
                    yield return new CharacterRecruitmentCardState {
                        characterId = cid,
                        indexInGroup = i,
                        awarded = false
                    };
                }
            }
        }

        public CharacterCardArtConfig GetConfig() {
            return GameData.Get.GetCharacterConfig(characterId).art;
        }
    }

    [Serializable]
    public class CharacterMoveCardState : BaseCharacterCardState {
        public String sequenceId {
            get;
            private set;
        }

        public CharacterMoveCardConfig GetConfig() {
            // indexInGroup indexes moveCards directly, so it must be below that list's Count.
            return GameData.Get.GetCharacterConfig(characterId).art.moveCards[indexInGroup];
        }
        
        public static IEnumerable<CharacterMoveCardState> CreateAll() {
            // Reads art for every entry in characterConfig, which loads each character's art asset
            // if it is not cached yet.
            return GameData.Get.characterConfig.Select(cc => cc.art).SelectMany(CreateFor);
        }

        public static IEnumerable<CharacterMoveCardState> CreateFor(CharacterCardArtConfig config) {
            for (var i = 0; i < config.moveCards.Count; i++) {
                var cardConfig = config.moveCards[i];
                yield return new CharacterMoveCardState {
                    sequenceId = cardConfig.sequenceId,
                    characterId = config.characterId,
                    indexInGroup = i,
                    awarded = false
                };
            }
        }
    }

    [Serializable]
    [Obsolete]
    public class CharacterComboCardState : BaseCharacterCardState {
        public static IEnumerable<CharacterComboCardState> CreateAll() {
            foreach (var cid in GameData.Get.AllCharacterIds()) {
                // COMBO_CARDS_TOTAL is 0, so this loop yields nothing.
                for (var i = 0; i < CharacterCardArtConfig.COMBO_CARDS_TOTAL; i++) {
                    yield return new CharacterComboCardState {
                        characterId = cid,
                        indexInGroup = i,
                        awarded = false
                    };
                }
            }
        }
    }

    class BreakdeckCardOrdering : IComparer<BaseCharacterCardState> {
        private static readonly Type[] CARD_TYPE_ORDERING = {
            typeof(CharacterRecruitmentCardState),
            typeof(CharacterMoveCardState),
            typeof(CharacterComboCardState),
        };
        
        public Int32 Compare(BaseCharacterCardState x, BaseCharacterCardState y) {
            if (x == null || y == null) {
                throw new ArgumentNullException();
            }

            // Equals is not overridden in these classes, so this returns early only for the same
            // instance.
            if (x.Equals(y)) {
                return 0;
            }
            
            if (x.characterId != y.characterId) {
                return x.characterId.CompareTo(y.characterId);
            }
            
            // Card kinds follow CARD_TYPE_ORDERING. For NOOGIE, recruit #3 sorts before move #0
            // because kind is compared before index. A type missing from the array gets index -1
            // and sorts first.
            if (x.GetType() != y.GetType()) {
                var xi = System.Array.IndexOf(CARD_TYPE_ORDERING, x.GetType());
                var yi = System.Array.IndexOf(CARD_TYPE_ORDERING, y.GetType());
                return xi.CompareTo(yi);
            }

            return x.indexInGroup.CompareTo(y.indexInGroup);
        }
    }
}
