/*
 * Plays the flow failure popup. For the first half of the duration the icon shows at the start
 * position. Then a red X appears and the popup slides 75 units down while fading out, both on a
 * cubic ease-in curve, before it deactivates and calls onComplete.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace com.galrarex
{
    public class FlowFailureVisual : BonusVisual
    {
        public Text bigRedX;
        public RectTransform rectTransform;

        Vector2 startPos;
        Vector2 endPos;

        private float animStartOffset = 0.5f;

        private void Start()
        {
            // startPos is captured once, so each run resets to where the popup sat at Start.
            startPos = rectTransform.anchoredPosition;
            endPos = startPos + new Vector2(0, -75);
        }

        protected override IEnumerator Run(float duration, System.Action onComplete)
        {
            rectTransform.anchoredPosition = startPos;
            animatedIcon.gameObject.SetActive(true);
            bigRedX.gameObject.SetActive(false);

            var cnvGroup = GetComponent<CanvasGroup>();
            cnvGroup.alpha = 1;

            yield return new WaitForSeconds(duration * animStartOffset);

            bigRedX.gameObject.SetActive(true);

            float startTime = Time.time;
            while(Time.time - startTime < duration*(1 - animStartOffset))
            {
                // t is the share of the slide that has elapsed: 0.25 seconds into a 0.5-second
                // slide gives 0.5. The loop exits before t reaches 1, and the object is
                // deactivated right after.
                float t = (Time.time - startTime) / (duration * (1 - animStartOffset));
                rectTransform.anchoredPosition = Vector2.Lerp(startPos, endPos, Easing.EaseIn(t, EaseType.Cubic));
                cnvGroup.alpha = Mathf.Lerp(1, 0, Easing.EaseIn(t, EaseType.Cubic));
                yield return null;
            }

            runRoutine = null;
            gameObject.SetActive(false);
            onComplete();
        }
    }
}
