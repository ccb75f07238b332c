/*
 * Runs one flyness bonus pop-up as a coroutine timed to the metronome. The icon flies out during
 * the first third of the duration, then the text, outro icon and burst swap in, and half a beat
 * later the score label shows until the duration ends. If scoreLabel is empty at the start, every
 * label and icon stays hidden, so only animTransform's motion and otherAnims remain.
 */
using UnityEngine;
using System.Collections;
using System;
using I2.Loc;

namespace com.galrarex
{
    public class FlynessBonusVisual : BonusVisual
    {
        public MoveCategory moveCategory = MoveCategory.POWER;

        [Header("Object references")]
        public RectTransform animTransform;
        public RhythmicSpriteAnimator iconOutro;
        public RhythmicSpriteAnimator[] otherAnims;

        protected override IEnumerator Run(float duration, Action onComplete)
        {
            var hasScore = !string.IsNullOrEmpty(scoreLabel.text);
            animatedIcon.gameObject.SetActive(hasScore);
            textLabel.gameObject.SetActive(false);
            scoreLabel.gameObject.SetActive(false);
            burst.gameObject.SetActive(false);

            for(int i=0; i< otherAnims.Length; i++)
            {
                // Spreads each animation's frames over the whole duration, e.g. 9 frames, a 0.75 s
                // duration and 0.5 s per beat give 8 / 1.5 ≈ 5.33 frames per beat.
                otherAnims[i].framesPerBeat = (otherAnims[i].frames.Length - 1)/(duration / Singleton<GlobalSystem>.Instance.metronome.TimePerBeat);
            }


            var hintRot = new Vector3(0, 0, UnityEngine.Random.Range(-5f, 5f));            
            scoreLabel.rectTransform.localEulerAngles = hintRot;
            textLabel.rectTransform.localEulerAngles = hintRot;

            var startPos = moveCategory == MoveCategory.POWER? new Vector2(-50, -50):new Vector2(0 , -125);
            // Integer Range(0, 2) returns 0 or 1, so *2-1 picks a random sign, moving the icon
            // 125-200 units left or right and 50-100 up or down.
            var endPos = startPos + new Vector2(UnityEngine.Random.Range(125f, 200f) * (UnityEngine.Random.Range(0, 2) * 2-1),
                UnityEngine.Random.Range(50f, 100f) * (UnityEngine.Random.Range(0, 2) * 2 - 1));

            float startPercent = 0.33f;
            float startTime = Time.time;

            while (Time.time - startTime < duration / 3f)
            {
                // Begins a third of the way along the path and reaches the end after duration/3.
                float percent = startPercent + ((Time.time - startTime) / (duration / 3f)) * (1f - startPercent);
                animTransform.anchoredPosition = Vector2.Lerp(startPos, endPos, Easing.EaseOut(percent, EaseType.Cubic));

                yield return null;
            }
            AudioManager.Get.PlaySoundEffect("FK_SFX_A67_FLYNESS_BONUS");
            textLabel.gameObject.SetActive(hasScore);
            animatedIcon.gameObject.SetActive(false);
            iconOutro.gameObject.SetActive(hasScore);
            burst.gameObject.SetActive(hasScore);

            yield return new WaitForSeconds(Singleton<GlobalSystem>.Instance.metronome.TimePerBeat / 2);

            iconOutro.gameObject.SetActive(false);
            scoreLabel.gameObject.SetActive(hasScore);

            // Waits out the rest so the total is about duration; with MoveDisplay's 1.5 beats this
            // gives 0.5 beat of flight, 0.5 of outro and 0.5 here.
            yield return new WaitForSeconds(duration * 2f/ 3f - Singleton<GlobalSystem>.Instance.metronome.TimePerBeat / 2);

            runRoutine = null;
            gameObject.SetActive(false);

            onComplete();
        }
    }
}
