/*
 * Holds only a serialized anchorVals vector, zero by default, and adds no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class RectTool : MonoBehaviour
{
    public Vector2 anchorVals = Vector2.zero;
}
