/*
 * Fills the back of a recruitment card from its state. It sets the background, card number, bio
 * and stats, and picks the fun fact and combo by the card's position in its group. Bind first
 * clears the combo row. For each combo move it then adds a move view and a plus sign, and
 * afterwards removes the last plus so the pluses only sit between moves.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.galrarex {
    public class CharacterRecruitmentCardReverseView : UIBehaviour {
        [UnityNotNull] public Image background;
        [UnityNotNull] public Text cardNumber;
        [UnityNotNull] public CharacterStats stats;
        [UnityNotNull] public TextMeshProUGUI bio;
        [UnityNotNull] public TextMeshProUGUI funFact;
        [UnityNotNull] public HorizontalLayoutGroup comboMoveLayout;
        [UnityNotNull] public Text comboNameText;
        
        [UnityNotNull] public GameObject prefabComboPlus;

        [UnityNotNull] public CharacterRecruitmentCardReverseComboMoveView prefabComboMove;

        public string comboTitleFormat = "COMBO: \"{0}\"";
        
        public void Bind(CharacterRecruitmentCardState cardState) {
            ResetView();
            
            int index = cardState.indexInGroup;
            CharacterCardArtConfig cardArt = cardState.GetConfig();
            CharacterConfig config = GameData.Get.GetCharacterConfig(cardState.characterId);
            
            background.sprite = cardArt.recruitReverseBackground;
            cardNumber.text = cardState.uniqueCardNumber.ToString();
            
            bio.text = cardArt.recruitReverseBio;
            // ElementAtOrDefault gives null when indexInGroup is beyond the list, and that null is
            // assigned to the text.
            funFact.text = cardArt.recruitReverseFunFacts.ElementAtOrDefault(cardState.indexInGroup);

            stats.SetStats(config);

            // This holds the most recent plus sign, which is the trailing one after the loop ends.
            GameObject comboPlusTemp = null;

            // The combo uses the same group index. If no combo exists, the row stays empty and
            // comboNameText keeps its earlier text, because ResetView only clears the layout's
            // children.
            CharacterRecruitCardComboConfig combo = cardArt.recruitReverseCombos.ElementAtOrDefault(index);
            if (combo != null) {

                comboNameText.text = string.Format(comboTitleFormat, combo.comboName);

                foreach (var moveData in combo.moves) {
                    GameObject comboMoveInstance = Instantiate(
                        prefabComboMove.gameObject,
                        comboMoveLayout.transform);
                    comboMoveInstance.SetActive(true);
                    var comboMoveView = comboMoveInstance.GetComponent<CharacterRecruitmentCardReverseComboMoveView>();
                    comboMoveView.Bind(moveData);
                    
                    // spawn the plus sign too
                    comboPlusTemp = Instantiate(
                        prefabComboPlus,
                        comboMoveLayout.transform);
                    
                    comboPlusTemp.SetActive(true);
                }
            }

            if (comboPlusTemp != null) {
                // Destroy the plus sign at the end
                comboPlusTemp.SetActive(false);
                // DestroyImmediate removes the plus sign at once instead of at the end of the
                // frame.
                DestroyImmediate(comboPlusTemp);
            }
        }

        private void ResetView() {
            // The children are copied to an array first, because destroying them while iterating
            // the transform would change the list being iterated.
            Transform[] children = comboMoveLayout.transform.Cast<Transform>().ToArray();
            foreach (Transform child in children) {
                child.gameObject.SetActive(false);
                DestroyImmediate(child.gameObject);

            }
        }
    }
}
