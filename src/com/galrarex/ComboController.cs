/*
 * Recognizes combos from a character's run of scorable moves. OnSequenceChanged records the latest
 * scorable sequence and its time. Once that move has lasted a beat, Update adds it to the chain
 * and matches the chain against the enabled combos in order. It then raises OnPotentialComboUpdate
 * with progress, or OnComboAchieved on completion. A chain also empties when no scorable move
 * arrives within ComboWindowInBeats beats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex
{
    public class ComboController : MonoBehaviour
    {
        public event Action<List<Sequence>, int, string> OnPotentialComboUpdate = (l, i, s) => { };
        public event Action<ComboConfig> OnComboAchieved = (c) => { };

        private Character character;
        private List<ComboConfig> combos;

        float lastValidMoveTime;
        Sequence lastValidSequence;
        List<Sequence> potentialCombo;

        void OnEnable() {
            potentialCombo = new List<Sequence>();
            // Subscribes only once character is set. Initialize sets it and then sets enabled,
            // which runs OnEnable again only if the component was disabled.
            if (character) {
                character.animationController.OnSequenceChanged += OnSequenceChanged;
            }
        }

        void OnDisable() {
            if (character) {
                character.animationController.OnSequenceChanged -= OnSequenceChanged;
            }
        }

		public void Initialize (Character c) {
			character = c;
            combos = character.config.data.combos;
			enabled = true;
		}
        
        void OnSequenceChanged(Sequence seq) {
            if (MoveListUtil.IsScorableSequence(seq)) {
                lastValidMoveTime = Time.time;
                // A newer move overwrites this before a beat passes, so only moves held at least a
                // beat join the chain.
                lastValidSequence = seq;
            }
        }

        void Update() {
            // Example: at 0.5 s per beat, a move joins the chain 0.5 s after it started.
            if (lastValidSequence != null
             && Time.time - lastValidMoveTime > GlobalSystem.Instance.metronome.TimePerBeat) {
                
            	potentialCombo.Add(lastValidSequence);
                lastValidSequence = null;

                bool moveMatch = false;
                ComboConfig match = null;
                // The first enabled combo whose moves begin with the current chain wins. The index into
                // moves assumes the chain never becomes longer than that combo, because chains are
                // cleared when they complete.
                for (int i = 0; i < combos.Count; i++) {
                    if (!combos[i].enabled) {
                        continue;
                    }
                    match = combos[i];
                    List<string> moves = match.moves;
                    moveMatch = true;

                    for (int j = 0; j < potentialCombo.Count; j++) {
                        if (potentialCombo[j].name != moves[j]) {
                            moveMatch = false;
                            break;
                        }
                    }

                    if (moveMatch) {
                        Debug.Log("Matched to combo " + match.comboName);

                        // Display name of the combo's next move; empty when the chain is complete
                        // or the name is missing.
                        string nextMove = string.Empty;
                        if (potentialCombo.Count < moves.Count) {
                            var seq = MoveListUtil.GetSequenceByName(character.moveList.nodes, moves[potentialCombo.Count]);
                            if (seq && !String.IsNullOrEmpty(seq.displayName)) {
								nextMove = seq.displayName;
							}
						}
                        
                        OnPotentialComboUpdate(potentialCombo, match.moves.Count, nextMove);
                        
                        break;
                    }
                }

                if (!moveMatch) {
                    // A failed two-move chain keeps its last move pending. Because
                    // lastValidMoveTime is already over a beat old, the next Update restarts the
                    // chain with that move. Example: [A, B] matches nothing, so the chain becomes
                    // [B].
                    if(potentialCombo.Count == 2)
                        lastValidSequence = potentialCombo[potentialCombo.Count - 1];

                    potentialCombo.Clear();
                    OnPotentialComboUpdate(potentialCombo, 0, string.Empty);

                    // Resets both progress slots of the strobe combo achievement.
                    GameState.Get.UpdateAchievement(AchievementId.STROBE_COMBO, 0, 0);
                    GameState.Get.UpdateAchievement(AchievementId.STROBE_COMBO, 1, 0);

                } else if (potentialCombo.Count == match.moves.Count) {
                    Debug.Log("!!! SCORE COMBO !!!");
                    OnComboAchieved(match);
                    potentialCombo.Clear();

                    GameState.Get.UpdateAchievement(AchievementId.STROBE_COMBO, 1, 1);
                }
            }

            // Clears without raising OnPotentialComboUpdate.
            if (Time.time - lastValidMoveTime > (GlobalSystem.Instance.metronome.TimePerBeat * GameData.Get.ComboWindowInBeats)) {
                potentialCombo.Clear();
            }
        }

    }
}
