/*
 * Holds the fill image, container and tint image that BuskingBar drives for one medal.
 */
using UnityEngine;
using UnityEngine.UI;

public class MedalDisplayItem : MonoBehaviour
{
    public Image progressDisplay;
    public GameObject medalContainer;
    public Image medalImage;
}
