/*
 * Runs a circular drag target: the handle opens on a timed intro, the moment the drag starts is
 * graded early, perfect or late, and the drag's end scores it, while a miss raised by the handle
 * fails it. Either outcome unhooks the three event handlers first, so only one result is reported.
 */
using System.Collections;
using com.galrarex;
using UnityEngine;

public class CircularTarget : RhythmTarget {
    [Header("Circle Target Variables")]
    public DragTargetUI dragTarget;
    public bool counterclockwise;
    private TargetState state;

    private void OnEnable() {
        // Centres the handle and zeroes both offsets so its rect matches its anchors again.
        dragTarget.transform.localPosition = Vector3.zero;
        RectTransform rect = (RectTransform)dragTarget.transform;
        rect.offsetMax = Vector2.zero;
        rect.offsetMin = Vector2.zero;
        dragTarget.OnDragStarted += DragStarted;
        dragTarget.OnDragEnded += DragEnded;
        dragTarget.OnMiss += Fail;
        SetTargetDirection(counterclockwise);
        if (autoPlayDebug) {
            rect.sizeDelta *= 0.55f;
            Initialize();
            PlayIntro();
        }
    }

    private void OnDisable() {
        dragTarget.OnDragStarted -= DragStarted;
        dragTarget.OnDragEnded -= DragEnded;
        dragTarget.OnMiss -= Fail;
        StopAllCoroutines();
    }

    private void SetTargetDirection(bool cc) {
        // Counterclockwise is the same layout mirrored horizontally (x scale -1).
        transform.localScale = cc ? new Vector3(-1f, 1f, 1f) : Vector3.one;
    }

    public override void PlayIntro() {
        StartCoroutine(StartTargetAnimation());
    }

    private IEnumerator StartTargetAnimation() {
        yield return new WaitForEndOfFrame();
        dragTarget.ShowHitTimer(introDuration);
        dragTarget.EnableInteraction();
        // Set before the wait, so a drag started ahead of the beat is judged against this beat.
        startTime = Time.time + introDuration * introDisplayOffsetPercent;
        yield return new WaitForSeconds(introDuration * introDisplayOffsetPercent);
        dragTarget.ShowEnabled();
        // Interaction stays open for the full duration plus the remaining intro share after the
        // beat.
        yield return new WaitForSeconds(duration + (introDuration * (1f - introDisplayOffsetPercent)));
        dragTarget.DisableInteraction();
        yield return null;
    }

    private void DragStarted() {
        // Grades against a window of introDuration times tolerancePercentage either side of
        // startTime; e.g. a 1 s intro and 0.2 give plus or minus 0.2 s.
        float tolerance = introDuration * tolerancePercentage;
        if (Time.time < startTime - tolerance)
            state = TargetState.EARLY;
        else if (Time.time > startTime + tolerance)
            state = TargetState.LATE;
        else
            state = TargetState.PERFECT;
    }

    /// <summary>
    /// Every completed drag counts as a success here; failure comes only through the handle's
    /// OnMiss.
    /// </summary>
    private void DragEnded(Vector2 v) {
        dragTarget.OnDragStarted -= DragStarted;
        dragTarget.OnDragEnded -= DragEnded;
        dragTarget.OnMiss -= Fail;
        Success();
    }

    private void Success() {
        StopCoroutine(StartTargetAnimation());
        float score = 0f;
        if (state == TargetState.PERFECT) {
            dragTarget.ShowCorrect();
            score = GameData.Get.flickTargetScore;
        } else {
            dragTarget.ShowPartialCorrect();
            // Non-perfect timing earns the flick score scaled by the partial percentage.
            score = GameData.Get.flickTargetScore * GameData.Get.partialScorePercentage;
        }
        CompleteTarget(state, score);
    }

    private void Fail(TapTargetUI t) {
        dragTarget.OnDragStarted -= DragStarted;
        dragTarget.OnDragEnded -= DragEnded;
        dragTarget.OnMiss -= Fail;
        dragTarget.ShowMiss();
        CompleteTarget(TargetState.MISS, 0f);
    }
}
