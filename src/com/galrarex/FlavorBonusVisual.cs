/*
 * Plays the flavor bonus popup in three timed phases that add up to the full duration. The text
 * and counter show with a sound for half of it, then the score and burst replace the text for a
 * third. The counter hides for the last sixth before the object deactivates and calls onComplete.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace com.galrarex
{
    public class FlavorBonusVisual : BonusVisual
    {
        public GameObject counterObj;
        public TMPro.TextMeshProUGUI counterLabel;

        protected override IEnumerator Run(float duration, System.Action onComplete)
        {
            textLabel.gameObject.SetActive(true);
            counterObj.SetActive(true);
            scoreLabel.gameObject.SetActive(false);

            AudioManager.Get.PlaySoundEffect("FK_SFX_FLAVOR_BONUS", 0f);

            yield return new WaitForSeconds(duration * 0.5f);

            textLabel.gameObject.SetActive(false);
            scoreLabel.gameObject.SetActive(true);
            burst.gameObject.SetActive(true);

            yield return new WaitForSeconds(duration * 0.33333334f);

            counterObj.SetActive(false);

            yield return new WaitForSeconds(duration * 0.16666667f);

            runRoutine = null;
            gameObject.SetActive(false);
            // Invoked without a null check, so callers must pass a callback.
            onComplete();
        }
    }
}
