/*
 * Fills the back of a move card from its state. It first disposes the previously bound move config
 * and fetches the new one. It then sets the number, character name and portrait, move art,
 * category icon and upper-cased name, and writes five stats, one per line. The held config is
 * disposed again when the view is destroyed.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.galrarex
{
    public class CharacterMoveCardReverseView : UIBehaviour
    {
        [UnityNotNull]
        public Text cardNumber;

        [UnityNotNull]
        public Image framesCircle;

        [UnityNotNull]
        public TextMeshProUGUI characterName;

        [UnityNotNull]
        public Image characterIcon;

        [UnityNotNull]
        public Text statsValues;

        [UnityNotNull]
        public Image moveCategory;
        
        [UnityNotNull]
        public TextMeshProUGUI moveName;

        private CharacterMoveCardConfig boundMoveArt;

        public void Bind(CharacterMoveCardState cardState)
        {
            // Disposes the config from an earlier Bind before it is replaced.
            ReleaseArt();
            boundMoveArt = cardState.GetConfig();
            var characterConfig = GameData.Get.GetCharacterConfig(cardState.characterId);
            cardNumber.text = cardState.uniqueCardNumber.ToString();

            framesCircle.sprite = boundMoveArt.moveReverseFramesCircle;
            characterName.text = characterConfig.name;
            characterIcon.sprite = characterConfig.portraitSprite;
            moveCategory.sprite = GameData.Get.GetFramedIconForMoveCategory(boundMoveArt.moveCategory, false);
            moveName.text = boundMoveArt.moveName.ToUpper();

            // Five lines in fixed order: looping, holds, reversible, dynamicSpeed, hops.
            var builder = new StringBuilder();
            builder.AppendLine(FormatForStats(boundMoveArt.looping));
            builder.AppendLine(FormatForStats(boundMoveArt.holds));
            builder.AppendLine(FormatForStats(boundMoveArt.reversible));
            builder.AppendLine(FormatForStats(boundMoveArt.dynamicSpeed));
            builder.AppendLine(FormatForStats(boundMoveArt.hops));
            statsValues.text = builder.ToString();
        }

        private void ReleaseArt()
        {
            if (null == boundMoveArt)
            {
                return;
            }

            boundMoveArt.Dispose();
        }

        protected override void OnDestroy ()
        {
            ReleaseArt();
            base.OnDestroy();
        }

        #region Utility

        /// <summary>
        /// true shows a check mark and false shows a dash.
        /// </summary>
        private static string FormatForStats(bool value)
        {
            return value ? "√" : "-";
        }

        /// <summary>
        /// Zero or negative values show a dash; for example 3 shows "3" and 0 shows "-".
        /// </summary>
        private static string FormatForStats(int value)
        {
            return value > 0 ? value.ToString() : "-";
        }

        #endregion
    }
}
