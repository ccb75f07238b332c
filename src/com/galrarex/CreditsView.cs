/*
 * Plays the credits screen: after a zero wait it starts the cutscene music, pauses for
 * initialPause seconds, then tweens the ScrollRect's vertical position from 0 to 1 over
 * totalScrollDurationSec. Holding submit speeds up time by fastForwardFactor, and cancel jumps the
 * tween to its end. Either way, OnScrollComplete restores the time scale, fades the CanvasGroup
 * out and sends Next to the global state machine.
 */
using com.galrarex;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.galrarex {
    public class CreditsView : UIBehaviour {
        // user set in the inspector
        public float initialPause = 3;
        public float totalScrollDurationSec = 10;
        public float fastForwardFactor = 8;
        public float endDelayBeforeClosing = 2;
        
        [UnityNotNull]
        public UnityEngine.UI.ScrollRect scroller;

        // Private internal variables
        private GamepadInputHoldHelper heldButtons;
        private Tweener                 scrollTween;

        protected override void Start() {
            Debug.Log("starting credits");
            
            heldButtons = new GamepadInputHoldHelper(GameData.Get.SubmitButton);
            heldButtons.OnGamepadButtonHoldStateChange += OnGamepadGamepadHoldStateChanged;

            GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
            // Starts at the bottom, since 0 is the bottom of Unity's normalized scroll position.
            scroller.verticalNormalizedPosition = 0;

            Waiters.Wait(0, null)
                .Then(() => {
                    AudioManager.Get.SetCutsceneMusic("StoryLoops/FK_STORY_09_ROOFTOP");
                })
                .ThenWait(initialPause)
                .Then(() => {
                    scrollTween = DOTween.To(() => scroller.verticalNormalizedPosition,
                            (value) => {
                                scroller.verticalNormalizedPosition = value;
                            }, 1, totalScrollDurationSec)
                        .SetEase(Ease.Linear)
                        .OnComplete(OnScrollComplete);
                });  
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            
            // it is important one way or another to make sure the time scale is set back to a sane value
            Time.timeScale = 1;

            GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
            heldButtons.OnGamepadButtonHoldStateChange -= OnGamepadGamepadHoldStateChanged;
            heldButtons.Dispose();
        }

        private void OnScrollComplete() {
            Debug.Log("DONE CREDITS!");
            
            Time.timeScale = 1;

            // With the hold handler gone, a held submit no longer speeds up the fade; the press
            // handler stays subscribed until OnDestroy.
            heldButtons.OnGamepadButtonHoldStateChange -= OnGamepadGamepadHoldStateChanged;

            GetComponent<CanvasGroup>().DOFade(0, endDelayBeforeClosing).OnComplete(ExitCredits);
        }

        private void ExitCredits() {
            GlobalSystem.Instance.GlobalFSM.SendEvent("Next");
        }

        //---------------- input stuff
        
        private void OnGamepadGamepadHoldStateChanged(PressedButton pressedButton, bool b) {
            if (pressedButton == GameData.Get.SubmitButton) {
                // The time scale speeds the tween as well: a 10 s scroll held throughout at factor
                // 8 takes 1.25 s of real time.
                Time.timeScale = b ? fastForwardFactor : 1;
            }
        }
        
        private void OnGamepadButtonPressed(PressedButton pressedButton, int i) {
            // Until the pause ends, scrollTween is null and cancel does nothing; Complete(true)
            // runs OnComplete, so OnScrollComplete begins at once.
            if (GameData.Get.IsCancel(pressedButton) && scrollTween != null) {
                scrollTween.Complete(true);
            }
        }
    }
}
