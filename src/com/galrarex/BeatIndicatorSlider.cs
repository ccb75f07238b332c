/*
 * Swings a Slider back and forth over each measure, restarting the motion on every metronome
 * measure, and marks a tap at the handle's position with a one-second fade.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;

namespace com.galrarex
{

    public class BeatIndicatorSlider : BeatIndicator
    {

        Slider beatIndicator;
        Character character;
        Coroutine beatCoroutine;

        public Image tapIndicator;

        // Use this for initialization
        public override void Start()
        {
            beatIndicator = this.gameObject.GetComponent<Slider>();
        }

        protected override void OnMeasure(Metronome metronome)
        {
            // StartCoroutine cannot run on an inactive object, hence the check. A swing still
            // running is stopped first, so only one drives the slider.
            if (gameObject.activeSelf)
            {
                if (beatCoroutine != null)
                {
                    StopCoroutine(beatCoroutine);
                }
                beatCoroutine = StartCoroutine(BeatSliderCoroutine(metronome));
            }
        }

        IEnumerator BeatSliderCoroutine(Metronome metronome)
        {
            var startTime = Time.time;
            // At 120 BPM a beat lasts 0.5 s, so the swing runs 2 s. cos(beats·π) gives 1 on even
            // beats and −1 on odd ones, clamped by the slider's range.
            var beatDuration = 60f / metronome.BPM;
            while ((Time.time - startTime) < beatDuration * 4)
            {
                var beats = (Time.time - startTime) / beatDuration;

                beatIndicator.value = Mathf.Cos(beats * Mathf.PI); 
                yield return null;
            }
        }

        protected override void OnTap(GestureArgs g)
        {
            tapIndicator.gameObject.SetActive(true);
            // Marks the tap at the handle, fades it from white to clear over one second, then
            // hides it.
            tapIndicator.rectTransform.localPosition = beatIndicator.handleRect.localPosition;
            Waiters.Interpolate(1.0f, delegate (float t) {
                tapIndicator.color = Color.Lerp(Color.white, Color.clear, t);
            }, gameObject).Then(delegate () {
                tapIndicator.gameObject.SetActive(false);
            });
        }

    }
}
