/*
 * Runs one tutorial step that passes when the character performs a target move, chosen by control
 * and category, or any move in a category. The move can be triggered, or held as the current move
 * for long enough. OnEnable checks the starting state and subscribes to the character's trigger
 * and upkeep-failure events; those handlers and Update call Success or RestartLesson. Success runs
 * a coroutine that waits out the hold delay, an optional timed practice and the dismissal delay
 * before EndLesson. A wrong move can switch to the failed object until a move from
 * startingCategory is triggered.
 */
using System.Collections;
using UnityEngine;

namespace com.galrarex {

    /// <summary>
    ///  instruct the player on performing a specific control input or category
    /// that sequence moves or new sequences are available check for success.
    /// </summary>
    public class ControlLesson : Lesson {

        public ControlType control;
        public MoveCategory category;
        public bool forcePerform;
        public float practiceTime;

        /// <summary>
        /// When false, idle moves from another category are tolerated instead of counting as
        /// failures.
        /// </summary>
        public bool failOnIdle = true;

        public GameObject lessonTextObject;
        public GameObject finalSuccessObject;
        public GameObject failedObject;
        public MoveCategory startingCategory;
        Sequence seq;
        float duration;

        bool successTriggered;
        bool practiceComplete;

        Sequence lastSequence;

        bool wrongCategory;

        /// <summary>
        /// Seconds before delayed clears; SuccessRoutine waits on that.
        /// </summary>
        float lessonHoldDelay = 1.0f;
        /// <summary>
        /// Seconds that duration must exceed in Update before the current move is accepted without
        /// a new trigger.
        /// </summary>
        float alreadyInMoveDelay = 2.0f;
        Coroutine practiceCoroutine;
        Coroutine successCoroutine;

        /// <summary>
        /// Overrides the base without calling it, so the base gamepad shortcut and nextObject
        /// handling are not set up here. Also, delayed clears after lessonHoldDelay rather than
        /// dismisalDelay.
        /// </summary>
        protected override void OnEnable() {
            successTriggered = false;
            practiceComplete = false;
            wrongCategory = false;
            if (successObject) {
                successObject.SetActive(false);
            }

            if (finalSuccessObject) {
                finalSuccessObject.SetActive(false);
            }

            if (failedObject) {
                failedObject.SetActive(false);
            }

            Waiters.Wait(lessonHoldDelay, gameObject).Then(() => {
                delayed = false;
            });

            if (character) {
                Debug.Log("current "+character.currentSequence.name);
                // With failOnIdle set, an idle or falling move, or one outside startingCategory,
                // starts the lesson in the failed state. Without it, only a non-idle move outside
                // startingCategory does.
                if (failedObject && startingCategory != MoveCategory.NONE) {
                    if ((!failOnIdle && character.currentSequence.category != startingCategory && character.currentSequence.subCategory != SubCategory.IDLE)
                        || ( failOnIdle && (character.currentSequence.category != startingCategory || character.currentSequence.subCategory == SubCategory.IDLE || character.currentSequence.subCategory == SubCategory.FALL))
                        ) {
                        wrongCategory = true;
                        if (failedObject) {
                            failedObject.SetActive(true);
                        }

                        if (lessonObject) {
                            lessonObject.SetActive(false);
                        }
                    }
                }

                if (control != ControlType.UNKNOWN && category != MoveCategory.NONE) {
                    // A null result leaves matching to the category and control-type checks.
                    seq = MoveListUtil.FindMoveFromControlType(character.controlMap, control, category, true);
                    if (seq != null) {
                        Debug.Log("Lesson for " + seq.name);
                    }
                }

                if (control == ControlType.A && category == MoveCategory.STAND) {
                    // Input is ignored for half a second after a stand A lesson is enabled.
                    character.muteInput = true;
                    Waiters.Wait(0.5f, gameObject).Then(() => {
                        character.muteInput = false;
                    });
                }

                character.OnScoreableMoveTriggered += OnScoreableMoveTriggered;
                character.OnUpkeepFailure += OnUpkeepFailure;
            }
        }

        protected override void OnDisable() {

            if (character) {
                character.OnScoreableMoveTriggered -= OnScoreableMoveTriggered;
                character.OnUpkeepFailure -= OnUpkeepFailure;
            }
        }

        void Update() {

            // Passive check for a move the character is already in. It runs only while no success
            // or practice is pending, and duration keeps growing across frames until RestartLesson
            // zeroes it.
            if (!forcePerform && !successTriggered && !practiceComplete && character != null && character.currentSequence.next == null) {
                duration += Time.deltaTime;
                if (duration > alreadyInMoveDelay) {
                    // && binds tighter than ||: either the current move is seq, or control is
                    // UNKNOWN and the move's category matches.
                    if (seq != null && seq == character.currentSequence || control == ControlType.UNKNOWN && character.currentSequence.category == category) {
                        Debug.Log("Found assigned seq or valid category " + character.currentSequence.name);
                        Success();
                    } 
                    else if (category == MoveCategory.NONE && lastSequence != character.currentSequence) {
                        lastSequence = character.currentSequence;
                        // Passes if the current move is the one the lookup returns for control
                        // within that move's own category.
                        if (lastSequence == MoveListUtil.FindMoveFromControlType(character.controlMap, control, lastSequence.category, true)) {
                            Debug.Log("Found valid control type");
                            Success();
                        }
                    }
                }
            }
        }

