/*
 * Plays the combo bonus popup over a given duration. The text shows first, and the score and burst
 * appear after 10% of it. After the remaining 90%, the object deactivates and calls onComplete if
 * one was given.
 */
using UnityEngine;
using System.Collections;

namespace com.galrarex
{
    public class ComboBonusVisual : BonusVisual
    {
        protected override IEnumerator Run(float duration, System.Action onComplete)
        {
            textLabel.gameObject.SetActive(true);
            scoreLabel.gameObject.SetActive(false);

            if (animatedIcon != null)
            {
                // Spreads the icon's frames over the popup's beats: 8 frames over 2 seconds at 0.5
                // seconds per beat is 4 beats, so 2 frames per beat.
                animatedIcon.framesPerBeat = animatedIcon.frames.Length / (duration / GlobalSystem.Instance.metronome.TimePerBeat);
            }

            yield return new WaitForSeconds(duration * 0.1f);

            scoreLabel.gameObject.SetActive(true);
            burst.gameObject.SetActive(true);

            yield return new WaitForSeconds(duration * 0.9f);

            runRoutine = null;
            gameObject.SetActive(false);
            if(onComplete != null)
                onComplete();
        }
    }
}
