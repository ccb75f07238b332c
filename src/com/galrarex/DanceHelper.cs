/*
 * Runs a beat-timed tutorial for one player during a round. It shows a tap instruction until the
 * player does a non-idle toprock or a downrock, then alt-tap and double-time instructions. After
 * those come freeze and power instructions, each skipped if already done, and each staying up
 * until that move is made. The round start event resets the progress flags and restarts the
 * sequence, and scoreable moves reported by the player set those flags. Chorus and song-end events
 * hide any instruction and set inChorus, which makes each later step wait until the chorus ends
 * plus 16 more beats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    public class DanceHelper : MonoBehaviour
    {
        public Text helpText;
        public GameObject instructionTap;
        public GameObject instructionAltTap;
        public GameObject instructionDoubleTime;
        public GameObject instructionPower;
        public GameObject instructionFreeze;

        Coroutine instructionCoroutine;
        Coroutine sequenceCoroutine;

        bool didAltTap;
        bool didTopRock;
        bool didDownRock;
        bool didPower;
        bool didFreeze;

        bool inChorus;

        Character player;

        /// <summary>
        /// Static Dance events are subscribed here and removed only in OnDestroy, so they keep
        /// firing while the object is disabled.
        /// </summary>
        void Awake()
        {
            HideAllInstructions();

            Dance.OnRoundStart += OnRoundStart;
            Dance.OnSongEnded += OnSongEnded;
            Dance.OnChorusBegan += OnChorusBegan;
            Dance.OnChorusEnded += OnChorusEnded;
        }

        /// <summary>
        /// The progress flags can only be set after this call; OnDestroy unsubscribes from the
        /// player only if one was set.
        /// </summary>
        public void Initialize(Character c)
        {
            player = c;
            player.animationController.OnCommandExecuted += OnCommandExecuted;
            player.OnScoreableMoveTriggered += OnScoreableMoveTriggered;
        }

        void OnDestroy()
        {
            Dance.OnRoundStart -= OnRoundStart;
            Dance.OnSongEnded -= OnSongEnded;
            Dance.OnChorusBegan -= OnChorusBegan;
            Dance.OnChorusEnded -= OnChorusEnded;

            if (player != null)
            {
                player.animationController.OnCommandExecuted -= OnCommandExecuted;
                player.OnScoreableMoveTriggered -= OnScoreableMoveTriggered;
            }
        }

        void OnRoundStart(PlayerId pid)
        {
            // Stops a sequence left over from an earlier round so two never run at once.
            if (sequenceCoroutine != null)
            {
                StopCoroutine(sequenceCoroutine);
                sequenceCoroutine = null;
            }
            didAltTap = false;
            didTopRock = false;
            didDownRock = false;
            didPower = false;
            didFreeze = false;
            inChorus = false;
            sequenceCoroutine = StartCoroutine(DanceHelperSequence());
        }

        void OnSongEnded()
        {
            HideAllInstructions();
            // Setting inChorus after the song ends holds any later step in its chorus wait.
            inChorus = true;
        }

        void OnChorusBegan()
        {
            HideAllInstructions();
            inChorus = true;
        }

        void OnChorusEnded(bool b)
        {
            inChorus = false;
        }

        void OnCommandExecuted(Command c)
        {
        }

        void OnScoreableMoveTriggered(Sequence seq, float transitionDuration)
        {
            // A toprock counts only when its subcategory is not IDLE; downrock, power and freeze
            // count for any subcategory.
            if (seq.category == MoveCategory.TOPROCK && seq.subCategory != SubCategory.IDLE)
            {
                didTopRock = true;
            }
            else if (seq.category == MoveCategory.DOWNROCK)
            {
                didDownRock = true;
            }
            else if (seq.category == MoveCategory.POWER)
            {
                didPower = true;
            }
            else if (seq.category == MoveCategory.FREEZE)
            {
                didFreeze = true;
            }
        }

        void ShowHelpText(string msg, float durationInBeats, float delayInBeats = 0f)
        {
            // Hiding first stops the running instruction coroutine, so a new message replaces the
            // old one, even an endless one; if instructions are disabled, nothing is shown.
            HideAllInstructions();
            if (GameState.Get.instructionsEnabled)
            {
                instructionCoroutine = StartCoroutine(AnimateHelpText(msg, durationInBeats, delayInBeats));
            }
        }

        void ShowInstruction(GameObject g, float durationInBeats, float delayInBeats = 0f)
        {
            HideAllInstructions();
            if (GameState.Get.instructionsEnabled)
            {
                instructionCoroutine = StartCoroutine(AnimateInstructions(g, durationInBeats, delayInBeats));
            }
        }

        void HideAllInstructions()
        {
            if(instructionCoroutine != null)
            {
                StopCoroutine(instructionCoroutine);
                instructionCoroutine = null;
            }

            helpText.gameObject.SetActive(false);

            instructionTap.SetActive(false);
            instructionAltTap.SetActive(false);
            instructionDoubleTime.SetActive(false);
            instructionPower.SetActive(false);
            instructionFreeze.SetActive(false);
        }

        IEnumerator AnimateHelpText(string msg, float durationInBeats, float delayInBeats)
        {
            if(delayInBeats > 0)
            {
                yield return new WaitForSeconds(delayInBeats * GlobalSystem.Instance.metronome.TimePerBeat);
            }

            helpText.text = msg;
            helpText.gameObject.SetActive(true);

            float t = 0;

            // A negative duration keeps the text up until HideAllInstructions stops this
            // coroutine. Otherwise it stays for durationInBeats beats, re-reading the beat length
            // each frame: 2 beats at 0.5 seconds per beat is about 1 second.
            while(durationInBeats < 0 || t < durationInBeats * GlobalSystem.Instance.metronome.TimePerBeat)
            {
                t += Time.deltaTime;
                yield return null;
            }

            helpText.gameObject.SetActive(false);
        }

        IEnumerator AnimateInstructions(GameObject g, float durationInBeats, float delayInBeats)
        {
            if (delayInBeats > 0)
            {
                yield return new WaitForSeconds(delayInBeats * GlobalSystem.Instance.metronome.TimePerBeat);
            }

            g.SetActive(true);

            float t = 0;

            // Same timing rule as AnimateHelpText: a negative duration means the object stays
            // shown until something replaces or hides it.
            while (durationInBeats < 0 || t < durationInBeats * GlobalSystem.Instance.metronome.TimePerBeat)
            {
                t += Time.deltaTime;
                yield return null;
            }

            g.SetActive(false);
        }

        IEnumerator DanceHelperSequence()
        {
            //Tutorial 1... let's start by perfoming toprock with the tap a foot button.
            ShowInstruction(instructionTap, -1, 0);
            // The tap instruction has no end of its own. After a two-beat pause the sequence polls
            // each frame for the first toprock or downrock, and the "Good!" text then replaces the
            // instruction.
            yield return new WaitForSeconds(2.0f * GlobalSystem.Instance.metronome.TimePerBeat);
            while (!didTopRock && !didDownRock)
            {
                yield return null;
            }
            ShowHelpText("Good!", 2.0f, 0);

            // Waits 16 beats, four bars of four, before the next step.
            yield return new WaitForSeconds(4 * 4 * GlobalSystem.Instance.metronome.TimePerBeat);
            if(!didAltTap)
            {
                // Chorus wait: hold frame by frame until the chorus ends, then allow another 16
                // beats before the next instruction.
                if (inChorus)
                {
                    while (inChorus)
                    {
                        yield return null;
                    }
                    yield return new WaitForSeconds(4 * 4 * GlobalSystem.Instance.metronome.TimePerBeat);
                }
                // The instruction lasts 12 beats, and the sequence waits those 12 plus 16 more.
                ShowInstruction(instructionAltTap, 12, 0);
                yield return new WaitForSeconds(12 * GlobalSystem.Instance.metronome.TimePerBeat);

                yield return new WaitForSeconds(4 * 4 * GlobalSystem.Instance.metronome.TimePerBeat);
            }



            if (inChorus)
            {
                while (inChorus)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(4 * 4 * GlobalSystem.Instance.metronome.TimePerBeat);
            }
            ShowInstruction(instructionDoubleTime, 12, 0);
            yield return new WaitForSeconds(12 * GlobalSystem.Instance.metronome.TimePerBeat);

            // 48 beats, three groups of 16, pass after the double-time instruction.
            yield return new WaitForSeconds(3 * 4 * 4 * GlobalSystem.Instance.metronome.TimePerBeat);

            if(!didFreeze)
            {
                if (inChorus)
                {
                    while (inChorus)
                    {
                        yield return null;
                    }
                    yield return new WaitForSeconds(4 * 4 * GlobalSystem.Instance.metronome.TimePerBeat);
                }
                // Shown until a freeze is made; the two-beat pause runs before the flag is
                // checked.
                ShowInstruction(instructionFreeze, -1, 0);
                yield return new WaitForSeconds(2 * GlobalSystem.Instance.metronome.TimePerBeat);
                while (!didFreeze)
                {
                    yield return null;
                }
                ShowHelpText("Good!", 2.0f, 0);
            }

            if(!didPower)
            {
                if (inChorus)
                {
                    while (inChorus)
                    {
                        yield return null;
                    }
                    yield return new WaitForSeconds(4 * 4 * GlobalSystem.Instance.metronome.TimePerBeat);
                }
                // Same pattern as the freeze step, followed by a final 16-beat wait.
                ShowInstruction(instructionPower, -1, 0);
                yield return new WaitForSeconds(2 * GlobalSystem.Instance.metronome.TimePerBeat);
                while (!didPower)
                {
                    yield return null;
                }
                ShowHelpText("Good!", 2.0f, 0);
                yield return new WaitForSeconds(4 * 4 * GlobalSystem.Instance.metronome.TimePerBeat);
            }
        }
    }
}
