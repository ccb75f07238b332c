/*
 * Runs a rapid-tap target: the first tap is graded early, perfect or late against the end of the
 * intro and fixes the score, later taps only keep it going, and a radial fill shows progress
 * through the tapping window. Update fails the target when more than one second passes without a
 * tap while the fill runs; otherwise the coroutine reports the graded result when the window
 * closes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;
using com.galrarex.fx;

public class FastTapTarget : RhythmTarget {
    [Header("Fast Tap Target Variables")]
    public TapTargetUI tapTarget;
    public FxPulse tapText;
    public Image radial;

    private int tapCounter;
    private TargetState state;
    private float score;
    private bool lerp;
    private float currentLerpTime;
    private float lastTapTime;
    private float tapFaultTime = 1f;

    private void OnEnable() {
        tapTarget.OnHit += HitTarget;
        tapTarget.OnMiss += MissTarget;
        // Overrides the inherited tolerance with a wide 0.75 share of the intro on every enable.
        tolerancePercentage = 0.75f;

        tapCounter = 0;
        state = TargetState.PERFECT;
        tapText.StopPulse();
        radial.fillAmount = 0f;
        lerp = false;
        currentLerpTime = 0f;

        if (autoPlayDebug)
            Waiters.Wait(3f).Then(() => {
                Initialize();
                PlayIntro();
            });
    }

    private void OnDisable() {
        tapTarget.OnHit -= HitTarget;
        tapTarget.OnMiss -= MissTarget;
    }

    private void Update() {
        if (lerp) {
            currentLerpTime += Time.deltaTime;
            if (currentLerpTime > duration) {
                currentLerpTime = duration;
                lerp = false;
            }

            // The gap check runs only while the fill is active, so it stops once duration has
            // elapsed.
            if (Time.time - lastTapTime > tapFaultTime) {
                lerp = false;
                MissTarget(tapTarget);
            }

            float lerpTime = currentLerpTime / duration;
            radial.fillAmount = Mathf.Lerp(0f, 1f, lerpTime);
        }
    }

    public override void PlayIntro() {
        StartCoroutine(StartTargetAnimation());
    }

    private IEnumerator StartTargetAnimation() {
        yield return null;
        tapTarget.ShowHitTimer(introDuration);
        tapTarget.EnableInteraction();
        startTime = Time.time + introDuration;
        yield return new WaitForSeconds(introDuration);
        tapTarget.ShowEnabled();
        tapText.StartPulse();
        // Starts the gap clock at the beat, so a player who never taps is failed after one second
        // if the window lasts that long.
        lastTapTime = Time.time;
        lerp = true;
        currentLerpTime = 0f;
        yield return new WaitForSeconds(duration);
        tapText.StopPulse();
        tapTarget.DisableInteraction();

        CompleteTarget(state, score);
    }

    private void HitTarget(TapTargetUI t) {
        AudioManager.Get.PlaySoundEffect("FK_SFX_A44_RHYTHMTARGET_FASTTAP_TAPPING");
        if (tapCounter == 0) {
            // e.g. a 1 s intro gives a 0.75 s window either side of startTime.
            float tolerance = introDuration * tolerancePercentage;
            // On first tap, check how early it was
            if (Time.time < startTime - tolerance) {
                state = TargetState.EARLY;
                score = GameData.Get.fastTapTargetScore * GameData.Get.partialScorePercentage;
            } else if (Time.time > startTime + tolerance) {
                state = TargetState.LATE;
                score = GameData.Get.fastTapTargetScore * GameData.Get.partialScorePercentage;
            } else {
                state = TargetState.PERFECT;
                score = GameData.Get.fastTapTargetScore;
            }
        }

        // Every later tap repeats the first tap's grade in its feedback.
        if (state == TargetState.EARLY || state == TargetState.LATE)
            t.ShowPartialCorrect();
        else
            t.ShowCorrect();

        tapCounter++;
        // Refreshing this resets Update's one-second gap check.
        lastTapTime = Time.time;
    }

    private void MissTarget(TapTargetUI t) {
        Debug.Log("missed target " + t.name);
        tapTarget.OnHit -= HitTarget;
        tapTarget.OnMiss -= MissTarget;
        t.ShowMiss();
        CompleteTarget(TargetState.MISS, 0f);
    }
}