        void OnScoreableMoveTriggered(Sequence s, float t) {

            // Once practice completes, further moves cannot restart or fail the lesson.
            if (practiceComplete) {
                return;
            }

            // While in the failed state, only a move from startingCategory restores the lesson
            // view; other moves are ignored here.
            if (wrongCategory && failedObject && startingCategory != MoveCategory.NONE) {
                if (s.category == startingCategory) {
                    wrongCategory = false;
                    failedObject.SetActive(false);
                    if (lessonObject) {
                        lessonObject.SetActive(true);
                    }
                }
            }
            else if (seq != null && seq == s || control == ControlType.UNKNOWN && s.category == category) {
                Debug.Log("Triggered valid sequence. "+s.name);
                Success();
            }
            else if (category == MoveCategory.NONE) {
                Debug.Log("Check control type on trigger.");
                if( s == MoveListUtil.FindMoveFromControlType(character.controlMap, control, s.category, true)) {
                    Success();
                }
            }

            else if (s.category != category && (failOnIdle || (s.subCategory != SubCategory.IDLE))) {
                Debug.Log("Triggered move from wrong category");
                RestartLesson();
                ShowFailLesson();
            }
            else {
                Debug.Log("Sequence not a match");
                RestartLesson();
            }
        }

        void OnUpkeepFailure() {
            if (practiceComplete) {
                return;
            }

            // Only lessons with a practice time react, and only until the final success object is
            // showing.
            if ((!finalSuccessObject || !finalSuccessObject.activeSelf) && practiceTime > 0) {
                RestartLesson();
                if (failOnIdle) {
                    ShowFailLesson();
                }
                Debug.Log("Reset lesson, upkeep fail");
            }
        }

        void ShowFailLesson() {
            if (failedObject) {
                if (lessonObject) {
                    lessonObject.SetActive(false);
                }
                failedObject.SetActive(true);
            }
            wrongCategory = true;
        }

        void RestartLesson() {
            // Stopping the success routine and its practice coroutine means a restarted lesson
            // cannot finish from the earlier attempt.
            if (successCoroutine != null) {
                StopCoroutine(successCoroutine);
                successCoroutine = null;
            }
            if (practiceCoroutine != null) {
                StopCoroutine(practiceCoroutine);
            }

            if (successObject) {
                successObject.SetActive(false);
            }

            // Zeroing duration makes the passive check in Update wait the full alreadyInMoveDelay
            // again.
            duration = 0;
            successTriggered = false;
            wrongCategory = false;

            if (failedObject) {
                failedObject.SetActive(false);
            }

            if (lessonObject) {
                lessonObject.SetActive(true);
            }

            if (lessonTextObject) {
                lessonTextObject.SetActive(true);
            }
        }

        void Success() {
            // Repeated matches start only one success coroutine until RestartLesson clears the
            // flag.
            if (successTriggered) {
                return;
            }

            successTriggered = true;
            successCoroutine = StartCoroutine(SuccessRoutine());
        }

        IEnumerator SuccessRoutine() {
            // Waits until the OnEnable hold delay has passed, so an immediate match still shows
            // success afterwards.
            while (delayed) {
                yield return null;
            }

            if (successObject) {
                successObject.SetActive(true);
            }

            if (practiceTime > 0) {
                practiceCoroutine = StartCoroutine(PracticeRoutine());
                // Suspends here until practice finishes; RestartLesson stops this routine along
                // with it.
                yield return practiceCoroutine;
            }

            practiceComplete = true;

            if (lessonObject) {
                lessonObject.SetActive(false);
            }

            Debug.Log("Success, play out delay then end.");
            // EndLesson only raises the end event when delayed is false, which the wait above
            // ensures.
            yield return new WaitForSeconds(dismisalDelay);
            EndLesson();
        }

        /// <summary>
        /// Swaps the success object for the final success object once practiceTime seconds pass. A
        /// visible final success object also stops OnUpkeepFailure from restarting.
        /// </summary>
        IEnumerator PracticeRoutine() {
            Debug.Log("Timed practice start "+practiceTime);
            if (lessonTextObject) {
                lessonTextObject.SetActive(false);
            }
            yield return new WaitForSeconds(practiceTime);
            Debug.Log("Practice complete.");

            if (successObject) {
                successObject.SetActive(false);
            }

            if (finalSuccessObject) {
                finalSuccessObject.SetActive(true);
            }
        }
    }
}
