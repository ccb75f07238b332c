/*
 * Plays the flow bonus popup. The animated icon shows with a sound for the first animStartOffset
 * share of the duration, then the text and score replace it for the rest. The object then
 * deactivates and calls onComplete, which must not be null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace com.galrarex
{
    public class FlowBonusVisual : BonusVisual
    {
        /// <summary>
        /// With 0.5, a 4-second run spends 2 seconds on the icon and 2 on the score.
        /// </summary>
        float animStartOffset = 0.5f;

        protected override IEnumerator Run(float duration, System.Action onComplete)
        {
            animatedIcon.gameObject.SetActive(true);
            scoreLabel.gameObject.SetActive(false);
            textLabel.gameObject.SetActive(false);
            AudioManager.Get.PlaySoundEffect("FK_SFX_FLOW_BONUS", 0f);

            yield return new WaitForSeconds(duration * animStartOffset);

            textLabel.gameObject.SetActive(true);
            scoreLabel.gameObject.SetActive(true);
            animatedIcon.gameObject.SetActive(false);

            yield return new WaitForSeconds(duration * (1 - animStartOffset));

            runRoutine = null;
            gameObject.SetActive(false);
            onComplete();
        }
    }
}
