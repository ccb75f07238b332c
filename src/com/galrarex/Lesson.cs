/*
 * Base lesson that hides the next and success objects on enable, then shows the next object and
 * clears delayed after dismisalDelay. It also lets A, B, X or Y end the lesson. EndLesson raises
 * the static OnEndLesson event only once delayed is false.
 */
using System;
using System.Linq;
using UnityEngine;

namespace com.galrarex {
    /// <summary>
    /// Base class for lessons.
    /// Handles disabling activation until dismisal time has elapsed.
    /// Handles showing the next object once the delay has elapsed.
    /// </summary>
    public class Lesson : MonoBehaviour {

        protected bool delayed = true;
        public GameObject lessonObject;
        public GameObject nextObject;
        public GameObject successObject;

        protected Character character;
        protected float dismisalDelay;

        /// <summary>
        /// Starts with an empty delegate, so invoking it with no subscribers does not throw.
        /// </summary>
        public static event Action OnEndLesson = delegate { };

        protected virtual void OnEnable() {
            if (nextObject) {
                nextObject.SetActive(false);
            }

            if (successObject) {
                successObject.SetActive(false);
            }

            GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
            // Uses the dismisalDelay present at enable time, so Initialize has to run before the
            // object is enabled for its delay to apply.
            Waiters.Wait(dismisalDelay, gameObject).Then(() => {
                if (nextObject) {
                    nextObject.SetActive(true);
                }

                delayed = false;
            });
        }

        protected virtual void OnDisable() {
            GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
        }

        public void Initialize(Character c, float delay) {
            character = c;
            dismisalDelay = delay;
        }

        void OnGamepadButtonPressed(PressedButton button, int cid) {
            switch (button) {
                case PressedButton.A:
                case PressedButton.B:
                case PressedButton.X:
                case PressedButton.Y:
                    // Face buttons do nothing while the options screen is open.
                    if (BaseDialog.activeDialogues.Any(t => t.name == "OptionsScreen")) {
                        return;
                    }
                    EndLesson();
                    break;
            }
        }

        protected void EndLesson() {
            if(!delayed) {
                OnEndLesson();
            }
        }
    }
}
