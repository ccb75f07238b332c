/*
 * Swaps an Image's sprite to an alternate or tints it, using the Image that Awake finds on the
 * same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlIconAnim : MonoBehaviour {
    public Sprite alternate;

    private Image image;

    private void Awake() {
        image = gameObject.GetComponent<Image>();
    }

    public void UseAlternate() {
        try {
            image.sprite = alternate;
        } catch (System.Exception) {
        }
    }

    public void SetColor(Color color) {
        image.color = color;
    }
}
