/*
 * Displays a bonus popup whose labels, icon, position and rotation are set through write-only
 * properties, then hides it after a given time. Show runs one timed coroutine, stopping any
 * earlier one, and can call back when it ends. Hide cancels the run without calling back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.galrarex;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex {
    public class BonusVisual : MonoBehaviour {
        [Header("Optional References")]
        public TextMeshProUGUI textLabel;
        public TextMeshProUGUI scoreLabel;
        public Image icon;
        public RhythmicSpriteAnimator animatedIcon;
        public ParticleSystem burst;

        public Color color {
            set { textLabel.color = value; }
        }

        public string text {
            set { textLabel.text = value; }
        }

        public float fontSize {
            set { textLabel.fontSize = value; }
        }

        public float rotation
        {
            set { textLabel.rectTransform.localEulerAngles = new Vector3(0,0,value); }
        }

        public float score {
            set { scoreLabel.text = "+" + value; }
        }

        public Vector2 position {
            set { this.GetComponent<RectTransform>().anchoredPosition = value; }
        }

        /// <summary>
        /// A null sprite hides the icon rather than clearing it.
        /// </summary>
        public Sprite sprite {
            set {
                if (value != null) {
                    icon.sprite = value;
                    icon.gameObject.SetActive(true);
                } else {
                    icon.gameObject.SetActive(false);
                }
            }
        }

        protected Coroutine runRoutine;

        public void Show(float duration, Action onComplete) {
            // Once the earlier run is stopped, its onComplete never fires; only the latest Show's
            // callback runs.
            if (runRoutine != null)
                StopCoroutine(runRoutine);
            
            if (animatedIcon != null) {
                animatedIcon.offsetToBeat = false;
                // Spreads every frame over the whole duration: 8 frames shown for 1 s at 0.5 s per
                // beat span two beats, which gives 4 frames per beat.
                animatedIcon.framesPerBeat = animatedIcon.frames.Length / (duration / GlobalSystem.Instance.metronome.TimePerBeat);
            }
            
            // Activation comes first because Unity cannot start a coroutine on an inactive
            // GameObject.
            gameObject.SetActive(true);
            runRoutine = StartCoroutine(Run(duration, onComplete));
        }

        // Shows for a number of beats with no callback; MoveComboDisplay passes 4, the default.
        public void Show(int beats = 4) {
            Show(beats * GlobalSystem.Instance.metronome.TimePerBeat, null);
        }

        public void Hide() {
            if (runRoutine != null)
                StopCoroutine(runRoutine);
            
            runRoutine = null;
            gameObject.SetActive(false);
        }

        protected virtual IEnumerator Run(float duration, Action onComplete) {
            yield return new WaitForSeconds(duration);
            // runRoutine is cleared before deactivating, so a later Show or Hide does not try to
            // stop a coroutine that has already finished.
            runRoutine = null;
            gameObject.SetActive(false);
            if (onComplete != null)
                onComplete();
        }
    }
}
