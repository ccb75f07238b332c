/*
 * Places an Image found among this Text's children to the left or right of the text, and shifts
 * the text so the pair stays aligned under the text's own alignment. Unity's layout system calls
 * SetLayoutHorizontal to do the placement, and the vertical pass does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlignImageWithText : MonoBehaviour, ILayoutSelfController, ILayoutGroup {

    public enum AlignMode {
        LEFT,
        RIGHT
    }

    public AlignMode align;
    public float spacing = 0;

    #region ILayoutSelfController implementation

    public void SetLayoutHorizontal() {
        // Inactive children are searched too, but an inactive image counts as absent, and the text
        // is then returned to zero offset.
        Image img = this.GetComponentInChildren<Image>(true);
        Text txt = this.GetComponent<Text>();

        if (img == null || img.IsActive() == false) {
            txt.rectTransform.anchoredPosition = Vector2.zero;
            return;
        }
        //Do the alinment

        Vector2 v = txt.rectTransform.anchoredPosition;
        // For centred text, the text moves half of (image width plus spacing) away from the image
        // side. The image sits half the text's preferred width, plus half its own width, plus
        // spacing out. LEFT with image 20, spacing 4 and preferred width 100 gives text x = 12 and
        // image x = -(50 + 10 + 4) = -64.
        if (txt.alignment == TextAnchor.UpperCenter || txt.alignment == TextAnchor.MiddleCenter || txt.alignment == TextAnchor.LowerCenter)
        {
            float x = ((img.rectTransform.sizeDelta.x + spacing)/2.0f);
            txt.rectTransform.anchoredPosition = align == AlignMode.LEFT 
                ? new Vector2(x,0) 
                : new Vector2(-x,0);

            float z = LayoutUtility.GetPreferredWidth(txt.rectTransform) / 2.0f + img.rectTransform.sizeDelta.x / 2.0f + spacing;
            if(align == AlignMode.LEFT) z*= -1;
            img.rectTransform.anchoredPosition = new Vector2(z, v.y);
            
        }
        else if (align == AlignMode.LEFT)
        {
            // The image takes the text's y from before this pass. With the same numbers, the image
            // goes to -(100 + 10 + 4) = -114. Left-aligned text is then pushed right by 24, and
            // other text alignments stay where they are.
            img.rectTransform.anchoredPosition = 
                new Vector2(-LayoutUtility.GetPreferredWidth(txt.rectTransform) - img.rectTransform.sizeDelta.x / 2.0f - spacing, v.y);
            if (txt.alignment == TextAnchor.UpperLeft || txt.alignment == TextAnchor.MiddleLeft || txt.alignment == TextAnchor.LowerLeft)
            {
                txt.rectTransform.anchoredPosition = new Vector2(img.rectTransform.sizeDelta.x+spacing, 0) ;    
            }
        }
        else if (align == AlignMode.RIGHT)
        {
            // Mirror of the LEFT case: with the same numbers the image goes to +114, and
            // right-aligned text moves left by image width plus spacing.
            img.rectTransform.anchoredPosition =
                new Vector2(LayoutUtility.GetPreferredWidth(txt.rectTransform) + img.rectTransform.sizeDelta.x / 2.0f + spacing, v.y);
            if (txt.alignment == TextAnchor.UpperRight || txt.alignment == TextAnchor.MiddleRight || txt.alignment == TextAnchor.LowerRight)
            {
                txt.rectTransform.anchoredPosition = new Vector2(-img.rectTransform.sizeDelta.x-spacing, 0);
            }

        }
    }

    public void SetLayoutVertical() {

    }
    #endregion
}
