/*
 * Plays a character's dance sound effects and controller rumble in response to character and round
 * events. OnEnable wires the static Dance, dialog and pause events plus the parent Character's
 * move events, and OnDisable removes the same set. When a scorable move is triggered, a click for
 * its category plays. If the previous power or freeze move ran close to its fail threshold, a
 * jump-out sound plays first. When the move is performed, freeze or power loops start and a
 * per-character foley clip plays. KillMoveSfx is the shared stop for loops, foley and the strobe
 * clip, and these loops and strobes also move the shared music low-pass cutoff.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace com.galrarex
{
    public class CharacterSFX : MonoBehaviour
    {
        private Character character;
        /// <summary>
        /// Reversals alternate between these two names through reverseDirectionIndex.
        /// </summary>
        private string[] sfxReverseDirection = new string[] { "FK_SFX_REVERSE_TO_LEFT", "FK_SFX_REVERSE_TO_RIGHT" };
        private int reverseDirectionIndex = 0;
        /// <summary>
        /// Name of the foley clip that can be paused, resumed or stopped; empty or null means no
        /// clip is tracked.
        /// </summary>
        private string lastFoleySFX = string.Empty;
        private Sequence lastSequence;
        /// <summary>
        /// Time the last move was performed; together with lastSequence it measures how long the
        /// previous move has run.
        /// </summary>
        private float lastSequenceStartTime;
        private bool started;
        private bool inChorus;
        private Waiter powerWait;

        void OnEnable() {
            // SFX currently bound directly to character object.

            character = GetComponentInParent<Character>();
            Dance.OnDanceStart += OnDanceStart;
            Dance.OnChorusBegan += OnChorusBegan;
            Dance.OnChorusEnded += OnChorusEnded;
            Dance.OnRoundEnd += OnRoundEnd;
            BaseDialog.OnVisibilityChanged += VisibilityChanged;
            GlobalSystem.OnPause += OnPause;
            
            // Without a parent Character, only the global events are wired.
            if (character) {
                character.OnReverseDirection += OnReverseDirection;
                character.OnFall += OnFall;
                character.OnUpkeepFailure += OnUpkeepFailure;
                character.OnScoreableMoveTriggered += OnScoreableMoveTriggered;
                character.OnScoreableMovePerformed += OnScoreableMovePerformed;
                character.OnHoldOrPose += OnHoldOrPose;
                character.OnStrobe += OnStrobe;
                character.OnResetToIdle += OnResetToIdle;
            }
        }

        void OnDisable() {
            // KillMoveSfx calls into AudioManager, so this cleanup is skipped when no instance
            // exists.
            if(AudioManager.Get != null)
                KillMoveSfx();

            Dance.OnDanceStart -= OnDanceStart;
            Dance.OnChorusBegan -= OnChorusBegan;
            Dance.OnChorusEnded -= OnChorusEnded;
            Dance.OnRoundEnd -= OnRoundEnd;
            BaseDialog.OnVisibilityChanged -= VisibilityChanged;
            GlobalSystem.OnPause -= OnPause;
            
            if (character) {
                character.OnReverseDirection -= OnReverseDirection;
                character.OnFall -= OnFall;
                character.OnUpkeepFailure -= OnUpkeepFailure;
                character.OnScoreableMoveTriggered -= OnScoreableMoveTriggered;
                character.OnScoreableMovePerformed -= OnScoreableMovePerformed;
                character.OnHoldOrPose -= OnHoldOrPose;
                character.OnStrobe -= OnStrobe;
                character.OnResetToIdle -= OnResetToIdle;
            }
        }

        void OnDanceStart() {
            started = true;
        }

        void OnRoundEnd(PlayerId pid) {
            KillMoveSfx();
        }

        void KillMoveSfx() {
            // Before OnDanceStart nothing has played, so the stop calls are skipped.
            if(!started)
            		return;
                
            // Turning the freeze loop off also opens the music cutoff to 22000, which undoes a
            // strobe's cutoff of 100 as well.
            ToggleFreezeLoop(false);
            TogglePowerLoop(false);
            StopFoley();
            AudioManager.Get.StopSoundEffect("FK_SFX_POWER_STROBE_4BARS");
        }

        void VisibilityChanged(BaseDialog d, bool b) {
            // A dialog becoming visible silences move sounds; hiding it does not restart them.
            if (b) {
                KillMoveSfx();
            }
        }

        void OnPause(bool pause) {
            if (pause) {
                KillMoveSfx();
            }
        }

        void OnReverseDirection() {
            // Index cycles 0, 1, 0, 1, so successive reversals play the left sound, then the
            // right.
            AudioManager.Get.PlaySoundEffect(sfxReverseDirection[reverseDirectionIndex], 0);
            reverseDirectionIndex++;
            if (reverseDirectionIndex >= sfxReverseDirection.Length) {
                reverseDirectionIndex = 0;
            }
        }

        void OnChorusBegan() {
            // Set before the stops, so foley and hold/pose pausing stay off until the chorus ends.
            inChorus = true;
            KillMoveSfx();
            StopFoley();
        }

        void OnChorusEnded(bool resumeDancing) {
            inChorus = false;
        }

        void OnFall(Character c) {
            KillMoveSfx();
            AudioManager.Get.PlaySoundEffect("FK_SFX_FALL", 0);
        }

        void OnResetToIdle() {
            KillMoveSfx();
        }

        void OnUpkeepFailure() {
            KillMoveSfx();
            AudioManager.Get.PlaySoundEffect("FK_SFX_RETURNTOIDLE", 0);
        }

        void OnScoreableMoveTriggered(Sequence s, float duration) {
            KillMoveSfx();

            // Plays a jump-out when the previous move was power or freeze and has run longer than
            // its fail threshold minus two beats. Example: FreezeFailThreshold 4 s at 0.5 s per
            // beat gives 3 s, so a freeze performed 3.2 s ago qualifies. The time is measured from
            // the last OnScoreableMovePerformed.
            if (lastSequence != null
             && lastSequence.category == MoveCategory.POWER
             && ((Time.time - lastSequenceStartTime) > (GameData.Get.PowerFailThreshold - GlobalSystem.Instance.metronome.TimePerBeat * 2))) {
                AudioManager.Get.PlaySoundEffect("FK_SFX_A63_JUMPOUT_POWER", 0);

            } else if (lastSequence != null
                    && lastSequence.category == MoveCategory.FREEZE
                    && ((Time.time - lastSequenceStartTime) > (GameData.Get.FreezeFailThreshold - GlobalSystem.Instance.metronome.TimePerBeat * 2))) {
                AudioManager.Get.PlaySoundEffect("FK_SFX_A62_JUMPOUT_FREEZE", 0);
            }
            
            if (s.category == MoveCategory.DOWNROCK) {
                AudioManager.Get.PlaySoundEffect("FK_SFX_A54_CLICK_DOWNROCK", 0);
                
            } else if (s.category == MoveCategory.TOPROCK) {
                AudioManager.Get.PlaySoundEffect("FK_SFX_A55_CLICK_TOPROCK", 0);

            } else if (s.category == MoveCategory.POWER) {
                AudioManager.Get.PlaySoundEffect("FK_SFX_A56_CLICK_POWER", 0);

            } else if (s.category == MoveCategory.FREEZE) {
                AudioManager.Get.PlaySoundEffect("FK_SFX_A57_CLICK_FREEZE", 0);
            }

            // Stored on trigger, while the start time is stored on perform, so the next trigger is
            // checked against this move.
            lastSequence = s;
        }
        
        void OnScoreableMovePerformed(Sequence s) {
            // Freeze and power each start their loop and rumble; any other category turns both
            // loops off.
            if (s.category == MoveCategory.FREEZE) {
                ToggleFreezeLoop(true);
                rumble.RumbleManager.Get.Play((int) character.pid, rumble.RumbleTrigger.CharacterFreeze);

            } else if (s.category == MoveCategory.POWER) {
                TogglePowerLoop(true);
                rumble.RumbleManager.Get.Play((int) character.pid, rumble.RumbleTrigger.CharacterPower);

            } else {
                // HACK: Aggressively toggle off both power and freeze SFX.
                ToggleFreezeLoop(false);
                TogglePowerLoop(false);
            }
            
            StartFoley(s);
            // Reference time for the jump-out check in OnScoreableMoveTriggered.
            lastSequenceStartTime = Time.time;
        }

        void OnHoldOrPose(SequenceRenderer.PausedType pauseType)
        {
            // Foley is stopped during a chorus, so there is nothing to pause or resume.
            if (inChorus)
                return;

            if (!String.IsNullOrEmpty(lastFoleySFX))  
            {
                // HOLDING and POSING pause the foley group; any other pause type resumes it.
                if (pauseType == SequenceRenderer.PausedType.HOLDING || pauseType == SequenceRenderer.PausedType.POSING){
                    DarkTonic.MasterAudio.MasterAudio.PauseSoundGroup(lastFoleySFX);
                }
                else {
                    DarkTonic.MasterAudio.MasterAudio.UnpauseSoundGroup(lastFoleySFX);
                }
            }
            
        }

        void OnStrobe(bool b) {
            // Strobe on: mutes the power loop, plays the strobe clip, drops the music cutoff to
            // 100 and rumbles.
            if (b) {
                TogglePowerLoop(false);
                AudioManager.Get.PlaySoundEffect("FK_SFX_POWER_STROBE_4BARS", 0);
                AudioManager.Get.audioMixer.SetFloat("DanceMusicLowpassCutoff", 100.0f);
                rumble.RumbleManager.Get.Play((int) character.pid, rumble.RumbleTrigger.CharacterPower);
            } else {
                // Strobe off: restores the cutoff, stops the strobe clip, plays a jump-out and
                // stops rumble.
                AudioManager.Get.audioMixer.SetFloat("DanceMusicLowpassCutoff", 22000.0f);
                AudioManager.Get.StopSoundEffect("FK_SFX_POWER_STROBE_4BARS");
                AudioManager.Get.PlaySoundEffect("FK_SFX_POWER_STROBE_JUMP_OUT", 0);
                rumble.RumbleManager.Get.Stop((int) character.pid);
                
                // Resumes the power loop and rumble only if the character is still in a power move
                // that is not a fall.
                if (character.animationController.currentSequence.category == MoveCategory.POWER && character.animationController.currentSequence.subCategory != SubCategory.FALL){
                        TogglePowerLoop(true);
                        rumble.RumbleManager.Get.Play((int) character.pid, rumble.RumbleTrigger.CharacterPower);
                }
            }
        }

        void ToggleFreezeLoop(bool b) {
            if (b) {
                AudioManager.Get.PlaySoundEffect("FK_GAME_SFX_LOOP_FREEZE_HEART_SLOWER");
                AudioManager.Get.PlaySoundEffect("FK_GAME_WARNING_SWEEP_2BARS");
                // The freeze loop muffles the music with a 2000 cutoff; turning it off restores
                // 22000, the same open setting used after a strobe.
                AudioManager.Get.audioMixer.SetFloat("DanceMusicLowpassCutoff", 2000.0f);
            } else {
                AudioManager.Get.StopSoundEffect("FK_GAME_SFX_LOOP_FREEZE_HEART_SLOWER");
                AudioManager.Get.StopSoundEffect("FK_GAME_WARNING_SWEEP_2BARS");
                AudioManager.Get.audioMixer.SetFloat("DanceMusicLowpassCutoff", 22000.0f);
            }
        }

        void TogglePowerLoop(bool b) {
            if (b) {
                AudioManager.Get.PlaySoundEffect("FK_SFX_POWER_SPEEDUP");
            } else {
                AudioManager.Get.StopSoundEffect("FK_SFX_POWER_SPEEDUP");
            }
        }

        void StartFoley(Sequence s) {
            if (inChorus)
                return;

            // Only one tracked foley clip plays at a time.
            StopFoley();

            // Example: a config named "Big Red" doing POWER move "Windmill" gives
            // FK_SFX_BigRed_POWER_Windmill; the enum prints by its name.
            string sfxPath = "FK_SFX_" + character.config.name.Replace(" ", String.Empty) + "_" + s.category + "_" + s.name;

            // For special sequences, the clip is timed to the first frame whose sprite name ends
            // with the ToprockUp sequence name plus _0001, compared case-insensitively. The delay
            // is that frame index divided by DEFAULT_FRAMERATE. This path does not set
            // lastFoleySFX, so StopFoley and hold/pose pausing do not reach the clip, and if no
            // frame matches nothing plays.
            if (s.special) {
                string s2 = character.controlMap.ToprockUp.name + "_0001";
                for (int i = 0; i < s.frames.Count; i++) {
                    if (s.frames[i].sprite.name.EndsWith(s2, StringComparison.CurrentCultureIgnoreCase)) {
                        Waiters.Wait(i / GlobalSystem.DEFAULT_FRAMERATE).Then(() => AudioManager.Get.PlaySoundEffect(sfxPath));
                        break;
                    }
                }
            } else {
                // The name is tracked only when a sound actually started.
                if (AudioManager.Get.PlaySoundEffect(sfxPath) != null)
                    lastFoleySFX = sfxPath;
            }

            
        }

        void StopFoley() {
            if (!String.IsNullOrEmpty(lastFoleySFX)) {
                AudioManager.Get.StopSoundEffect(lastFoleySFX);
                // Null and empty both count as "no clip" in the check above.
                lastFoleySFX = null;
            }
        }

    }
}
