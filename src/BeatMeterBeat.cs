/*
 * Shows or hides one beat marker by switching its GameObject's active state.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeatMeterBeat : MonoBehaviour {
    public Image Fill;

    public void On() {
        gameObject.SetActive(true);
    }

    public void Off() {
        gameObject.SetActive(false);
    }
}
