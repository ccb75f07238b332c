/*
 * On Awake, records the RectTransform's starting size and picks a scale from scaleList for the
 * height reported by Util.CheckPhoneSize. It then sets sizeDelta to that size times the scale.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;

public class CustomScreenSizeScale : MonoBehaviour{

    public bool scalingEnabled = true;

    public List<ScreenSizeScale> scaleList = new List<ScreenSizeScale>();
    
    Vector2 baseSize = Vector2.zero;

	void Awake () {
		if(scalingEnabled)
        {
            // The base size must be read before SetIconSize overwrites sizeDelta.
            GetBaseSize();
            var height = Util.CheckPhoneSize();
            SetIconSize(GetScaleData(height).scale);
        }
	}

    private void GetBaseSize()
    {
        var myRect = gameObject.GetComponent<RectTransform>();
        Vector2 size = new Vector2(myRect.rect.width, myRect.rect.height);
        baseSize = size;
    }

    private void SetIconSize(float n)
    {
        var newSize = n * baseSize;

        var rect = gameObject.GetComponent<RectTransform>();
        if(rect != null)
        {
            rect.sizeDelta = newSize;
        }
    }

    /// <summary>
    /// Bands run from minHeight exclusive to maxHeight inclusive, and a later matching entry wins.
    /// With no match, a default with scale 1 keeps the size. Example: height 5 in a (4.5, 5.5] band
    /// with scale 1.2 turns 100x50 into 120x60.
    /// </summary>
    ScreenSizeScale GetScaleData(float inputHeight)
    {
        ScreenSizeScale scalingInfo = new ScreenSizeScale();
        foreach(var scaleInfo in scaleList)
        {
            if(scaleInfo.minHeight < inputHeight && inputHeight <= scaleInfo.maxHeight)
            {
                 scalingInfo = scaleInfo;
            }
        }

        return scalingInfo;
    }

    [System.Serializable]
    public class ScreenSizeScale
    {
        public float minHeight;
        public float maxHeight;
        public float scale = 1f;
    }
}
