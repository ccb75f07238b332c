/*
 * Shows a child named after the current language code and hides baseFormat. If no such child
 * exists, it shows baseFormat and deactivates the other children.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class LocalizationException : MonoBehaviour
{   
    public GameObject baseFormat;

    private void OnEnable() {
        string lang = LocalizationManager.CurrentLanguageCode;
        // Transform.Find looks up a direct child by name, for example a child named "ja" when the
        // language code is "ja".
        Transform transform = this.transform.Find(lang);
        if(transform) {
            transform.gameObject.SetActive(true);
            baseFormat.SetActive(false);
        } else {
            // This branch runs only when baseFormat is inactive. If baseFormat is already active,
            // the other children are left untouched.
            if(!baseFormat.activeSelf) {
                foreach(Transform t in this.transform) {
                    t.gameObject.SetActive(false);
                    baseFormat.SetActive(true);
                }
            }
        }
    }
}
