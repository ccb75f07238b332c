/*
 * Runs an ordered list of tutorial steps, showing one lesson object at a time. StartTutorial
 * starts the metronome and the first step, and Initialize must come first so lessons receive the
 * player. A step ends when any lesson raises Lesson.OnEndLesson or its timer runs out. EndStep
 * then hides every lesson, mutes the player and either advances or finishes. Finishing records the
 * tutorial flag in saved game state, raises TutorialEnd and destroys this object.
 */
using com.galrarex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex
{
    public class Tutorial : MonoBehaviour
    {
        public static event Action TutorialEnd = delegate { };

        public TutorialFlag flag;
        public bool tutorialAudio;
        public List<TutorialStep> tutorial;

        private TutorialStep currentStep;
        /// <summary>
        /// Index of the next step to run. NextStep post-increments it, so during a step it is one
        /// past that step's index.
        /// </summary>
        private int currentIndex;
        private BeatMeter beatMeter;
        private Character player;
        private Sequence nextSequence;
        private bool hasStarted = false;

        private void OnEnable()
        {
            Debug.Log(string.Format("Tutorial {0} loaded.", name));
            HideAllLessons();

            Lesson.OnEndLesson += EndStep;
        }

        private void OnDisable()
        {
            Lesson.OnEndLesson -= EndStep;
        }

        public void Initialize(Character ch)
        {
            player = ch;
        }

        public void HideAllLessons()
        {
            for (int i = 0; i < tutorial.Count; i++)
            {
                if (tutorial[i].lessonObject) tutorial[i].lessonObject.gameObject.SetActive(false);
            }
        }

        public void StartTutorial()
        {
            Debug.Log("Starting Tutorial");

            hasStarted = true;

            if (tutorialAudio)
            {
                AudioManager.Get.SetTutorialAudio(true);
            }

            Singleton<GlobalSystem>.Instance.metronome.StartMetronome(4, 4, GlobalSystem.DEFAULT_BPM);
            beatMeter = FindObjectOfType<BeatMeter>();
            NextStep();
        }

        public bool HasStarted()
        {
            return hasStarted;
        }

        public void NextStep()
        {
            Debug.Log("step " + currentIndex);
            // There is no bounds check here. EndStep only calls this while steps remain, so the
            // list must have at least one step when StartTutorial calls it.
            currentStep = tutorial[currentIndex++];

            if (flag == TutorialFlag.BASICS)
            {
                // The slider counts the started step. With 4 steps, the first step sets it to 0.25
                // and the last to 1.
                if (beatMeter) beatMeter.songProgress.progressSlider.value = (float)currentIndex / (float)tutorial.Count;

                if (player)
                {
                    // Input is unmuted before the interrupt to standing is sent, then set below to
                    // the step's disableInput value.
                    if (currentStep.disableInput && player.commandController != null)
                    {
                        Debug.Log("Setting player to idle");
                        player.muteInput = false;
                        player.commandController.SendInterruptCommand(player.controlMap.standing, null);
                        player.RaiseResetToIdle();
                    }

                    player.muteInput = currentStep.disableInput;
                    player.showWarnings = currentStep.showWarnings;
                    player.vfx.gameObject.SetActive(currentStep.enableVFX);
                }

                // Exception for Freestyle Tutorial
                if (currentStep.type == TutorialType.FREESTYLE)
                {
                    player.muteInput = false;
                }
            }

            if (tutorialAudio)
            {
                AudioManager.Get.SetTutorialAudioLayers(currentStep.audioLayers);
            }

            if (currentStep.lessonObject)
            {
                currentStep.lessonObject.Initialize(player, currentStep.dismisalDelay);
                currentStep.lessonObject.gameObject.SetActive(true);
            }
            else
            {
                Debug.LogWarning("No lesson object found.");
            }
            
            // The step index is captured so a timer from a step that already ended another way
            // does nothing. For example, step index 2 captures 2, and its callback is ignored once
            // currentIndex has moved to 3.
            if (currentStep.timer > 0)
            {
                int stepIndex = currentIndex;
                Waiters.Wait(currentStep.timer, gameObject).Then(() => { if (currentIndex == stepIndex) EndStep(); });
            }
        }

        public void EndStep()
        {
            HideAllLessons();

            if (player)
            {
                // The player stays muted between steps until NextStep applies the next step's
                // setting.
                player.muteInput = true;
            }

            if (currentIndex < tutorial.Count)
            {
                NextStep();
            }
            else
            {
                EndTutorial();
            }
        }

        public void EndTutorial()
        {
            Debug.Log("EndTutorial");

            // The bitwise OR keeps flags already set by other tutorials.
            GameState.Get.tutorialFlags |= flag;
            GameState.Get.Save();

            TutorialEnd();

            Destroy(gameObject);
        }
    }
}
