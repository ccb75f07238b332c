/*
 * Builds the face of a move card. The template clones itself under a grid page, then the clone
 * keeps only its locked or unlocked element group and fills it from the card state and its config.
 * Unlocked faces get the name, number, background, category icon and category colour, while locked
 * faces show a silhouette. The character label is filled and coloured in both cases.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    public class CharacterMoveCardView : BaseCardView
    {
        #region dynamic regions

        [UnityNotNull]
        public Image lockedBg;

        [UnityNotNull]
        public Image moveBg;

        [UnityNotNull]
        public Text moveLabel;

        [UnityNotNull]
        public Text moveCharacterLabel;

        [UnityNotNull]
        public Text moveNumberLabel;

        [UnityNotNull]
        public Image moveCharacterSprite;

        [UnityNotNull]
        public Image categoryIcon;

        public GameObject lockedGroup;
        public GameObject unlockedGroup;

        public CharacterMoveCardState Model
        {
            // Casts the shared base model, so it only works when baseModel holds a
            // CharacterMoveCardState, as Bind sets it.
            get { return (CharacterMoveCardState) baseModel; }
            protected set { baseModel = value; }
        }

        #endregion

        #region view instantiation

        public GameObject CreateInstanceFor(CharacterMoveCardState card, Transform parent = null)
        {
            // Clones this template's object, so the template itself stays untouched and can remain
            // inactive; the clone is activated before binding.
            var go = Instantiate<GameObject>(gameObject, parent, false);
            go.name = string.Format("{0} {1}", name, card.characterId.ToString());
            go.SetActive(true);

            var view = go.GetComponent<CharacterMoveCardView>();
            view.Bind(card);
            view.Build();

            return go;
        }

        #endregion

        #region initialization

        public void Bind(CharacterMoveCardState card)
        {
            Model = card;

            //activate the right element group
            var appropriateCardGroup = (Model.awarded) ? unlockedGroup : lockedGroup;
            // The unused group is destroyed rather than hidden, so each instance carries only the
            // group matching its awarded state at creation.
            var otherCardGroup = (!Model.awarded) ? unlockedGroup : lockedGroup;
            appropriateCardGroup.SetActive(true);
            Destroy(otherCardGroup);
        }

        /// <summary>
        /// Bind must run first, because this reads Model and writes into children of the group Bind
        /// kept.
        /// </summary>
        private void Build()
        {
            var isUnlocked = Model.awarded;
            var moveConfig = Model.GetConfig();
            var characterConfig = GameData.Get.GetCharacterConfig(Model.characterId);

            //let's lookup some useful things
            var progressColorAccent = GameData.Get.GetColorForMoveCategory(moveConfig.moveCategory);

            // For unlocked cards the character label is moved under the unlocked group and placed
            // after its other children, which changes its draw order.
            if (isUnlocked)
            {
                moveLabel.color = progressColorAccent;
                moveLabel.text = moveConfig.moveName.ToUpper();
                moveBg.sprite = moveConfig.moveFaceBackground;

                moveNumberLabel.text = Model.uniqueCardNumber.ToString();
                moveNumberLabel.color = progressColorAccent;

                categoryIcon.sprite = GameData.Get.GetFramedIconForMoveCategory(moveConfig.moveCategory, true);

                //make the character name a favored child of the unlocked group, so it will render atop the silhouette
                moveCharacterLabel.transform.SetParent(unlockedGroup.transform, false);
            }
            else
            {
                moveCharacterSprite.sprite = moveConfig.moveFaceSilhouette;
            }

            moveCharacterLabel.text = characterConfig.name;
            // Dark grey text on awarded faces and white on locked ones.
            moveCharacterLabel.color = (Model.awarded ? new Color(0.2f, 0.2f, 0.2f) : Color.white);
        }
        #endregion
    }
}
