/*
 * Lets the UI layout system size and pivot an Image from its sprite. Both layout callbacks run the
 * same Fit, which also runs in the editor. The static Fit overloads can be called directly on a
 * GameObject or an Image.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class TexturePackerFitter : MonoBehaviour, ILayoutSelfController
{

    public bool usePivot = true;
    public bool maintainNativeSize = true;

    public void SetLayoutHorizontal()
    {
        DoLayout();
    }

    public void SetLayoutVertical()
    {
        DoLayout();
    }

    public void DoLayout()
    {
        Fit(this.gameObject, maintainNativeSize, usePivot);
    }

    public static void Fit(GameObject go, bool maintainNativeSize = true, bool usePivot = true)
    {
        var img = go.GetComponent<Image>();
        if (img == null)
        {
            Debug.LogWarning("TexturePackerFitter requires Image component");
            return;
        }

        Fit(img, maintainNativeSize, usePivot);
    }

    public static void Fit(Image img, bool maintainNativeSize = true, bool usePivot = true)
    {
        var spr = img.sprite;

        if (spr == null)
        {
            Debug.LogWarning("TexturePackerFitter requires Image's Sprite to be set");
            return;
        }

        if (maintainNativeSize)
        {
            // The rect takes the sprite's pixel size, e.g. 64x32.
            img.rectTransform.sizeDelta = spr.rect.size;
        }

        if (usePivot)
        {
            // The pixel pivot is normalized by the sprite size. For example, a pivot of (32, 8) on
            // a 64x32 sprite becomes (0.5, 0.25).
            img.rectTransform.pivot = new Vector2(spr.pivot.x / spr.rect.size.x, spr.pivot.y / spr.rect.size.y);
        }
    }
}
