/*
 * A tutorial lesson that asks the player to perform, within one move category, the move each
 * controlTargets entry maps to, lighting one mark per target. Moves are detected either by polling
 * the character's current sequence each frame or through the character's triggered or performed
 * events, chosen by onMovePerformed. Both paths lead to Triggered, which starts TriggeredRoutine.
 * When practiceTime is positive, the move must be kept up for that long while a fill shows, and an
 * upkeep failure cancels it into the failed view. Otherwise the mark is set at once. When count
 * reaches the target count, the lesson unsubscribes, shows success, waits and ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    public class MarkedLesson : Lesson
    {   
        /// <summary>
        /// Matched by index with marks and fills. Triggered indexes marks and fills with a
        /// controlTargets index, and OnEnable walks fills by the marks count, so all three lists
        /// need matching lengths.
        /// </summary>
        public List<ControlType>    controlTargets;
        public List<GameObject>     marks;
        public List<GameObject>     fills;
        public MoveCategory         category;
        public float                practiceTime;
        public GameObject           lessonTextObject;
        public GameObject           triggeredObject;
        public GameObject           failedObject;
        public GameObject           moveSuccessObject;
        public GameObject           lessonStaticImage;
        public GameObject           animatedInstrutionObject;
        public bool                 enforceCorrectCategory = true;
        public bool                 onMovePerformed;
        /// <summary>
        /// Targets marked so far; the lesson completes when this equals controlTargets.Count.
        /// </summary>
        private int                 count;
        /// <summary>
        /// Index of the target whose fill is showing during timed practice, or -1 when none, so a
        /// cancel knows which fill to hide.
        /// </summary>
        private int                 current = -1;
        private bool                complete;
        /// <summary>
        /// True while the player is outside the lesson's category. It blocks polling in Update and
        /// makes OnMoveRegistered only look for a move back in the right category.
        /// </summary>
        private bool                wrongCategory;        
        /// <summary>
        /// Stays true while a target is being practiced, so polling does not retrigger it every
        /// frame. It is cleared when a non-final target finishes or on upkeep failure.
        /// </summary>
        private bool                triggered;
        private Coroutine           practiceCoroutine;

        /// <summary>
        /// Base OnEnable is not called here. Lesson state is reset on each enable, including
        /// complete, triggered, wrongCategory and current.
        /// </summary>
        protected override void OnEnable()
        {
            count = 0;
            delayed = false;
            complete = false;
            triggered = false;
            wrongCategory = false;
            current = -1;
            practiceCoroutine = null;
            
            if (successObject) successObject.SetActive(false);
            if (triggeredObject) triggeredObject.SetActive(false);
            if (failedObject) failedObject.SetActive(false);
            if (moveSuccessObject) moveSuccessObject.SetActive(false);
            if (lessonStaticImage) lessonStaticImage.SetActive(false);
            if (animatedInstrutionObject) animatedInstrutionObject.SetActive(false);
            for (int i = 0; i < marks.Count; i++)
            {
                marks[i].SetActive(false);
                fills[i].SetActive(false);
            }

            if (character)
            {
                // Only one of the two move events is subscribed. This matches Update, which stops
                // polling when onMovePerformed is set.
                if (onMovePerformed) character.OnScoreableMovePerformed += OnScoreableMovePerformed;
                else character.OnScoreableMoveTriggered += OnScoreableMoveTriggered;

                character.OnUpkeepFailure += OnUpkeepFailure;

                // If the character starts in another category, the lesson opens in the failed view
                // and waits. When both exist, the animated instruction replaces the static image.
                if (character.currentSequence.category != category)
                {
                    wrongCategory = true;
                    if (failedObject) failedObject.SetActive(true);
                    if (lessonTextObject) lessonTextObject.SetActive(true);
                    if (lessonStaticImage) lessonStaticImage.SetActive(true);
                    if (animatedInstrutionObject)
                    {
                        animatedInstrutionObject.SetActive(true);
                        if (lessonStaticImage) lessonStaticImage.SetActive(false);
                    }
                    return;
                }
            }
        }

        protected override void OnDisable()
        {
            if (character)
            {
                // Both move events are removed whichever one was added; removing a handler that
                // was never added does nothing in C#.
                character.OnScoreableMoveTriggered -= OnScoreableMoveTriggered;
                character.OnScoreableMovePerformed -= OnScoreableMovePerformed;
                character.OnUpkeepFailure -= OnUpkeepFailure;
            }
        }

        private void Update()
        {
            // In performed mode, targets are detected only through the event.
            if (onMovePerformed) return;

            if (character != null && character.currentSequence.category == category && !complete && !triggered && !wrongCategory)
            {
                for (int i = 0; i < controlTargets.Count; i++)
                {
                    ControlType c = controlTargets[i];

                    // The control is resolved to its move in this category and compared with the
                    // sequence the character is in. The first matching index in controlTargets
                    // wins.
                    if (character.currentSequence == MoveListUtil.FindMoveFromControlType(character.controlMap, c, category, true))
                    {
                        Debug.Log("Triggered from update");
                        Triggered(i);
                        break;
                    }
                }
            }
        }

        private void OnScoreableMoveTriggered(Sequence s, float t)
        {
            Debug.Log("Scoreable triggered " + s.name);
            OnMoveRegistered(s);
        }

        private void OnScoreableMovePerformed(Sequence s)
        {
            Debug.Log("Scoreable performed " + s.name);
            OnMoveRegistered(s);
        }

        /// <summary>
        /// The move event handlers pass the sequence here. With enforcement off, wrongCategory is
        /// cleared first, so a move in the lesson's category goes straight to target matching. Any
        /// other category still falls through to OnUpkeepFailure.
        /// </summary>
        private void OnMoveRegistered(Sequence s)
        {
            // If the lesson does not enforce the right category choice, then just continue like a normal lesson.
            if (!enforceCorrectCategory)
            {
                Debug.Log("Skip checking for wrong category");

                wrongCategory = false;
                
                if (failedObject) failedObject.SetActive(false);
                if (lessonTextObject) lessonTextObject.SetActive(true);
                if (animatedInstrutionObject)
                {
                    animatedInstrutionObject.SetActive(true);
                    if (lessonStaticImage) lessonStaticImage.SetActive(false);
                }
                else if (lessonStaticImage) lessonStaticImage.SetActive(true);
            }

            if (wrongCategory)
            {
                // A move back in the right category only restores the instruction view and does
                // not trigger a target itself. In triggered mode, Update's polling can pick up the
                // matching sequence on a later frame.
                if (s.category == category)
                {
                    Debug.Log("Access correct category.");
                    wrongCategory = false;

                    if (failedObject) failedObject.SetActive(false);
                    if (lessonTextObject) lessonTextObject.SetActive(true);
                    if (animatedInstrutionObject)
                    {
                        animatedInstrutionObject.SetActive(true);
                        if (lessonStaticImage) lessonStaticImage.SetActive(false);
                    }
                    else if (lessonStaticImage) lessonStaticImage.SetActive(true);
                }
            }
            else if (s.category == category)
            {
                for (int i = 0; i < controlTargets.Count; i++)
                {
                    ControlType c = controlTargets[i];

                    if (s == MoveListUtil.FindMoveFromControlType(character.controlMap, c, category, true))
                    {
                        Triggered(i);
                        break;
                    }
                }
            }
            else
            {
                Debug.Log("Wrong move category so cancel");
                // A wrong category reuses the upkeep reset. That reset only acts when practiceTime
                // is positive and the lesson is not complete.
                OnUpkeepFailure();
            }
        }

        /// <summary>
        /// Cancels a timed practice in progress and shows the failed view. Marks already earned and
        /// count are kept, so only the interrupted target must be redone. With practiceTime 0
        /// nothing happens here.
        /// </summary>
        private void OnUpkeepFailure()
        {
            if (practiceTime > 0 && !complete)
            {
                if (practiceCoroutine != null) StopCoroutine(practiceCoroutine);

                wrongCategory = true;
                triggered = false;
                if (current >= 0) fills[current].SetActive(false);
                current = -1;

                if (failedObject) failedObject.SetActive(true);
                if (moveSuccessObject) moveSuccessObject.SetActive(false);
                if (triggeredObject) triggeredObject.SetActive(false);
                if (animatedInstrutionObject)
                {
                    animatedInstrutionObject.SetActive(true);
                    if (lessonStaticImage) lessonStaticImage.SetActive(false);
                }
                else if (lessonStaticImage) lessonStaticImage.SetActive(true);

                Debug.Log("Reset lesson, upkeep fail");
            }
        }

        private void Triggered(int i)
        {
            Debug.Log("Triggered at " + i.ToString());
            triggered = true;

            // Stopping a running practice and hiding its fill keeps only one target practicing at
            // a time.
            if (practiceCoroutine != null)
            {
                StopCoroutine(practiceCoroutine);
                if (current >= 0) fills[current].SetActive(false);
            }

            // An already marked target starts nothing. It only shows the static image, and not
            // even that in the FREEZE category.
            if (!marks[i].activeSelf)
            {
                current = i;
                StartCoroutine(TriggeredRoutine(i));
            }
            else
            {
                if (lessonStaticImage && category != MoveCategory.FREEZE) lessonStaticImage.SetActive(true);
            }
        }

        /// <summary>
        /// If practiceTime is 0, the target is marked and counted here as soon as it is triggered.
        /// </summary>
        private IEnumerator TriggeredRoutine(int i)
        {
            if (triggeredObject) triggeredObject.SetActive(true);
            if (lessonTextObject) lessonTextObject.SetActive(false);
            if (lessonStaticImage) lessonStaticImage.SetActive(true);
            if (animatedInstrutionObject) animatedInstrutionObject.SetActive(false);
            
            // Yielding on the practice coroutine holds this routine until practice ends, so the
            // completion check below sees the updated count.
            if (practiceTime > 0)
            {
                practiceCoroutine = StartCoroutine(PracticeRoutine(i));
                yield return practiceCoroutine;
            }
            else
            {
                count++;
                current = -1;
                marks[i].SetActive(true);
                // After the last target, triggered stays true so polling cannot retrigger during
                // the dismissal wait.
                if (count != controlTargets.Count) triggered = false;
            }
            practiceCoroutine = null;
            
            // Example with three targets and practiceTime 0: the third distinct trigger raises
            // count to 3, which equals the target count, and the lesson completes. Unsubscribing
            // first keeps later moves or upkeep failures from resetting the finished lesson during
            // the delay.
            if (count == controlTargets.Count)
            {
                Debug.Log("Finished marked lesson");
                complete = true;

                if (character)
                {
                    character.OnScoreableMoveTriggered -= OnScoreableMoveTriggered;
                    character.OnScoreableMovePerformed -= OnScoreableMovePerformed;
                    character.OnUpkeepFailure -= OnUpkeepFailure;
                }

                if (moveSuccessObject) moveSuccessObject.SetActive(false);
                if (successObject) successObject.SetActive(true);

                // The success view stays up for the dismissal delay before EndLesson is called.
                yield return new WaitForSeconds(dismisalDelay);
                
                EndLesson();
            }
        }

        /// <summary>
        /// Example with practiceTime 2: the fill shows for 2 seconds, and only if nothing stops the
        /// coroutine in that time is the target marked and counted.
        /// </summary>
        private IEnumerator PracticeRoutine(int i)
        {
            Debug.Log("Timed practice start " + practiceTime.ToString());
            if (lessonStaticImage) lessonStaticImage.SetActive(false);
            fills[i].SetActive(true);
            yield return new WaitForSeconds(practiceTime);

            count++;
            current = -1;
            marks[i].SetActive(true);
            fills[i].SetActive(false);
            if (lessonStaticImage) lessonStaticImage.SetActive(true);

            Debug.Log("Practice complete.");
            if (triggeredObject) triggeredObject.SetActive(false);            
            if (moveSuccessObject) moveSuccessObject.SetActive(true);

            // For a non-final target, the move success view shows for one second before the text
            // returns and triggering is re-enabled. After the last target the flags stay as they
            // are and TriggeredRoutine completes the lesson.
            if (count != controlTargets.Count)
            {
                yield return new WaitForSeconds(1);
                if (lessonTextObject) lessonTextObject.SetActive(true);
                if (moveSuccessObject) moveSuccessObject.SetActive(false);

                triggered = false;
            }
        }
    }
}
