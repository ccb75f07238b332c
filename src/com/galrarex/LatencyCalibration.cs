/*
 * Lets the player tune audio latency against a calibration track. A slider, scaled by MAX_LATENCY,
 * writes the value to the saved game state and the Koreographer event delay, and shifts the chorus
 * game by the change since enabling. Start prepares a character and a chorus game built from the
 * "C:" events of the Meta track, then starts the track. CHORUS_BEGIN and CHORUS_END meta events
 * start and finish the chorus game. Cancel pauses and asks for confirmation before saving and
 * leaving.
 */
using SonicBloom.Koreo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;




namespace com.galrarex {
    public class LatencyCalibration : MonoBehaviour {

        const float THRESHOLD = 0.35f;
        const int SAMPLE_SIZE = 15;
        const float MAX_LATENCY = 0.3f;

        public Koreography koreography;
        public Character character;
        public UnityEngine.UI.Slider slider;
        public TextMeshProUGUI latencyValue;
        [NonSerialized]

        ChorusGame chorusGame;
        Countdown introCountdown;


        private float startingLatency;


        /// <summary>
        /// The slider listener is added here, before Start assigns slider.value. That assignment
        /// therefore already routes through SetLatency when it changes the value.
        /// </summary>
        void OnEnable() {
            GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
            slider.onValueChanged.AddListener(OnUpdateSlider);
            // Starts a 4/4 metronome at the default BPM; ChorusBegan reads its beat length.
            GlobalSystem.Instance.metronome.StartMetronome(4, 4, GlobalSystem.DEFAULT_BPM);
            // Captured on enable as the baseline for the offset SetLatency passes to the chorus
            // game.
            startingLatency = GameState.Get.audioLatency;
            latencyValue.text = startingLatency.ToString("N3");
        }

        void OnDisable() {
            GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
            slider.onValueChanged.RemoveListener(OnUpdateSlider);
            if (Koreographer.Instance) {
                Koreographer.Instance.UnregisterForAllEvents(this);
            }

            if (GlobalSystem.Instance) {
                GlobalSystem.Instance.Paused = false;
            }
        }

        void Start() {
            chorusGame = FindObjectOfType<ChorusGame>();
            if (chorusGame) {
                chorusGame.gameObject.SetActive(false);
            }
            introCountdown = FindObjectOfType<Countdown>();


            if (character) {
                CharacterConfig cc = GameData.Get.GetCharacterConfig(CharacterId.NOOGIE);
                character.Initialize(cc);
                character.LoadSidelineController();
            }

            if (chorusGame) {
                if (Koreographer.Instance) {
                    Koreographer.Instance.RegisterForEventsWithTime("Meta", KoreographerEventCallback);
                }

                // Only meta events whose text starts with "C:" (any case) become chorus moves; the
                // up to 32 characters after the prefix are taken as the move name.
                List<KoreographyEvent> metaTrack = koreography.GetTrackByID("Meta").GetAllEvents();
                List<string> moveNames = new List<string>();

                foreach (KoreographyEvent evt in metaTrack) {
                    if (evt.HasTextPayload()
                        && evt.GetTextValue().Substring(0, 2).Equals("C:", StringComparison.InvariantCultureIgnoreCase)) {
                        string parsedText = evt.GetTextValue().Substring(2, Math.Min(32, evt.GetTextValue().Length - 2));
                        moveNames.Add(parsedText);
                    }
                }

                chorusGame.InitializeFromKoreography(new[] { character }, moveNames);
                chorusGame.showResults = false;
            }

            // Maps the stored latency back to a slider position: 0.15 s / 0.3 = 0.5.
            slider.value = GameState.Get.audioLatency / MAX_LATENCY;
            StartCoroutine(StartCalibrationTrack());

        }

        void KoreographerEventCallback(KoreographyEvent evt, int sampleTime, int sampleDelta, DeltaSlice deltaSlice) {
            if (evt.HasTextPayload()) {
                var text = evt.GetTextValue();

                if (text == "CHORUS_BEGIN") {
                    ChorusBegan();
                } else if (text == "CHORUS_END") {
                    ChorusEnded(false);
                }

            }

        }

        #region Backing Track

        void OnGamepadButtonPressed(PressedButton button, int cid) {

            // Cancel is ignored while any dialog is open, which also blocks a second confirmation.
            if (BaseDialog.activeDialogues.Count == 0 && GameData.Get.IsCancel(button)) {
                OnCancel();
            }
        }

        private IEnumerator StartCalibrationTrack() {

            // Starts the track one second after Start.
            yield return new WaitForSeconds(1);
            AudioManager.Get.StartCalibrationTrack(koreography);
            Debug.LogFormat("Start calibration, latency {0}", Koreographer.Instance.EventDelayInSeconds);

            yield return null;
        }
        #endregion

        void ChorusBegan() {
            Debug.Log("Chorus Begin");
            // Counts down four beats of the metronome's beat length, 0.5 s each at 120 BPM, while
            // the chorus game begins.
            StartCoroutine(introCountdown.CountdownRoutine(4, GlobalSystem.Instance.metronome.TimePerBeat));
            chorusGame.Begin();
        }

        void ChorusEnded(bool end) {
            Debug.Log("Chorus End");

            // With the chorus game option off, the end marker neither finishes the chorus game nor
            // refreshes the slider.
            if (!GameData.Get.DoChorusGame) {
                return;
            }

            if (chorusGame != null) {
                chorusGame.Finish();
            }

            // Resets the slider from the stored latency; a changed value fires onValueChanged and
            // so SetLatency.
            slider.value = GameState.Get.audioLatency / MAX_LATENCY;

        }

        void OnUpdateSlider(float v) {
            // A slider value of 0.5 gives 0.5 × 0.3 = 0.15 s.
            float latency = v * MAX_LATENCY;
            SetLatency(latency);
        }

        void SetLatency(float v) {
            Debug.Log("Set Latency " + v);
            // Negative values are clamped to 0 before being stored and applied.
            float l = Mathf.Max(0, v);
            GameState.Get.audioLatency = l;
            Koreographer.Instance.EventDelayInSeconds = l;
            if (chorusGame) {
                // The offset is the total change from the latency at enable, not the step since
                // the last call: going from 0.1 to 0.15 gives 0.05.
                chorusGame.AddLatencyOffset(l - startingLatency);
            }
            latencyValue.text = l.ToString("N3");
        }

        public void OnCancel() {
            Debug.Log("Return to menu");
            GlobalSystem.Instance.Paused = true;
            // Closing the dialog unpauses; confirming saves and sends Back to the global state
            // machine.
            Confirmation(UnPause, SaveAndQuit);
        }

        public static void Confirmation(System.Action onClose = null, System.Action onConfirm = null) {

            // Allows only one confirmation dialog at a time; the name set below is what this check
            // matches.
            if (BaseDialog.activeDialogues.Any(t => t.name == "ConfirmationDialog")) {
                return;
            }

            var dialog = Util.ShowBaseDialog("ConfirmationDialog", onClose, onConfirm);
            dialog.name = "ConfirmationDialog";

            if (dialog.editableTextLabel != null) {
                var message = I2.Loc.LocalizationManager.GetTranslation("EXIT_CALIBRATION", true, 0, true, false);
                dialog.editableTextLabel.text = message;
            }

        }

        void UnPause() {
            if (GlobalSystem.Instance) {
                GlobalSystem.Instance.Paused = false;
            }
        }

        void SaveAndQuit() {
            // Saves before leaving so the chosen latency is written to the game state.
            GameState.Get.Save();
            GlobalSystem.Instance.GlobalFSM.SendEvent("Back");
        }
    }



}
