/*
 * Drives a VU meter that pulses with the beat, and shows pooled score popups for a player's funk
 * bonuses. firstTick is set when a song starts and moved to the metronome's last tick on step one.
 * LateUpdate turns the phase within the current beat into a fill that peaks at the beat boundary,
 * and UpdateVUMeters lights that share of notches on both sides. Initialize must supply the player
 * before the component is enabled, so bonuses are subscribed, and before ShowPlayerIcon is called.
 */
using UnityEngine.UI;
using UnityEngine;
using Rewired;
using System;
using DG.Tweening;

namespace com.galrarex {
    public class BeatMeter : MonoBehaviour {
        public Transform VUMeterLeft;
        public Transform VUMeterRight;
        public Image VUMeterCenter;

        public Color VUMeterRed = Color.red;
        public Color VUMeterYellow = Color.yellow;
        public Color VUMeterGreen = Color.green;

        public Color VUMeterRedOff = Color.red;
        public Color VUMeterYellowOff = Color.yellow;
        public Color VUMeterGreenOff = Color.green;
        
        public float pulsingIndicatorDuration = 0.2f;
        public BonusVisual   funkBonusPrefab;
        public Text DebugTextLabel;
        public SongProgressDisplay songProgress;
        public Image playerIcon;

        public enum BeatMeterMode
        {
            STOPPED,
            COUNTDOWN,
            DANCE,
            CHORUS,
        }

        BeatMeterMode beatMeterMode = BeatMeterMode.STOPPED;
        Image[] VUMeterNotchesLeft;
        Image[] VUMeterNotchesRight;
        Character  player;
        float      firstTick;
        BonusVisualPooler funkBonusPooler;

        private void Awake() {
            songProgress.gameObject.SetActive(false);
            songProgress.progressSlider.handleRect.gameObject.SetActive(false);
            playerIcon.gameObject.SetActive(false);
            
            funkBonusPooler = new BonusVisualPooler(2, funkBonusPrefab, VUMeterCenter.transform);

            // Inactive children are included; UpdateVUMeters indexes both arrays with the same i,
            // so the right side needs at least as many notches as the left.
            VUMeterNotchesLeft = VUMeterLeft.GetComponentsInChildren<Image>(true);
            VUMeterNotchesRight = VUMeterRight.GetComponentsInChildren<Image>(true);
            // Reversing puts the left hierarchy's last Image at index 0, so walking both arrays
            // with one index runs the two sides in opposite hierarchy orders.
            Array.Reverse(VUMeterNotchesLeft);
        }

        public void Initialize(Character p) {
            player = p;
        }

        public void ShowPlayerIcon() {
            playerIcon.sprite = player.config.portraitSprite;
            playerIcon.gameObject.SetActive(true);
        }

        private void OnEnable() {
            GlobalSystem.Instance.metronome.OnTick += OnTick;
            if (player)
                player.scoring.OnFunkBonus += ShowMusicalityBonus;
            Dance.OnSongStarted += OnSongStarted;
        }

        private void OnDisable() {
            if (GlobalSystem.Instance != null && GlobalSystem.Instance.metronome != null) {
                GlobalSystem.Instance.metronome.OnTick -= OnTick;
            }

            if (player)
                player.scoring.OnFunkBonus -= ShowMusicalityBonus;

            Dance.OnSongStarted -= OnSongStarted;
            
            funkBonusPooler.DeactivateAll();
        }

        void OnSongStarted() {
            firstTick = Time.time;
        }

        private void OnTick(Metronome m) {
            if (GlobalSystem.Instance.metronome.currentStep == 1) {
                // beat one is late, prefer the give us accurate timing.
                firstTick = GlobalSystem.Instance.metronome.LastTick;
            }
        }

        public void SetBeatMeterMode(BeatMeterMode m) {
            beatMeterMode = m;

            switch (m) {
                    case BeatMeterMode.COUNTDOWN:
                        songProgress.Activate();
                        break;
                    case BeatMeterMode.DANCE:
                        break;
            }
        }

        private void LateUpdate() {
            // fillAmount is the fraction of the beat elapsed since firstTick: with TimePerBeat 0.5
            // and 1.2 s elapsed, currentTime is 0.2 and fillAmount is 0.4.
            var currentTime = (Time.time - firstTick) % GlobalSystem.Instance.metronome.TimePerBeat;
            var fillAmount = currentTime / GlobalSystem.Instance.metronome.TimePerBeat;

            // Near the end of a beat the meter ramps up. With TimePerBeat 0.5 and
            // pulsingIndicatorDuration 0.2, this branch takes fillAmount above 0.9, and 0.95 gives
            // 1 - 0.05/0.2 = 0.75.
            if (fillAmount > GlobalSystem.Instance.metronome.TimePerBeat / 2f && 1f - fillAmount < pulsingIndicatorDuration / 2f) {
                var byAmount = 1f - (1f - fillAmount)/pulsingIndicatorDuration;
                UpdateVUMeters(byAmount);
            } else if (fillAmount <= GlobalSystem.Instance.metronome.TimePerBeat / 2f && fillAmount < pulsingIndicatorDuration) {
                var byAmount = fillAmount/pulsingIndicatorDuration;
                UpdateVUMeters(1f-byAmount);
            } else {
                UpdateVUMeters(0f);
            }
        }

        private void UpdateVUMeters(float fillAmount) {
            for (int i = 0; i < VUMeterNotchesLeft.Length; i++) {
                var isOn = true;
                // A notch is lit while its index is below the array length times the eased fill;
                // 16 notches at an eased 0.5 light indices 0 to 7.
                if (i >= VUMeterNotchesLeft.Length * Easing.EaseOut(fillAmount, EaseType.Quad))
                    isOn = false;

                // Index bands set the colors: 13 and up red, 10 to 12 yellow and the rest green,
                // each band with its own off color.
                if (i >= 13) {
                    VUMeterNotchesLeft[i].color = isOn ? VUMeterRed : VUMeterRedOff;
                    VUMeterNotchesRight[i].color = isOn ? VUMeterRed : VUMeterRedOff;
                }
                else if (i >= 10) {
                    VUMeterNotchesLeft[i].color = isOn ? VUMeterYellow : VUMeterYellowOff;
                    VUMeterNotchesRight[i].color = isOn ? VUMeterYellow : VUMeterYellowOff;
                }
                else {
                    VUMeterNotchesLeft[i].color = isOn ? VUMeterGreen : VUMeterGreenOff;
                    VUMeterNotchesRight[i].color = isOn ? VUMeterGreen : VUMeterGreenOff;
                }
            }
        }

        private void ShowMusicalityBonus(float value) {
            var obj = funkBonusPooler.GetObject();
            
            obj.scoreLabel.text = "+" + value;

            // Bonuses of 100 or more stay up 0.75 s and smaller ones 0.25 s; the completion
            // callback returns the popup to the pool.
            var duration = value >= 100 ? 0.75f : 0.25f;
            
            obj.Show(duration, () => {
                funkBonusPooler.ReleaseObject();
            });
        }
    }
}
