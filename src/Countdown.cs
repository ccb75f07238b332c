/*
 * Runs a numeric countdown as a coroutine. Two text objects alternate by parity, so each new
 * number appears on the object the previous number did not use. With num 3 and duration 1, "3"
 * shows from 0 to 0.75 s, "2" from 0.75 to 1.75 s, and "1" from 1.75 to 3 s, and then every
 * counter hides.
 */
using System;
using System.Collections;
using com.galrarex;
using com.galrarex.fx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Countdown : MonoBehaviour {

    public Text countdownNumber;
    public TextMeshProUGUI[] counterObjs;

    public static Action<int, float> OnCountdownStarted = (num, duration) => {};
    
    private void Awake() {
        countdownNumber.gameObject.SetActive(false);

        for (int i = 0; i < counterObjs.Length; i++) {
            counterObjs[i].gameObject.SetActive(false);
        }
    }

    public IEnumerator CountdownRoutine(int num, float duration) {
        OnCountdownStarted(num, duration);
        
        // Needs at least two counters, each with an FxSlapDown; num 3 starts on counterObjs[1].
        counterObjs[num % 2].text = num.ToString();
        counterObjs[num % 2].GetComponent<FxSlapDown>().duration = 0.5f;
        counterObjs[num % 2].gameObject.SetActive(true);

        num--;
        
        while (num > 0) {
            yield return new WaitForSeconds(duration * 0.75f);
            counterObjs[(num + 1) % 2].gameObject.SetActive(false);
            counterObjs[num % 2].text = num.ToString();
            
            if (!counterObjs[num % 2].gameObject.activeSelf) {
                counterObjs[num % 2].gameObject.SetActive(true);
            } else {
                // A counter that is already active is not re-enabled, so its slap effect is run
                // directly over half the duration.
                counterObjs[num % 2].GetComponent<FxSlapDown>().Run(duration * 0.5f);
            }

            yield return new WaitForSeconds(duration * 0.25f);
            
            num--;
        }

        yield return new WaitForSeconds(duration);
        for (int i = 0; i < counterObjs.Length; i++) {
            counterObjs[i].gameObject.SetActive(false);
        }
    }
}
