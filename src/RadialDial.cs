/*
 * Turns a needle image to show a value from 0 to 1.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class RadialDial : MonoBehaviour 
{
    private float _range = 0.5f;
    public float value
    {
        get { return _range; }
        set
        {
            _range = value;
            // 0 maps to 90 degrees, 0.5 to 0 and 1 to -90.
            needle.transform.localEulerAngles = new Vector3(0, 0, (_range * 2 - 1) * -90);
        }
    }

    public Image needle;
}
