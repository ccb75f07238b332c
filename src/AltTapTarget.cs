/*
 * Runs an alternating two-button rhythm target: after an intro, the left and right buttons take
 * turns accepting taps for one period each while a slider swings to mark the beat. Initialize must
 * run before PlayIntro, because it converts the period to seconds and resets the score and misses.
 * Hits on an enabled button add a fixed increment, misses fill strike markers, and Complete turns
 * the miss count into the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.galrarex;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AltTapTarget : RhythmTarget {
    public TapTargetUI leftTarget;
    public TapTargetUI rightTarget;
    public Slider beatTimer;
    public Image beatTimerHandle;
    public List<Image> strikeMarkers;
    [Header("Alt-tap Target Variables")]
    public float targetTapPeriodInBeats = 1f;
    public int strikes = 3;
    private float targetTapPeriod;
    private int missCount;
    private int score;
    private int increment;
    private bool completed;

    private void OnEnable() {
        completed = false;
        leftTarget.OnHit += HitTarget;
        rightTarget.OnHit += HitTarget;
        leftTarget.OnMiss += MissTarget;
        rightTarget.OnMiss += MissTarget;
        leftTarget.gameObject.SetActive(true);
        rightTarget.gameObject.SetActive(true);
        beatTimerHandle.color = Color.clear;
        if (autoPlayDebug) {
            SetTargetAngle(15f);
            Initialize();
            PlayIntro();
        }
    }

    public override void Initialize() {
        base.Initialize();
        // Period in seconds, which sets every wait and slider tween below; e.g. 1 beat at 0.5 s
        // per beat gives 0.5 s.
        targetTapPeriod = targetTapPeriodInBeats * GlobalSystem.Instance.metronome.TimePerBeat;
        beatTimer.gameObject.SetActive(true);
        beatTimer.value = 1f;
        score = 0;
        // Periods above half a beat use the normal score per hit and half a beat or less the fast
        // score; the same threshold picks a 4:1 layout over 3:1.
        increment = targetTapPeriodInBeats > 0.5f ? GameData.Get.altTapTargetScore : GameData.Get.fastAltTapTargetScore;
        missCount = 0;
        for (int i = 0; i < strikeMarkers.Count; i++)
            strikeMarkers[i].color = GameData.Get.targetDisabledColor;
        gameObject.GetComponent<AspectRatioFitter>().aspectRatio = targetTapPeriodInBeats > 0.5f ? 4f : 3f;
    }

    public void SetTargetAngle(float angle) {
        transform.localEulerAngles = new Vector3(0f, 0f, angle);
    }

    private void OnDisable() {
        leftTarget.OnHit -= HitTarget;
        rightTarget.OnHit -= HitTarget;
        leftTarget.OnMiss -= MissTarget;
        rightTarget.OnMiss -= MissTarget;
        StopAllCoroutines();
    }

    public override void PlayIntro() {
        StartCoroutine(StartTargetAnimation());
    }

    private IEnumerator StartTargetAnimation() {
        leftTarget.ShowHitTimer(introDuration);
        // Waits until an offset share of a period before the intro ends, then slides the slider to
        // 0 and fades its handle in, so it is in place when alternation begins.
        yield return new WaitForSeconds(introDuration - (targetTapPeriod * introDisplayOffsetPercent));
        beatTimer.DOValue(0f, targetTapPeriod * 0.5f);
        beatTimerHandle.DOColor(Color.white, targetTapPeriod * 0.5f);
        yield return new WaitForSeconds(targetTapPeriod * (1f - introDisplayOffsetPercent));
        startTime = Time.time;
        bool left = true;
        // Time is checked only between steps, so the last step can finish up to one period after
        // duration; sides alternate starting on the left.
        while (Time.time - startTime < duration) {
            yield return StartCoroutine(AlternateTarget(left, targetTapPeriod));
            left = !left;
        }
        Complete();
        yield return null;
    }

    private IEnumerator AlternateTarget(bool left, float period) {
        TapTargetUI target = left ? leftTarget : rightTarget;
        float nextBeatPosition = left ? 1f : 0f;
        target.EnableInteraction();
        // Each step lasts one full period: the button accepts input throughout but shows as
        // enabled only for the final offset share, after which the slider swings to the other end.
        yield return new WaitForSeconds(period * (1f - introDisplayOffsetPercent));
        target.ShowEnabled();
        yield return new WaitForSeconds(period * introDisplayOffsetPercent);
        target.DisableInteraction(false);
        beatTimer.DOValue(nextBeatPosition, period * 0.5f);
    }

    private void Complete() {
        if (completed)
            return;

        completed = true;
        Debug.Log("Target complete");
        beatTimer.gameObject.SetActive(false);
        leftTarget.button.interactable = false;
        rightTarget.button.interactable = false;

        // Reaching the strike limit fails the target with no score; otherwise any miss downgrades
        // perfect to partial while keeping the points earned.
        if (missCount >= strikes) {
            leftTarget.ShowMiss();
            rightTarget.ShowMiss();
            CompleteTarget(TargetState.MISS, 0f);
        } else {
            if (missCount == 0)
                CompleteTarget(TargetState.PERFECT, score);
            else
                CompleteTarget(TargetState.PARTIAL, score);
        }
    }

    private void HitTarget(TapTargetUI target) {
        Debug.Log("hit target " + target.name);
        // A tap on a button not flagged targetEnabled gets a miss visual but no strike and no
        // points.
        if (target.targetEnabled) {
            AudioManager.Get.PlaySoundEffect("FK_SFX_A44_RHYTHMTARGET_FASTTAP_TAPPING");
            target.ShowCorrect();
            DisplayPopup(increment.ToString(), Color.white);
            score += increment;
        } else {
            target.ShowMiss(false);
        }
    }

    private void MissTarget(TapTargetUI target) {
        Debug.Log("missed target " + target.name);
        target.ShowMiss(false);
        // Markers are coloured only while markers remain, but every miss still counts toward
        // strikes.
        if (missCount < strikeMarkers.Count)
            strikeMarkers[missCount].color = GameData.Get.targetWrongColor;
        missCount++;
    }
}
