/*
 * Replaces the "{VERSION}" token in the text with Util.GetVersionString() when localization is
 * applied. prependText and appendText are not read here.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using com.galrarex;

public class SetVersionText : MonoBehaviour
{
    public string prependText;
    public string appendText;
	
    void Start()
    {

    }

    public void OnLocalization()
    {
        var value = Localize.MainTranslation;

        // An empty or null translation is left untouched.
        if (string.IsNullOrEmpty(value))
        {
            return;            
        }

        value = value.Replace("{VERSION}", Util.GetVersionString());

        Localize.MainTranslation = value;
    }
}
