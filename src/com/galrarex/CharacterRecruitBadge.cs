/*
 * Fills the recruitment count and maximum labels for a character; either label may be left
 * unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace com.galrarex
{
public class CharacterRecruitBadge : MonoBehaviour
{
    public Text recruitCountLabel;
    public Text recruitMaxLabel;
    public bool hideIfRecruited = true;
    
    public void Bind( CharacterId characterId )
    {
        var count = GameState.Get.GetRecruitmentProgress( characterId );
        var max = GameData.Get.CharacterRecruitmentSteps;
        
		if( recruitCountLabel )
	        recruitCountLabel.text = count.ToString();

		if( recruitMaxLabel )
			recruitMaxLabel.text = max.ToString();

        // For example, count 3 with max 3 deactivates the badge. Nothing here re-enables it, so
        // the caller must activate it before binding another character.
        if( hideIfRecruited && count >= max )
            gameObject.SetActive( false );
    }
}
}
