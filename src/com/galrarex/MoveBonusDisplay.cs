/*
 * Shows a character's running move bonus as a counter and, when the bonus is scored, passes it to
 * a bonus visual with category colors and localized text. Scoring events update, cancel or score
 * the bonus, while upkeep failures and falls fade the counter out over half a second. OnEnable
 * subscribes only when Initialize has already set a character, and Initialize also caches the
 * color effects used to recolor the labels. The fade coroutine is tracked so a new update stops it
 * and brings the counter back at full opacity.
 */
using DG.Tweening;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace com.galrarex
{
    public class MoveBonusDisplay : MonoBehaviour
    {
        public TextMeshProUGUI score;
        public ComboBonusVisual bonusVisual;

        private TextEffectColor counterColor;
        private TextEffectColor[] bonusColors;

        private Character character;

        private Coroutine fadeCoroutine;

        private MoveCategory lastCategory = MoveCategory.NONE;

        private void OnEnable()
        {
            if (character)
            {
                character.scoring.OnMoveBonusUpdated += OnMoveBonusUpdated;
                character.scoring.OnMoveBonusCancelled += OnMoveBonusCancelled;
                character.scoring.OnScoreMoveBonus += OnScoreMoveBonus;
                character.OnUpkeepFailure += OnUpkeepFailure;
                character.OnFall += Character_OnFall;
            }
            score.gameObject.SetActive(false);
            bonusVisual.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            if (character)
            {
                character.scoring.OnMoveBonusUpdated -= OnMoveBonusUpdated;
                character.scoring.OnMoveBonusCancelled -= OnMoveBonusCancelled;
                character.scoring.OnScoreMoveBonus -= OnScoreMoveBonus;
                character.OnUpkeepFailure -= OnUpkeepFailure;
                character.OnFall -= Character_OnFall;

            }
        }

        public void Initialize(Character c)
        {
            character = c;
            // The true argument includes inactive children, which is needed because both objects
            // are hidden right after.
            counterColor = score.GetComponentInChildren<TextEffectColor>(true);
            bonusColors = bonusVisual.GetComponentsInChildren<TextEffectColor>(true);
            score.gameObject.SetActive(false);
            bonusVisual.gameObject.SetActive(false);
        }

        private void OnMoveBonusUpdated(float value)
        {
            if (fadeCoroutine != null)
            {
                StopCoroutine(fadeCoroutine);
            }
            score.gameObject.SetActive(true);
            // N0 rounds to a whole number with group separators, e.g. 1234.6 shows as 1,235 under
            // an English culture.
            score.text = value.ToString("N0");
            score.alpha = 1;

            // Recolors only when the current sequence's category differs from the last one used,
            // so repeated updates in one category skip ChangeColor.
            if(lastCategory != character.animationController.currentSequence.category)
            {
                counterColor.ChangeColor(GameData.Get.GetColorForMoveCategory(character.animationController.currentSequence.category));
                lastCategory = character.animationController.currentSequence.category;
            }
        }

        private void OnMoveBonusCancelled()
        {
            score.gameObject.SetActive(false);
        }

        private void OnScoreMoveBonus(float value, MoveCategory category)
        {
            if(value > 0)
            {
                bonusVisual.gameObject.SetActive(true);
                bonusVisual.score = value;
                // FREEZE and POWER recolor every bonus label and set their localized title; any
                // other category gets no title and keeps the previous colors.
                if (category == MoveCategory.FREEZE)
                {
                    for (int i = 0; i < bonusColors.Length; i++)
                    {
                        bonusColors[i].ChangeColor(GameData.Get.GetColorForMoveCategory(MoveCategory.FREEZE));
                    }
                    bonusVisual.text = LocalizationManager.GetTranslation("DanceUI/DANCEUI_FREEZE_BONUS");
                }
                else if (category == MoveCategory.POWER)
                {
                    for (int i = 0; i < bonusColors.Length; i++)
                    {
                        bonusColors[i].ChangeColor(GameData.Get.GetColorForMoveCategory(MoveCategory.POWER));
                    }
                    bonusVisual.text = LocalizationManager.GetTranslation("DanceUI/DANCEUI_POWER_BONUS");
                }
                else
                {
                    bonusVisual.text = string.Empty;
                }
                bonusVisual.Show();
            }
            // The running counter hides on every scoring call, even when value is zero or less and
            // no visual shows.
            score.gameObject.SetActive(false);
        }

        private void OnUpkeepFailure()
        {
            // Only a visible counter fades; a hidden one, e.g. after a cancel or score, is left
            // alone.
            if (score.gameObject.activeSelf)
            {
                if (fadeCoroutine != null)
                {
                    StopCoroutine(fadeCoroutine);
                }
                fadeCoroutine = StartCoroutine(FadeScore());
            }
        }

        IEnumerator FadeScore()
        {
            float t = 0;
            float duration = 0.5f;
            // Over 0.5 s alpha falls from 1 and the label slides down to y = -10; at t = 0.25
            // alpha is 0.5 and y is -5.
            while (t < duration)
            {
                score.alpha = 1 - t / duration;
                score.transform.localPosition = Vector3.Lerp(Vector3.zero, new Vector3(0, -10), t / duration);
                t += Time.deltaTime;
                yield return null;
            }
            // Final values are set here because the loop exits before it draws t = duration; the
            // position reset lets the next show start at the origin.
            score.alpha = 0;
            score.text = string.Empty;
            score.transform.localPosition = Vector3.zero;

            score.gameObject.SetActive(false);
        }

        private void Character_OnFall(Character c)
        {
            OnUpkeepFailure();
        }


    }
}
