/*
 * Runs a two-handle drag target: the first handle's drag start sets the timing grade against
 * startTime. When the drag ends, its direction is rounded to an axis and must equal the direction
 * passed to SetTargetDirection for a success. OnEnable resets flags and handle transforms and
 * wires drag1's events. PlayIntro's coroutine opens the hit window, then fails the target if the
 * first handle was never dragged. Success and Fail both end in the base CompleteTarget, which
 * ignores any call after the first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;

public class FreezeTarget : RhythmTarget {

    [Header("Tap Target Variables")]
    public DragTargetUI drag1;
    public DragTargetUI drag2;
    public GameObject targetContainer;
    public GameObject directionContainer;
    public HingeJoint2D hinge;

    /// <summary>
    /// Set only when the first handle's drag begins; both the end-of-window check and DragEnded
    /// require it.
    /// </summary>
    bool hit1;
    /// <summary>
    /// Keeps the first timing grade; later drag starts leave state unchanged until OnEnable clears
    /// this.
    /// </summary>
    bool evaluated;
    /// <summary>
    /// Signed direction as given, compared exactly with the rounded drag-end vector in DragEnded.
    /// </summary>
    Vector2 dir;
    /// <summary>
    /// Timing grade from EvaluateTiming; Success reads it to choose full or partial score.
    /// </summary>
    TargetState state;
    /// <summary>
    /// Kept so Success can stop the timeout coroutine before it reaches its own Fail call.
    /// </summary>
    Coroutine animRoutine;

    void OnEnable() {
        hit1 = false;
        evaluated = false;
        drag1.dragEnabled = true;
        drag2.dragEnabled = false;
        drag1.AddBuddy(drag2.transform);
        drag1.OnDragStarted += this.DragStarted1;
        drag1.OnDragEnded += this.DragEnded;

        // The anchor auto-configures until a drag starts, when the drag-start handlers turn this
        // off; handles return to the local origin so each reuse starts centred.
        hinge.autoConfigureConnectedAnchor = true;
        drag1.transform.localRotation = Quaternion.identity;
        drag2.transform.localRotation = Quaternion.identity;
        drag1.transform.localPosition = Vector3.zero;
        drag2.transform.localPosition = Vector3.zero;

        if(autoPlayDebug) {
            RectTransform rt = transform as RectTransform;
            SetTargetDirection(Vector2.up);
            Waiters.Wait(3, null).Then(() => {
                Initialize();
                PlayIntro();
            });
        }
    }

    void OnDisable() {
        // Removing a delegate that is not subscribed leaves a C# event unchanged, so this holds
        // whether or not the handlers already removed themselves.
        drag1.OnDragStarted -= this.DragStarted1;
        drag1.OnDragEnded -= this.DragEnded;
        drag2.OnDragStarted -= this.DragStarted2;
        drag2.OnDragEnded -= this.DragEnded;
        StopAllCoroutines();
    }

    public void SetTargetDirection(Vector2 v) {
        dir = v;
        // Handles get only the axis: up and down both become (0,1). The sign stays in dir for the
        // container rotation and the final comparison.
        var final = new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y));
        drag1.SetDirection(final);
        drag2.SetDirection(final);
        // Exact equality means only the four unit axes rotate the containers; any other vector
        // keeps the previous rotation. For example, down gives -90 degrees.
        if(v == Vector2.down) {
            directionContainer.transform.localEulerAngles = new Vector3(0, 0, -90);
            targetContainer.transform.localEulerAngles = new Vector3(0, 0, -90);
        } else if(v == Vector2.up) {
            directionContainer.transform.localEulerAngles = new Vector3(0, 0, 90);
            targetContainer.transform.localEulerAngles = new Vector3(0, 0, 90);
        } else if(v == Vector2.left) {
            directionContainer.transform.localEulerAngles = new Vector3(0, 0, 180);
            targetContainer.transform.localEulerAngles = new Vector3(0, 0, 180);
        } else if(v == Vector2.right) {
            directionContainer.transform.localEulerAngles = Vector3.zero;
            targetContainer.transform.localEulerAngles = Vector3.zero;
        }
    }

    public override void PlayIntro() {
        animRoutine = StartCoroutine(StartTargetAnimation());
    }

    /// <summary>
    /// Example with introDuration 1, duration 2 and the base offset of 1: startTime is now+1,
    /// handles show enabled at 1 s, and interaction closes at 3 s, after introDuration+duration in
    /// total.
    /// </summary>
    IEnumerator StartTargetAnimation() {
        yield return null;
        startTime = Time.time + introDuration;
        drag1.ShowHitTimer(introDuration);
        drag2.ShowHitTimer(introDuration);
        drag1.EnableInteraction();
        drag2.EnableInteraction();
        yield return new WaitForSeconds(introDuration * introDisplayOffsetPercent);
        drag1.ShowEnabled();
        drag2.ShowEnabled();
        yield return new WaitForSeconds(duration + introDuration * (1-introDisplayOffsetPercent));
        drag1.DisableInteraction(true);
        drag2.DisableInteraction(true);
        // If a drag began but has not ended, nothing completes here and the result waits for
        // DragEnded.
        if(!hit1) Fail();
        
        yield return null;
    }

    void DragStarted1() {
        // Unsubscribing at once means a repeat drag on the same handle cannot regrade the timing.
        drag1.OnDragStarted -= this.DragStarted1;
        hinge.autoConfigureConnectedAnchor = false;
        hit1 = true;
        Debug.Log("Eval 1");
        EvaluateTiming();
    }

    /// <summary>
    /// Hands dragging to drag2 by disabling drag1 and dropping drag1's end handler; it leaves hit1
    /// alone, so DragEnded succeeds only if DragStarted1 already ran.
    /// </summary>
    void DragStarted2() {
        drag2.OnDragStarted -= this.DragStarted2;
        hinge.autoConfigureConnectedAnchor = false;
        drag2.AddBuddy(drag1.transform);
        drag1.dragEnabled = false;
        drag1.OnDragEnded -= this.DragEnded;
        Debug.Log("Eval 2");
        EvaluateTiming();
    }



    /// <summary>
    /// The window is startTime ± introDuration*tolerancePercentage, with both edges counting as
    /// PERFECT. With introDuration 2 and 0.25 it is ±0.5 s: a drag 0.6 s early is EARLY, and one
    /// 0.3 s late is PERFECT.
    /// </summary>
    void EvaluateTiming() {
        if(evaluated) return;
        evaluated = true;
        float tolerance = introDuration * tolerancePercentage;
        if(Time.time < startTime - tolerance) {
            state = TargetState.EARLY;
        }
        else if(Time.time > startTime + tolerance) {
            state = TargetState.LATE;
        }
        else {
            state = TargetState.PERFECT;
        }
    }

    void DragEnded(Vector2 v) {
        drag1.OnDragEnded -= this.DragEnded;
        drag2.OnDragEnded -= this.DragEnded;
        // Rounding snaps to an axis: (0.8,-0.3) becomes (1,0), matching right. (0.6,0.6) becomes
        // (1,1), which matches no direction and fails.
        var freezeDir = new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
        Debug.Log("freeze dir: " + freezeDir + " target: " + dir);
        if(hit1 && freezeDir == dir) {
            Success();
        }
        else {
            Fail();
        }
    }

    void Success() {
        Debug.Log("Target Success");
        // Stopping the timeout stops it from later calling Fail and showing miss visuals over the
        // result.
        if(animRoutine != null) StopCoroutine(animRoutine);
        float score = 0;
        // EARLY and LATE both earn flickTargetScore * partialScorePercentage.
        if(state == TargetState.PERFECT) {
            AudioManager.Get.PlaySoundEffect("FK_SFX_A33_RHYTHMTARGET_FLICK_GOOD");
            drag1.ShowCorrect();
            drag2.ShowCorrect();
            score = GameData.Get.flickTargetScore;
        }
        else {
            AudioManager.Get.PlaySoundEffect("FK_SFX_A32_RHYTHMTARGET_FLICK_OKAY");
            drag1.ShowPartialCorrect();
            drag2.ShowPartialCorrect();
            score = GameData.Get.flickTargetScore * GameData.Get.partialScorePercentage;
        }
        CompleteTarget(state, score);
    }

    void Fail() {
        Debug.Log("missed target ");
        drag1.ShowMiss(true);
        drag2.ShowMiss(true);
        CompleteTarget(TargetState.MISS, 0);
    }
}
