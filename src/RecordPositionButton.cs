/*
 * When pressed, reports the grid coordinates set by FullScreenGrid through a shared static
 * callback.
 */
using System;
using UnityEngine;

public class RecordPositionButton : MonoBehaviour
{
    public int x;
    public int y;

    public static Action<Vector2> OnPress = (v) => { };

    public void OnPointerDown()
    {
        OnPress(new Vector2(x, y));
    }
}
