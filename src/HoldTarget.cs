/*
 * Drives a press-and-hold target. OnPress grades the press against startTime, Update fills the
 * radial image over duration, and OnRelease grades the hold length and completes. PlayIntro's
 * coroutine sets startTime, enables the tap UI, starts the fill, and completes as MISS unless
 * something ends it within duration plus tolerance. Initialize must run first, since it sets
 * tolerance from duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;

public class HoldTarget : RhythmTarget {

    [Header("Hold Target Variables")]
    public TapTargetUI tapTarget;
    public Image radialTarget;
    public Color warningColor;
    public Color missColor;
    public Color perfectColor;

    /// <summary>
    /// duration*tolerancePercentage; with duration 2 and 0.25 it is 0.5 s.
    /// </summary>
    float tolerance;
    /// <summary>
    /// Becomes LATE on a late press; ReleaseHold reads it to give partial score.
    /// </summary>
    TargetState state = TargetState.PERFECT;

    bool lerp;
    /// <summary>
    /// Lets one press through per Initialize and makes OnRelease ignore releases with no press.
    /// </summary>
    bool started = false;
    float currentLerpTime;
    Coroutine animRoutine;

    void OnEnable() {
        if(autoPlayDebug) {
            Initialize();
            PlayIntro();
        }
    }

    public override void Initialize() {
        base.Initialize();        
        state = TargetState.PERFECT;
        started = false;
        radialTarget.fillAmount = 0;
        tolerance = duration * tolerancePercentage;
    }

    void OnDisable() {
        
    }

    void Update() {
        if(lerp) {
            currentLerpTime += Time.deltaTime;
            // Clamping makes the fill end at exactly 1 and stops the lerp.
            if(currentLerpTime > duration) {
                currentLerpTime = duration;
                lerp = false;
            }

            var ratio = currentLerpTime / duration;
            radialTarget.fillAmount = Mathf.Lerp(0f, 1f, ratio);
        }
    }

    
    public void OnPress() {
        if(!started) {
            started = true;
            PressHold();
        }
    }

    public void OnRelease() {
        if(started) {
            lerp = false;
            ReleaseHold();
        }
	}

    public override void PlayIntro() {
		animRoutine = StartCoroutine(StartTargetAnimation());
	}

	IEnumerator StartTargetAnimation()
	{
		yield return new WaitForEndOfFrame();
		tapTarget.EnableInteraction();
		tapTarget.ShowHitTimer(introDuration);
		startTime = Time.time + introDuration;
		yield return new WaitForSeconds(introDuration);
		lerp = true;
		currentLerpTime = 0;
		tapTarget.ShowEnabled();
		// The window closes at startTime+duration+tolerance.
		yield return new WaitForSeconds(duration + tolerance);
		tapTarget.ShowMiss(true);
		CompleteTarget(TargetState.MISS);
		radialTarget.color = missColor;
	}

	/// <summary>
	/// With startTime 10 and tolerance 0.5, a press at 10.3 shows perfect colour, 10.7 is LATE, and
	/// 11.2 is an immediate MISS. Presses before startTime also take the perfect colour.
	/// </summary>
	void PressHold() {
        var tapTime = Time.time;
        var perfectTappingPeriod = startTime + tolerance;
        var goodTappingPeriod = startTime + tolerance * 2;
        if(tapTime > perfectTappingPeriod && tapTime < goodTappingPeriod) {
            tapTarget.ShowPartialCorrect();
            state = TargetState.LATE;
            radialTarget.color = warningColor;
        }
        else if(tapTime > goodTappingPeriod) {
            if(animRoutine != null) StopCoroutine(animRoutine);
            tapTarget.ShowMiss(true);
			CompleteTarget(TargetState.MISS);
            radialTarget.color = missColor;
        }
        else {
            radialTarget.color = perfectColor;
        }
    }

    /// <summary>
    /// With startTime 10, duration 2 and tolerance 0.5, a release at 11.4 is EARLY, even after a
    /// perfect press, while 11.6 keeps the press grade. After a miss on press, CompleteTarget drops
    /// this second result.
    /// </summary>
    void ReleaseHold() {
		if(animRoutine != null) StopCoroutine(animRoutine);
        var acceptableHoldPeriod = startTime + duration;
        if(Time.time < acceptableHoldPeriod-tolerance) {
            tapTarget.ShowPartialCorrect();
            CompleteTarget(TargetState.EARLY, GameData.Get.holdTargetScore * GameData.Get.partialScorePercentage);
            radialTarget.color = warningColor;
        }
        else if(state == TargetState.LATE) {
            CompleteTarget(TargetState.LATE, GameData.Get.holdTargetScore * GameData.Get.partialScorePercentage);
        }
        else {
            tapTarget.ShowCorrect();
            CompleteTarget(TargetState.PERFECT, GameData.Get.holdTargetScore);
		}
	}
}
