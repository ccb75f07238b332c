/*
 * On Awake, sets the square cell size of this object's GridLayoutGroup from banded height values
 * returned by Util.CheckPhoneSize.
 */
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;

public class GridLayoutResolution : MonoBehaviour {

    
	void Awake () {
        var height = Util.CheckPhoneSize();
        // Bands are checked in rising order, so the first bound that the height does not exceed
        // picks the size.
        if(height <= 3f)
        {
            SetIconSize(30);
        }
        else if(height <= 3.5f)
        {
            SetIconSize(40);
        }
        else if(height <= 4.5f)
        {
            SetIconSize(55);
        }
        else if(height <= 5.5f)
        {
            SetIconSize(50);
        }
        else if(height > 5.5f)
        {
            SetIconSize(65);
        }
        
        // This runs after the chain, so heights above 6.5 (e.g. 7) first get 65 and then end at
        // 100.
        if(height > 6.5f)
            SetIconSize(100);
	}

    private void SetIconSize(float n)
    {
        var newSize = new Vector2(n, n);

        var grid = gameObject.GetComponent<GridLayoutGroup>();
        if(grid != null)
        {
            grid.cellSize = newSize;
        }
    }
}
