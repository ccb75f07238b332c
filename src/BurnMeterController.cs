/*
 * Builds a row of indicator copies from a prefab and lights the first several by turning on each
 * copy's first child. The copies reappear one after another whenever the meter is enabled, and
 * Reset switches their lights off on a staggered timer.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class BurnMeterController : MonoBehaviour
{

    public GameObject burnIndicatorPrefab;
    public int size = 5;
    private int currentValue;

    List<GameObject> burnIndicators = new List<GameObject>();
    // Use this for initialization

    void Awake()
    {
        if (burnIndicatorPrefab == null)
            return;

        // The prefab is deactivated before cloning, so every copy starts inactive until OnEnable
        // reveals it.
        burnIndicatorPrefab.gameObject.SetActive(false);

        for (int i = 0; i < size; ++i)
        {
            GameObject go = GameObject.Instantiate(burnIndicatorPrefab);
            go.transform.SetParent(this.transform, false);


            // start with this off
            go.transform.GetChild(0).gameObject.SetActive(false);

            burnIndicators.Add(go);
        }
    }

    private void OnEnable()
    {
        if (burnIndicators.Count == 0)
            return;
        for (int i = 0; i < size; ++i)
        {
            burnIndicators[i].SetActive(false);
            int ind = i;
            // Each index appears after 0.1 s plus 0.05 s per position, so with five indicators the
            // last appears at 0.3 s.
            Waiters.Wait(0.1f + 0.05f * ind).Then(delegate () {
                burnIndicators[ind].SetActive(true);
            });
        }
    }

    public void SetValue(int v) {
        // Values above size are ignored. Lower values light indicators 0 to v−1 and leave any
        // higher ones as they were.
        if (v > size)
            return;
        currentValue = v;
        for (int i = 0; i < currentValue; ++i)
        {
            burnIndicators[i].transform.GetChild(0).gameObject.SetActive(true);
        }
    }

    public void Reset() {
        if (burnIndicators.Count == 0)
            return;

        currentValue = 0;
        // The delay depends on the index, not the loop order, so index 0 goes dark first, at 0.1
        // s.
        for (int i = size - 1; i >= 0; --i)
        {
            int ind = i;
            Waiters.Wait(0.1f + 0.05f * ind).Then(delegate () {
                burnIndicators[ind].transform.GetChild(0).gameObject.SetActive(false);
            });

        }
    }

}
