/*
 * Counts scoreable moves, or hold and pose events when holdsLesson is set. On reaching
 * movesRequired it shows the success object and ends the lesson after the dismissal delay.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex {
    /// <summary>
    /// Trigger success after performing move x times.
    /// Optional category constraint.
    /// </summary>
    public class DanceLesson : Lesson {

        public int movesRequired;
        public List<MoveCategory> categoryLimits;
        public bool holdsLesson;
        int count;
        /// <summary>
        /// Replaces the base OnEnable and clears delayed at once, so EndLesson works as soon as
        /// success is reached.
        /// </summary>
        protected override void OnEnable() {
            count = 0;
            delayed = false;

            if (successObject) {
                successObject.SetActive(false);
            }

            if (character) {
                character.OnScoreableMovePerformed += OnScoreableMovePerformed;
                if (holdsLesson) {
                    character.OnHoldOrPose += OnHoldOrPose;
                }
            }
        }

        protected override void OnDisable() {
            if (character) {
                character.OnScoreableMovePerformed -= OnScoreableMovePerformed;
                character.OnHoldOrPose -= OnHoldOrPose;
            }
        }

        void OnScoreableMovePerformed(Sequence seq) {

            // Hold lessons ignore performed moves, and zero required moves disables counting here.
            if (movesRequired == 0 || holdsLesson) {
                return;
            }

            // With limits {STAND}, only STAND moves count; an empty list counts every move.
            if (categoryLimits.Count > 0) {
                for (int i = 0; i < categoryLimits.Count; ++i) {
                    if (seq.category == categoryLimits[i]) {
                        count++;
                        break;
                    }
                }

            } else {
                count++;
            }

            // Equality means Success fires once, on the exact move that reaches the target; later
            // moves push count past it.
            if (count == movesRequired) {
                Success();
            }
        }

        void OnHoldOrPose(SequenceRenderer.PausedType type) {
            count++;
            if (count == movesRequired) {
                Success();
            }
        }

        void Success() {

            if (lessonObject) {
                lessonObject.SetActive(false);
            }

            if (successObject) {
                successObject.SetActive(true);
            }

            Waiters.Wait(dismisalDelay, gameObject).Then(() => {
                EndLesson();
            });
        }
    }
}
