/*
 * Shows a character's combo progress: the moves performed so far with a dimmed hint of the next
 * move, then the combo name and bonus once the combo completes. Every combo event is ignored
 * unless the game is in practice mode or the character is keeping score. A toaster added to the
 * list in Awake is enabled when a combo completes, and timed waits stage the bonus visual and the
 * name after the score arrives. Falls and upkeep failures only hide the list.
 */
using System;
using System.Collections.Generic;
using com.galrarex.fx;
using TMPro;
using UnityEngine;

namespace com.galrarex
{
    public class MoveComboDisplay : MonoBehaviour
    {
        public CanvasGroup comboScoredGroup;
        public TextMeshProUGUI comboList;
        public TextMeshProUGUI comboName;
        public TextMeshProUGUI score;
        public ComboBonusVisual comboBonusVisual;

        public Color normalColor;
        public Color almostThereColor;


        private FxToaster comboListToaster;

        private Character character;

        private bool overrideComboDisplay;

        private void Awake()
        {
            // The toaster stays disabled until OnComboAchieved enables it, and each new
            // potential-combo update disables it again.
            comboListToaster = comboList.gameObject.AddComponent<FxToaster>();
            comboListToaster.enabled = false;
            comboListToaster.duration = 0.25f;
            comboListToaster.delay = 1.0f;
            comboListToaster.direction = new Vector3(0, -300, 0);
            comboListToaster.hide = true;
        }

        private void OnEnable()
        {
            comboList.text = string.Empty;
            
            comboName.text = string.Empty;
            comboBonusVisual.gameObject.SetActive(false);
            comboList.gameObject.SetActive(false);

            // Practice mode is read on every enable; it lets the display show without score
            // keeping and changes the toaster direction from (0, -300, 0) to (0, -50, 0).
            overrideComboDisplay = GameState.Get.current.danceMode == DanceMode.PRACTICE;
            if (overrideComboDisplay)
            {
                comboListToaster.direction = new Vector3(0, -50, 0);
            }

            if (character)
            {
                character.ComboController.OnPotentialComboUpdate += OnPotentialComboUpdate;
                character.ComboController.OnComboAchieved += OnComboAchieved;
                character.scoring.OnComboBonus += OnComboBonus;
                character.OnFall += OnFall;
                character.OnUpkeepFailure += OnUpkeepFailure;
            }
        }

        private void OnDisable()
        {
            if (character)
            {
                character.ComboController.OnPotentialComboUpdate -= OnPotentialComboUpdate;
                character.ComboController.OnComboAchieved -= OnComboAchieved;
                character.scoring.OnComboBonus -= OnComboBonus;
                character.OnFall -= OnFall;
                character.OnUpkeepFailure -= OnUpkeepFailure;
            }
        }

        public void Initialize(Character c)
        {
            character = c;
        }

        private void OnPotentialComboUpdate(List<Sequence> list, int comboSize, string nextMove)
        {
            if (!overrideComboDisplay && !character.scoring.keepingScore)
            {
                return;
            }
            comboListToaster.enabled = false;
            string text = string.Empty;
            for (int i = 0; i < list.Count; i++)
            {
                // Joins display names with " + ", with no separator after the last one.
                text += list[i].displayName + ((i == list.Count - 1) ? string.Empty : " + ");
               
            }
            // For an unfinished combo with a known next move, plays a sound named by the count so
            // far and appends that move at alpha #99, e.g. moves A, B with comboSize 4 and
            // nextMove C give "A + B + <alpha=#99>C" and FK_SFX_COMBO2.
            if(list.Count != comboSize && !string.IsNullOrEmpty(nextMove))
            {
                AudioManager.Get.PlaySoundEffect("FK_SFX_COMBO" + list.Count);
                text += " + <alpha=#99>" + nextMove;
            }
            comboList.text = text;
            comboList.gameObject.SetActive(true);
            // One move short or closer counts as almost there, e.g. 3 of 4; this edits the font's
            // shared material, so every text using that material changes color too.
            if(list.Count >= comboSize -1)
            {
                comboList.fontSharedMaterial.SetColor(ShaderUtilities.ID_OutlineColor, almostThereColor);
                comboList.fontSharedMaterial.SetColor(ShaderUtilities.ID_UnderlayColor, almostThereColor);
                comboList.fontSizeMax = 30;
            }
            else
            {
                comboList.fontSharedMaterial.SetColor(ShaderUtilities.ID_OutlineColor, normalColor);
                comboList.fontSharedMaterial.SetColor(ShaderUtilities.ID_UnderlayColor, normalColor);
                comboList.fontSizeMax = 25;
            }
        }

        private void OnComboAchieved(ComboConfig combo)
        {
            if (!overrideComboDisplay && !character.scoring.keepingScore)
            {
                return;
            }

            Debug.Log("Combo achieved. " + combo.comboName);

            AudioManager.Get.PlaySoundEffect("FK_SFX_COMBO4_PERFECT");

            // The name is set but kept hidden here; OnComboBonus reveals it a second after the
            // score arrives.
            comboName.gameObject.SetActive(false);
            comboName.text = combo.comboName;

            comboListToaster.enabled = true;

            comboScoredGroup.alpha = 1;

            // Holds the scored group fully visible for 3 s, then sets its alpha to 1 - t over 0.5
            // s.
            Waiters.Wait(3.0f, gameObject).ThenInterpolate(0.5f, t =>
            {
                comboScoredGroup.alpha = 1 - t;
            });
        }

        private void OnComboBonus(float value)
        {
            if (!overrideComboDisplay && !character.scoring.keepingScore)
            {
                return;
            }

            var bonus = value;
            Debug.Log("Got combo score " + bonus);

            // A bonus of zero or less clears the score text and skips the bonus visual, but the
            // combo name is still revealed after both waits.
            score.text = bonus > 0 ? "+" + value : string.Empty;

            Waiters.Wait(0.5f, gameObject).Then(() =>
            {
                if (bonus > 0)
                {
                    comboBonusVisual.gameObject.SetActive(true);
                    comboBonusVisual.Show(4);
                }
                Waiters.Wait(0.5f,gameObject).Then(() =>
                {
                    comboName.gameObject.SetActive(true);
                });
            });
        }

        private void OnUpkeepFailure()
        {
            comboList.gameObject.SetActive(false);
        }

        private void OnFall(Character c)
        {
            comboList.gameObject.SetActive(false);
        }
    }
}
