/*
 * The front of a recruitment card. CreateInstanceFor clones this object under a parent, names the
 * clone after the character and binds it. Bind chooses an unlocked or locked face and a silhouette
 * by indexInGroup, and tints the silhouette white or half-transparent black. It then pins the
 * silhouette to a corner derived from the same index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex {
    public class CharacterRecruitmentCardView : BaseCardView {
        [UnityNotNull] public Image recruitBg;
        [UnityNotNull] public Image recruitCharacterSprite;
        [UnityNotNull] public Text recruitCharacterLabel;

        public CharacterRecruitmentCardState Model {
            // This casts the shared base model, so a non-recruitment state stored there throws
            // InvalidCastException.
            get { return (CharacterRecruitmentCardState)baseModel; }
            protected set { baseModel = value; }
        }

        public GameObject CreateInstanceFor(CharacterRecruitmentCardState card, Transform parent = null) {
            // The clone is made from this view's own object. Passing false keeps its local layout
            // values under the new parent.
            var instance = Instantiate(
                gameObject,
                parent,
                false);
            instance.name = string.Format("{0} {1}", name, card.characterId);
            instance.SetActive(true);

            // Set properties on scripting component
            var script = instance.GetComponent<CharacterRecruitmentCardView>();
            script.Bind(card);

            return instance;
        }

        public void Bind(CharacterRecruitmentCardState card) {
            Model = card;

            var characterConfig = GameData.Get.GetCharacterConfig(Model.characterId);
            var artConfig = characterConfig.art;
            var siteArtConfig = GameData.Get.commonCardArtConfig;

            recruitCharacterLabel.text = characterConfig.name.ToUpper();
            // The name label is shown only while the card is still locked.
            recruitCharacterLabel.gameObject.SetActive(!Model.awarded);
            try {
                // Sibling order sets the UI draw order. An awarded card's background moves behind
                // the silhouette, while a locked card's background moves in front of it.
                if (Model.awarded) {
                    recruitBg.sprite = siteArtConfig.recruitUnlockedFaces[Model.indexInGroup];
                    recruitBg.rectTransform.SetAsFirstSibling();
                    recruitCharacterSprite.sprite = artConfig.recruitFaceSilhouettes[Model.indexInGroup];
                    recruitCharacterSprite.color = Color.white;
                }
                else {
                    recruitBg.sprite = siteArtConfig.recruitLockedFaces[Model.indexInGroup];
                    recruitBg.rectTransform.SetAsLastSibling();
                    recruitCharacterSprite.sprite = artConfig.recruitFaceSilhouettes[Model.indexInGroup];
                    recruitCharacterSprite.color = new Color(0, 0, 0, 0.5f);
                    lockedSelectionBackground.color = lockedUnfocusedBackgroundColor;
                }
                
                var texturePackerFitter = recruitCharacterSprite.GetComponent<TexturePackerFitter>();
                texturePackerFitter.usePivot = false;

                // I set the pivot of the RectTransform on the enormous face sprite so it can be dual-anchored but have pivot independent to each direction.
                float trX = Model.indexInGroup % 4 > 1 ? 0 : 1;
                // The corner comes from indexInGroup: 0 gives (1,0), 1 gives (1,1), 2 gives (0,0)
                // and 3 gives (0,1). Index 4 and above repeat the pattern. The same value serves
                // as pivot and both anchors, so the sprite sticks to that corner.
                float trY = Model.indexInGroup % 2 == 0 ? 0 : 1;
                var newAnchor = new Vector2(trX, trY);
                recruitCharacterSprite.rectTransform.pivot = newAnchor;
                recruitCharacterSprite.rectTransform.anchorMin = newAnchor;
                recruitCharacterSprite.rectTransform.anchorMax = newAnchor;
                recruitCharacterSprite.SetLayoutDirty();
            }
            catch (System.ArgumentOutOfRangeException) {
                // If the art lists throw ArgumentOutOfRangeException for this index, the rest of
                // Bind is skipped. The object's name gets a prefix that marks the art as missing.
                gameObject.name = "![ART MISSING] " + gameObject.name;
            }
        }
    }
}
