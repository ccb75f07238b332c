/*
 * Mirrors a row of UI toggles as an integer bitmask in flag, in the order Awake finds them in
 * toggleGroup's hierarchy, with the first toggle as the highest bit. A click on any toggle
 * rebuilds flag from every toggle, and SetFlag pushes a mask back onto them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ButtonPatternToggleView : MonoBehaviour {
    public GameObject toggleGroup;
    public int flag;

    List<Toggle> toggles;

    private void Awake() {
        toggles = new List<Toggle>(toggleGroup.GetComponentsInChildren<Toggle>());
    }

    private void Start() {
        for (int i = 0; i < toggles.Count; i++) {
            toggles[i].onValueChanged.AddListener(OnValueChanged);
        }
    }

    /// <summary>
    /// b is ignored and every toggle is rescanned; with three toggles and the first and last on,
    /// bits 4 and 1 give flag 5.
    /// </summary>
    private void OnValueChanged(bool b) {
        int c = 0;
        for (int i = 0; i < toggles.Count; i++) {
            int index = toggles.Count - i - 1;
            if (toggles[i].isOn) {
                c |= 1 << index;
            }
        }
        flag = c;
    }

    /// <summary>
    /// Sets each toggle on or off to match its bit in num; flag
    /// takes num as given.
    /// </summary>
    public void SetFlag(int num) {
        for (int i = 0; i < toggles.Count; i++) {
            int index = toggles.Count - i - 1;
            toggles[i].isOn = (num & (1 << index)) != 0;
        }
        // Each isOn change fires the listeners added in Start, which recompute flag during the
        // loop; this assignment then replaces that result.
        flag = num;
    }
}
