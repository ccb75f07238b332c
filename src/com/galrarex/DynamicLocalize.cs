/*
 * Logs the static Localize translation and callback-term values whenever a main translation is
 * set. It changes nothing.
 */
using UnityEngine;
using I2.Loc;

namespace com.galrarex {
public class DynamicLocalize : MonoBehaviour {
    public void OnModifyLocalization() {
        if ( string.IsNullOrEmpty(Localize.MainTranslation) ) { return; }

        Debug.Log("LOC "+Localize.MainTranslation);
        Debug.Log("LOC "+Localize.SecondaryTranslation);
        Debug.Log("LOC "+Localize.CallBackTerm);
        Debug.Log("LOC "+Localize.CallBackSecondaryTerm);
    }

}
}
