/*
 * Runs a directional flick target: an arrow is turned to the required direction, the drag handle
 * opens on a timed intro, the start of the drag is graded early, perfect or late, and the drag's
 * end succeeds only if its rounded direction matches. Any outcome removes the handle's three
 * handlers before the result is reported.
 */
using System.Collections;
using com.galrarex;
using UnityEngine;

public class FlickTarget : RhythmTarget {
    [Header("Tap Target Variables")]
    public DragTargetUI dragTarget;
    public GameObject directionContainer;

    private Vector2 dir;
    private TargetState state;

    private void OnEnable() {
        dragTarget.transform.localPosition = Vector3.zero;
        dragTarget.OnDragStarted += DragStarted;
        dragTarget.OnDragEnded += DragEnded;
        dragTarget.OnMiss += Fail;
        if (autoPlayDebug) {
            SetTargetDirection(Vector2.left);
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

    public void SetTargetDirection(Vector2 v) {
        dir = v;
        // Only the four axis directions rotate the arrow; any other vector is stored but leaves
        // the rotation unchanged.
        if (v == Vector2.down) {
            directionContainer.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
        } else if (v == Vector2.up) {
            directionContainer.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
        } else if (v == Vector2.left) {
            directionContainer.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
        } else if (v == Vector2.right) {
            directionContainer.transform.localEulerAngles = Vector3.zero;
        }
    }

    public override void PlayIntro() {
        StartCoroutine(StartTargetAnimation());
    }

    private IEnumerator StartTargetAnimation() {
        yield return null;
        dragTarget.ShowHitTimer(introDuration);
        dragTarget.EnableInteraction();
        // The perfect moment is the end of the full intro, although the handle already shows
        // enabled after the offset share of it.
        startTime = Time.time + introDuration;
        yield return new WaitForSeconds(introDuration * introDisplayOffsetPercent);
        dragTarget.ShowEnabled();
        yield return new WaitForSeconds(duration + (introDuration * (1f - introDisplayOffsetPercent)));
        dragTarget.DisableInteraction();
        yield return null;
    }

    private void DragStarted() {
        float tolerance = introDuration * tolerancePercentage;
        if (Time.time < startTime - tolerance)
            state = TargetState.EARLY;
        else if (Time.time > startTime + tolerance)
            state = TargetState.LATE;
        else
            state = TargetState.PERFECT;
    }

    private void DragEnded(Vector2 v) {
        dragTarget.OnDragStarted -= DragStarted;
        dragTarget.OnDragEnded -= DragEnded;
        dragTarget.OnMiss -= Fail;
        // Rounding accepts flicks within 30 degrees of an axis: (0.9,0.44) becomes (1,0), while a
        // diagonal (0.71,0.71) becomes (1,1) and fails; a zero delta normalizes to (0,0) and fails
        // too.
        Vector2 input = new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
        if (input == dir)
            Success();
        else
            Fail(dragTarget);
    }

    private void Success() {
        Debug.Log("Target Success");
        StopCoroutine(StartTargetAnimation());

        float score = 0f;
        // Only PERFECT timing earns the full score and the good sound; early or late still
        // succeeds with the partial share.
        if (state == TargetState.PERFECT) {
            dragTarget.ShowCorrect();
            AudioManager.Get.PlaySoundEffect("FK_SFX_A33_RHYTHMTARGET_FLICK_GOOD");
            score = GameData.Get.flickTargetScore;
        } else {
            dragTarget.ShowPartialCorrect();
            AudioManager.Get.PlaySoundEffect("FK_SFX_A32_RHYTHMTARGET_FLICK_OKAY");
            score = GameData.Get.flickTargetScore * GameData.Get.partialScorePercentage;
        }
        CompleteTarget(state, score);
    }

    private void Fail(TapTargetUI t) {
        // Also reached from DragEnded on a wrong direction, after the handlers are already
        // removed; removing them again has no effect.
        dragTarget.OnDragStarted -= DragStarted;
        dragTarget.OnDragEnded -= DragEnded;
        dragTarget.OnMiss -= Fail;
        dragTarget.ShowMiss();
        CompleteTarget(TargetState.MISS, 0f);
    }
}
