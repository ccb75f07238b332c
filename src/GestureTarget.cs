/*
 * Serves as the abstract base for gesture targets: a subclass decides what input counts through
 * ValidateInput. Once Press or RegisterInputModule subscribes to the input module, the first
 * validated input is recorded. PlayIntro hides the arrows and hooks the metronome so the target
 * and arrows pulse on alternate ticks. After the intro beats, OnTargetIntroFinished starts
 * AnimRoutine, which waits the duration beats, unhooks the metronome, and completes as PERFECT or
 * MISS from the recorded input. Beats convert to seconds here at a fixed 0.5 s each, not by
 * metronome tempo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using com.galrarex;

public abstract class GestureTarget : RhythmTarget {

    [Header("Input Data")]
    public GestureRecognition.Direction direction;
    public InputBase inputModule;
    public Image target;
    public Image[] arrows;

    /// <summary>
    /// Parity of the first metronome step seen; -1 means not yet chosen, and subclasses can reset
    /// it.
    /// </summary>
    protected int remainder = -1;
    Vector2 pressPosition;

    public override void PlayIntro() {
        StartCoroutine(TargetIntroRoutine());
    }

	protected override void OnTargetIntroFinished() {
		StartCoroutine(AnimRoutine());
	}

    void OnDisable() {
        // Skips unhooking when no GlobalSystem instance exists at disable time.
        if(Singleton<GlobalSystem>.Instance != null)
            Singleton<GlobalSystem>.Instance.metronome.OnTick -= this.AnimArrowOnBeat;
        if(inputModule) {
            inputModule.OnInput -= this.OnInput;
        }
    }

    public virtual void SetDirection(GestureRecognition.Direction dir) {
        direction = dir;
    }

	public void Press() {
		RegisterInputModule();
	}

    /// <summary>
    /// Guards against adding OnInput twice; it is set even when no input module is assigned.
    /// </summary>
    bool inputModuleRegistered;
    protected void RegisterInputModule() {
        if(inputModuleRegistered) return;
        if(inputModule) {
            inputModule.OnInput += this.OnInput;
        }
        inputModuleRegistered = true;
    }

    protected abstract bool ValidateInput(ControlType inputType, Vector2 v);

    /// <summary>
    /// Set only by the first validated input and never cleared in this class.
    /// </summary>
    bool inputValid;
    void OnInput(ControlType inputType, Vector2 v){
        // Holds, and freezes equal to the clockwise or counterclockwise vectors, are dropped
        // before the subclass sees them.
        if((inputType == ControlType.HOLD) || (inputType == ControlType.FREEZE && ((v == InputBase.clockwise) || (v == InputBase.counterClockwise)))) {
            Debug.Log("Detected a hold or invalid freeze, throwing out");
            return;
        }
        
        if(ValidateInput(inputType, v)) {
            Debug.Log("<color=green>Validated input (" + inputType + ", " + v + ") for target (" + this + ", dir=" + direction+ ") as TRUE</color>");
            // After the first valid input the target stops listening so later gestures cannot
            // change the outcome; invalid inputs keep it listening for a retry.
            inputModule.OnInput -= this.OnInput;
            inputValid = true;
        }
        else {
            Debug.Log("<color=red>Validated input (" + inputType + ", " + v + ") for target (" + this + ", dir=" + direction+ ") as FALSE</color>");
        }
    }

    IEnumerator TargetIntroRoutine() {
        yield return new WaitForEndOfFrame();
        SetArrowsAlpha(arrows, 0);
        Singleton<GlobalSystem>.Instance.metronome.OnTick += AnimArrowOnBeat;
		// For example, 2 intro beats wait 1 second.
		float introTime = IntroDurationInBeats * 60f / 120f;
		yield return new WaitForSeconds(introTime);
        OnTargetIntroFinished();
    }

    protected virtual void AnimArrowOnBeat(Metronome m) {
        // For example, if the first tick has step 5, remainder becomes 1 and pulses run on steps
        // 5, 7, 9 and so on.
        if(remainder == -1) remainder = m.currentStep % 2;
        if(m.currentStep % 2 != remainder) return;
        
        StartCoroutine(AnimTarget(target, m.TimePerBeat));
		StartCoroutine(AnimArrowPulse(arrows, m.TimePerBeat));
    }

    /// <summary>
    /// Waits one beat, then fades alpha from 1 to 0 over half a beat and back to 1 over the other
    /// half. Lerp clamps, so an overshooting last frame still yields 0..1.
    /// </summary>
    protected IEnumerator AnimTarget(Image tar, float duration) {
        yield return new WaitForSeconds(duration);
        float time = duration / 2;
        var alpha = 1f;
        var currentLerpTime = 0f;
        while(currentLerpTime < time) {

			currentLerpTime += Time.deltaTime;

			var ratio = currentLerpTime / time;
			alpha = 1 - Mathf.Lerp(0f, 1f, ratio);
			tar.color = new Color(1, 1, 1, alpha);
            yield return null;
        }
        currentLerpTime = 0;
        while(currentLerpTime < time) {

			currentLerpTime += Time.deltaTime;

			var ratio = currentLerpTime / time;
			alpha = Mathf.Lerp(0f, 1f, ratio);
			tar.color = new Color(1, 1, 1, alpha);
            yield return null;
        }
    }

    protected IEnumerator AnimArrowPulse(Image[] ar, float duration) {
        // Each arrow fades in over duration divided by the arrows field's length, started one
        // after another; then all fade out over duration-0.2. With 4 arrows and 0.5 s it is 0.125
        // s each, then 0.3 s.
        var t = duration / arrows.Length;
        foreach (var i in ar) {
            StartCoroutine(AnimArrow(i, t));
            yield return new WaitForSeconds(t);
        }
        StartCoroutine(FadeArrows(ar, duration - 0.2f));
    }

    IEnumerator AnimArrow(Image a, float duration) {
        var alpha = 1f;
		var currentLerpTime = 0f;
		while(currentLerpTime < duration) {

			currentLerpTime += Time.deltaTime;

			var ratio = currentLerpTime / duration;
			alpha = Mathf.Lerp(0f, 1f, ratio);
			a.color = new Color(1, 1, 1, alpha);
            yield return null;
        }
    }

    IEnumerator FadeArrows(Image[] ar, float duration) {
        var alpha = 1f;
        var currentLerpTime = 0f;
        while(currentLerpTime < duration) {

            currentLerpTime += Time.deltaTime;

			var ratio = currentLerpTime / duration;
			alpha = 1 - Mathf.Lerp(0f, 1f, ratio);
            SetArrowsAlpha(ar, alpha);
            yield return null;
        }
    }

    protected void SetArrowsAlpha(Image[] ar, float alpha) {
        foreach (var i in ar) {
            i.color = new Color(1, 1, 1, alpha);
        }
    }

	IEnumerator AnimRoutine() {
        // For example, 2 duration beats complete the target 1 second after the intro ends.
        float gracePeriodInSeconds = DurationInBeats * 60f / 120f;
        yield return new WaitForSeconds(gracePeriodInSeconds);
		Singleton<GlobalSystem>.Instance.metronome.OnTick -= this.AnimArrowOnBeat;
        Debug.Log("End Target");
        if(inputValid) {            
            CompleteTarget(TargetState.PERFECT, GameData.Get.powerTargetScore);
        }
        else {
            CompleteTarget(TargetState.MISS, GameData.Get.powerTargetScore);
        }
    }
}
