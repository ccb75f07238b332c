/*
 * Highlights a card as focus moves onto or off it. Before a new highlight, any earlier tween is
 * finished. A card that is not awarded and has a locked background only gets that background
 * tinted. Any other card takes the shared shadow image under itself and slides its second child by
 * a small DOTween move.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
public class BaseCardView : MonoBehaviour 
{
    public Image lockedSelectionBackground;

    public Color lockedFocusedBackgroundColor = new Color(0, 0, 0, 0.5f);
    public Color lockedUnfocusedBackgroundColor = new Color(0, 0, 0, 0.2f);

    public BaseCharacterCardState baseModel { get; protected set; }

    private Tweener tween;

    public void Highlight(bool isFocused, Image sharedCardShadow)
    {
        if (tween != null)
        {
            // Passing true completes the old tween, so the child jumps to its end position before
            // a new move starts from there.
            tween.Kill(true);
        }

        if (!baseModel.awarded && lockedSelectionBackground != null)
        {
            lockedSelectionBackground.color = isFocused ? lockedFocusedBackgroundColor : lockedUnfocusedBackgroundColor;
        }
        else
        {
            sharedCardShadow.gameObject.SetActive(true);
            sharedCardShadow.rectTransform.SetParent(transform, false);
            sharedCardShadow.rectTransform.ExpandToFill();
            // As first sibling the shadow is drawn behind the card's other children.
            sharedCardShadow.transform.SetAsFirstSibling();

            // Focused moves child 1 to (5, 8, 0) in 0.25s; unfocused multiplies by 0 and returns
            // it to the origin in 0.1s. The card needs at least two children.
            tween = transform.GetChild(1).DOLocalMove(new Vector3(5, 8, 0) * (isFocused ? 1 : 0), isFocused ? 0.25f : 0.1f);
        }
    }
}
}
