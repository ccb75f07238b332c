/*
 * Debug version of RhythmDance for checking busking timing. Each RhythmTarget.OnDebugHit adds its
 * timing difference to a running average and a log row. The scrub widget and debug panel appear
 * when the dance starts. EndDance does not call the base: it stops coroutines, logs the early,
 * late and perfect busking counts and shows a restart button, without raising OnDanceEnd. Restart
 * clears the log and runs Initialize again.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using SonicBloom.Koreo;
using DarkTonic.MasterAudio;

namespace com.galrarex {
    // Customized funciton for BUSKING
    public class DebugRhythmDance : RhythmDance {
        public GameObject debugPanel, debugLog;
        public Text textPrefab;
        public Text average;
        public Button restart;
        
        private ScrubTrackWidget scrubber;

        /// <summary>
        /// Running sum and count of hit timing differences; the count is a float so the average
        /// divides without integer truncation.
        /// </summary>
        private float diffSum = 0;
        private float diffTotal = 0;

        //=============================================================================
        
        protected override void OnEnable() {
            // Counters are zeroed each time the component is enabled, so the average covers only
            // this run.
            diffSum = 0;
            diffTotal = 0;

            RhythmTarget.OnDebugHit += OnDebugHit;
            restart.onClick.AddListener(Restart);
            
            base.OnEnable();
            // After the base, so RhythmDance has made the input controller when this runs.
            Dance.OnSongStarted += DebugSongStarted;
        }
        
        protected override void OnDisable() {
            RhythmTarget.OnDebugHit -= OnDebugHit;
            restart.onClick.RemoveListener(Restart);
            Dance.OnSongStarted -= DebugSongStarted;

            base.OnDisable();
        }

        protected override void Initialize() {
            base.Initialize();

            debugPanel.SetActive(false);
            restart.gameObject.SetActive(false);

            // The scrubber is found, hidden and activated during setup, and StartDance shows it.
            scrubber = FindObjectOfType<ScrubTrackWidget>();
            scrubber.Show(false);
            scrubber.gameObject.SetActive(true);
        }

        /// <summary>
        /// Subscribed to Dance.OnSongStarted, so it runs on each "START" cue.
        /// </summary>
        private void DebugSongStarted() {
            // forces continuation into next phase upon input
            inputController.debugMode = true;
        }
        
        protected override void StartDance() {
            scrubber.Show(true);
            debugPanel.SetActive(true);            
            base.StartDance();
        }

        /// <summary>
        /// With diffs 0.02 and -0.01, the sum is 0.01 and the count is 2, so the average shows
        /// "0.00500".
        /// </summary>
        private void OnDebugHit(float diff, TargetState state) {
            diffSum += diff;
            diffTotal++;
            average.text = (diffSum/diffTotal).ToString("F5");

            Text hitLog = Instantiate(textPrefab);
            hitLog.transform.parent = debugLog.transform;
            hitLog.text = state.ToString() + ": " + diff.ToString();
        }

        protected override void EndDance() {
            StopAllCoroutines();

            // Stats.Get is read for each busking counter, so these logs assume the player's stats
            // hold all three types.
            Debug.Log("EARLY: " + playerCharacter.stats.Get(Statistic.StatisticType.BUSKING_EARLY_COUNT).value);
            Debug.Log("LATE: " + playerCharacter.stats.Get(Statistic.StatisticType.BUSKING_LATE_COUNT).value);
            Debug.Log("PERFECT: " + playerCharacter.stats.Get(Statistic.StatisticType.BUSKING_PERFECT_COUNT).value);

            restart.gameObject.SetActive(true);
        }

        /// <summary>
        /// Calls Initialize directly rather than base.Restart, so the characters are not Reset
        /// here.
        /// </summary>
        protected override void Restart() {
            // delete the stored values
            int count = debugLog.transform.childCount;
            // Walks from the last child down to index 1, so the child at index 0 stays in the log.
            for(int i=count-1; i>0; i--) {
                Destroy(debugLog.transform.GetChild(i).gameObject);
            }

            // reset ui
            average.text = "0.00000";
            diffSum = 0;
            diffTotal = 0;

            // start again
            Initialize();
        }
    }
}
