/*
 * Shows one move of a recruitment card's combo: the move's category colour, darkened by
 * colorDarkenAmount, tints both the border and the colour block, and the upper-cased move name is
 * shown with its sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    public class CharacterRecruitmentCardReverseComboMoveView : MonoBehaviour
    {
        [UnityNotNull]
        public UnityEngine.UI.ProceduralImage.ProceduralImage border;
        
        [UnityNotNull]
        public Image colorBlock;
        
        [UnityNotNull]
        public Text moveNameText;
        
        [UnityNotNull]
        public Image moveImage;

        public float colorDarkenAmount = 0.33f;

        public void Bind(CharacterRecruitCardComboConfig.MoveData moveData)
        {
            var colorAccent = GameData.Get.GetColorForMoveCategory(moveData.moveCategory);
            colorAccent = colorAccent.Darken(colorDarkenAmount);
            border.color = colorBlock.color = colorAccent;
            
            moveNameText.text = moveData.moveName.ToUpper();
            moveImage.sprite = moveData.moveSprite;
        }
    }
}
