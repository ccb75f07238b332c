/*
 * Runs a cutscene whose screens are states on layer 0 of an Animator, with StoryPanel children.
 * Play arms every panel to start when enabled, sets the cutscene music and triggers the first
 * screen. After that, Next, fired by a UI button or the gamepad submit button, decides whether to
 * finish typing text, advance a screen, skip to the next keyframe, or finish. Finish hands control
 * back through the global state machine's Next event. Each Unity callback returns at once outside
 * play mode, because the component also runs in the editor.
 */
using UnityEngine.EventSystems;
using System;
using TMPro;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;
using DG.Tweening;

namespace com.galrarex
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(AudioSource))]
    [Serializable]
    public class StoryController : MonoBehaviour
    {

        /// <summary>
        /// Minimum number of seconds between two accepted Next calls, so a double press advances
        /// only once.
        /// </summary>
        const float ADVANCE_RATE_LIMIT = 0.25f;

        /// <summary>
        /// Each entry names a clip and a time in seconds within it. The lookup takes the first
        /// match after the current time, so entries must be in ascending time order for each clip.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        KeyframeData[] orderedKeyframes;

        [LazyLoadResource(typeof(AudioClip))]
        public string musicTrack;

        Animator animator;
        StoryPanel[] allPanels;
        StoryPanel lastPlayedPanel;
        public bool playOnStart = true;
        /// <summary>
        /// A screen counts as finished from 99% of its state. The keyframe and end-of-screen jumps
        /// land exactly on 0.99, so they enter this state.
        /// </summary>
        bool IsWaitingForAdvance { get { return animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.99f; } }
        bool IsWaitingForStart { get { return animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"); } }
        bool IsDone { get { return animator.GetCurrentAnimatorStateInfo(0).IsName("Done"); } }
        Button nextButton;
        float lastCallToNext;
        void Awake()
        {
            if (!Application.isPlaying)
                return;
            
            animator = GetComponent<Animator>();
            // This also finds inactive panels, which matters because Start deactivates all of
            // them.
            allPanels = Resources.FindObjectsOfTypeAll<StoryPanel>();
            nextButton = UnityEngine.Object.FindObjectOfType<Button>();
        }
        void Start()
        {
            if (!Application.isPlaying)
                return;
            
            Bind();
            allPanels.Each(p =>
            {
                p.gameObject.SetActive(false);
            });
            if (playOnStart)
                Waiters.Wait(0f).Then(Play);
            GameState.Get.ProcessAchievement(AchievementId.ROOFTOP);
        }
        void OnEnable()
        {
            if (!Application.isPlaying)
                return;
            
            GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
            if (nextButton)
                nextButton.onClick.AddListener(Next);
        }
        void OnDisable()
        {
            if (!Application.isPlaying)
                return;
            
            GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
            if (nextButton)
                nextButton.onClick.RemoveListener(Next);
        }
        
        public void Bind()
        {
            Bind(GameState.Get.GetUnlockedCharacters().Select(x => x.id).ToArray());
        }
        public void Bind(CharacterId[] crewIds)
        {
            foreach (var panel in Resources.FindObjectsOfTypeAll<StoryCrewPanel>())
            {
                Debug.Log(panel);
                panel.Bind(crewIds);
            }
        }
        public void Play()
        {
            gameObject.SetActive(true);
			
            foreach (var panel in allPanels)
            {
                panel.PlayOnEnable();
                panel.onPlay += (StoryPanel p) =>
                {
                    lastPlayedPanel = p;
                };
            }
            AudioManager.Get.SetCutsceneMusic(LazyLoadResourceUtils.ToResourcePath(musicTrack));
            // Pushing the timestamp 0.30 s ahead blocks Next until 0.55 s after Play (0.30 plus
            // the 0.25 limit).
            lastCallToNext = Time.time + 0.30f;
            NextScreen();
        }
        /// <summary>
        /// Animation Callback to finish the Cutscene
        /// </summary>
        public void Finish()
        {
            Debug.Log("Finish()");
            // Disabling the component runs OnDisable, which detaches gamepad and button input, so
            // further presses cannot call Finish again.
            enabled = false;
            CompleteAnimations(true);
            Waiters.Wait(0.5f).Then(() =>
            {
                Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Next");
            });
        }
        void NextScreen()
        {
            animator.SetTrigger("NextScreen");
        }
        void JumpToEndOfScreen()
        {
            // Restarts the current state at 99%, then completes the panel animations after a short
            // delay.
            var stateHash = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
            animator.Play(stateHash, 0, 0.99f);
            Waiters.Wait(0.1f).Then(() =>
            {
                foreach (var panel in gameObject.GetComponentsInChildren<StoryPanel>())
                {
                    panel.CompleteAnimation();
                }
            });
        }
        void CompleteAnimations(bool fade = false)
        {
            GetComponentsInChildren<StoryPanel>().Each(p =>
            {
                p.CompleteAnimation();
            });
        }
        void OnGamepadButtonPressed(PressedButton btn, int pid)
        {
            if (btn == GameData.Get.SubmitButton)
                Next();
        }
        public void Next()
        {
            if (Time.time - lastCallToNext < ADVANCE_RATE_LIMIT)
                return;
            lastCallToNext = Time.time;
            AudioManager.Get.PlaySoundEffect("FK_SFX_PAGE_NEXT_A");
            if (IsDone)
            {
                Finish();
            }
            else if (IsWaitingForStart || IsWaitingForAdvance)
            {
                // While any typing effect is still running, the first press completes it and a
                // second press advances.
                bool isTypingText = GetComponentsInChildren<FxTypeIn>().Any(fx => fx.isAnimating);
                if (isTypingText)
                {
                    CompleteAnimations(); 
                }
                else
                {
                    NextScreen();
                }
            }
            else
            { // Currently between keyframes; jump to next keyframe, or end of screen.
                JumpToNextKeyframe();
            }
        }
        void JumpToNextKeyframe()
        {
            CompleteAnimations();
            // The animation lands on the next keyframe if it comes before 99% of the state.
            // Otherwise it lands at 99%, so the next press counts as end of screen.
            var nextKeyframe = GetNextKeyframeTimeNormalized();
            float endOfTransition = 0.99f;
            if (nextKeyframe.HasValue)
            {
                if (nextKeyframe < endOfTransition)
                    endOfTransition = nextKeyframe.Value;
            }

            Debug.LogFormat("Jumping to next keyframe {0} {1}%",
                     nextKeyframe.HasValue ? "found at" : "not found, go to end at",
                     endOfTransition * 100.0f);

            animator.Play(animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, endOfTransition);
        }
        [Serializable]
        private class KeyframeData
        {
            public int clipIndex;
            public string clipName;
            public float keyframeTime;
            public override string ToString()
            {
                return string.Format("[KeyframeData state=#{0} {1} t={2}]", clipIndex, clipName, keyframeTime);
            }            
        }
        private float? GetNextKeyframeTimeNormalized()
        {
            if (orderedKeyframes == null)
                return null;

            var currentClip = animator.GetCurrentAnimatorClipInfo(0).FirstOrDefault();
            var currentState = animator.GetCurrentAnimatorStateInfo(0);

            string currentClipName = currentClip.clip.name;
            try
            {                
                // Times are compared in seconds. For example, normalizedTime 0.25 of a 4 s state
                // is 1 s, so a keyframe at 1.05 s is skipped by the 0.1 s margin, and one at 2 s
                // gives 2 / 4 = 0.5. First throws when nothing qualifies, and that case returns
                // null.
                float currentTime = currentState.normalizedTime * currentState.length;
                var nextKeyframe = orderedKeyframes.First(kd => kd.clipName == currentClipName && kd.keyframeTime > currentTime + 0.1f);
                return nextKeyframe.keyframeTime / currentClip.clip.length;
            }
            catch (InvalidOperationException)
            {
                Debug.Log("At the end already");
                return null;
            }
        }
    }
}
