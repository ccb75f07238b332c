/*
 * Counts down from the seconds given to StartClock and shows the remainder with format 00.00, so
 * 7.5 becomes 07.50. When the count reaches zero it clamps, stops and raises OnTimesUp once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CountdownClock : MonoBehaviour {
    public event Action OnTimesUp = () => { };

    public Text clock;

    float step = 0.001f;
    float startTime = -1f;
    bool start;
    float lastStep;

    private void Awake() {
        clock.gameObject.SetActive(false);
    }

	public void StartClock(float seconds) {
        clock.gameObject.SetActive(true);
        startTime = seconds;
        start = true;
    }

    private void FixedUpdate() {
        if (start) {
            if (startTime > 0f) {
                // Inside FixedUpdate, Time.deltaTime is the fixed step, so the count follows
                // physics ticks.
                startTime -= Time.deltaTime;
            } else {
                startTime = 0f;
                start = false;
                OnTimesUp.Invoke();
            }
        }
    }

    private void Update() {
        if (start && Time.time + step > lastStep) {
            lastStep = Time.time;
            clock.text = startTime.ToString("00.00");
        }
    }
}
