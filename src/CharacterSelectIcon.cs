/*
 * Holds inspector references for one character-select entry's id, icon, texts and lock icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectIcon : MonoBehaviour {
    public com.galrarex.CharacterId charId;
    public Image icon;
    public Text level;
    public Image lockIcon;
    public Text charName;
}
