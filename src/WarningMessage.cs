/*
 * Hides its own object waitTime seconds after each enable, using a TextMeshPro label. OnDisable
 * cancels the pending hide, so no countdown carries over to the next showing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WarningMessage : MonoBehaviour
{
    public TextMeshProUGUI message;
    public float waitTime = 3f;
    void OnEnable()
    {
        StartCoroutine(WaitAndHide(waitTime));
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator WaitAndHide(float time)
    {
        yield return new WaitForSeconds(time);
        gameObject.SetActive(false);
    }
}
