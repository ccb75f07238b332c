/*
 * Runs a two-handle pinch or expand target that needs both handles to reach their goals close
 * together. Each hit marks its side and starts an evaluation that waits 0.1 s, then succeeds if
 * both sides are hit. If only one side is hit, that handle springs back and listens again. expand
 * sets the side pivots before the handles reorient. PlayIntro's coroutine opens and closes the
 * window and completes as MISS if both sides are not hit by then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;

public class PinchExpandTarget : RhythmTarget {

    public bool expand;
    public TapTargetUI target1;
    public TapTargetUI target2;
    public DragLinearTargetUI drag1;
    public DragLinearTargetUI drag2;
    public Transform angleTransform;
    public RectTransform leftSide;
    public RectTransform rightSide;

    bool hit1;
    bool hit2;

	/// <summary>
	/// Allows one evaluation at a time; a second hit inside the 0.1 s wait is seen by the running
	/// evaluation.
	/// </summary>
	bool evaluating;
    
    void Awake() {
        drag1.gameObject.SetActive(false);
        drag2.gameObject.SetActive(false);
        SetTargetAngle(45);
    }

    void OnEnable() {
        hit1 = false;
        hit2 = false;
		evaluating = false;
        drag1.OnHitTarget += this.HitTarget1;
        drag2.OnHitTarget += this.HitTarget2;
        // Zero offsets put each handle's rect edges on its anchors, resetting any prior drag
        // layout.
        RectTransform rt = (drag1.transform as RectTransform);
        rt.offsetMax = Vector2.zero;
        rt.offsetMin = Vector2.zero;
        rt = (drag2.transform as RectTransform);
        rt.offsetMax = Vector2.zero;
        rt.offsetMin = Vector2.zero;
        SetTargetDirection(expand);
        // Handles are activated only after their rects and orientation are set.
        drag1.gameObject.SetActive(true);
        drag2.gameObject.SetActive(true);

        if(autoPlayDebug) {
            Waiters.Wait(1f, null).Then(() => {
                Initialize();
                PlayIntro();
            });
        }
    }

    void OnDisable() {
        drag1.OnHitTarget -= this.HitTarget1;
        drag2.OnHitTarget -= this.HitTarget2;
        drag1.gameObject.SetActive(false);
        drag2.gameObject.SetActive(false);
        StopAllCoroutines();
    }

    public override void PlayIntro() {
        StartCoroutine(StartTargetAnimation());
    }

    IEnumerator StartTargetAnimation() {
        yield return new WaitForEndOfFrame();
        target1.ShowHitTimer(introDuration);
        target2.ShowHitTimer(introDuration);
        target1.EnableInteraction();
        target2.EnableInteraction();
        yield return new WaitForSeconds(introDuration * introDisplayOffsetPercent);
        target1.ShowEnabled();
        target2.ShowEnabled();
        // The window closes introDuration+duration after the coroutine's first frame.
        yield return new WaitForSeconds(duration + introDuration * (1 - introDisplayOffsetPercent));
        target1.DisableInteraction(true);
        target2.DisableInteraction(true);
        // One hit side is not enough; both handles spring back.
        if(!hit1 || !hit2) {
            target1.ShowMiss(true);
            target2.ShowMiss(true);
            drag1.SpringBack();
			drag2.SpringBack();
			CompleteTarget(TargetState.MISS, 0);
		}
	}

    public void SetTargetAngle(float angle) {
        angleTransform.localEulerAngles = new Vector3(0, 0, angle);
    }

    /// <summary>
    /// Expand puts both pivots on the left edge (x=0), pinch on the right edge (x=1); then the
    /// handles recompute their orientation.
    /// </summary>
    void SetTargetDirection(bool exp) {
        if(exp) {
            leftSide.pivot = new Vector2(0, 0.5f);
            rightSide.pivot = new Vector2(0, 0.5f);
        }
        else {
            leftSide.pivot = new Vector2(1, 0.5f);
            rightSide.pivot = new Vector2(1, 0.5f);
        }
        
        drag1.OrientationChange();
        drag2.OrientationChange();
    }

    void HitTarget1() {
        // Unsubscribed so repeat hits do nothing until EvaluateTarget rearms it.
        drag1.OnHitTarget -= this.HitTarget1;
        hit1 = true;
        StartCoroutine(EvaluateTarget());
    }

    void HitTarget2() {
        drag2.OnHitTarget -= this.HitTarget2;
        hit2 = true;
        StartCoroutine(EvaluateTarget());
    }

    /// <summary>
    /// If handle 1 hits at t and handle 2 at t+0.05, the single evaluation at t+0.1 sees both. If
    /// handle 2 comes at t+0.15, handle 1 has already been reset and rearmed, so handle 2's
    /// evaluation resets it in turn.
    /// </summary>
    IEnumerator EvaluateTarget() {
        if(evaluating) yield break;
		evaluating = true;
        yield return new WaitForSeconds(0.1f);
        if(hit1 && hit2) {
            Debug.Log("Success!");
            target1.ShowCorrect();
            target2.ShowCorrect();
            drag1.CompletePosition();
            drag2.CompletePosition();
            CompleteTarget(TargetState.PERFECT, GameData.Get.powerTargetScore);
        }
        else if(!hit1) {
            drag2.SpringBack();
            hit2 = false;
            drag2.OnHitTarget += this.HitTarget2;
			evaluating = false;
		}
        else if(!hit2) {
            drag1.SpringBack();
            hit1 = false;
            drag1.OnHitTarget += this.HitTarget1;
			evaluating = false;
		}

	}
}
