/*
 * Shows one character's score breakdown for a battle result and fades the rows in one after
 * another. SetData fills the texts and hides the row groups. It must run before Start, because the
 * Start coroutine fades the CanvasGroups that SetData looks up.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using com.galrarex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleResultDetails : MonoBehaviour
{
        public Text characterName;
        public Text baseScore;
        public Text comboScore;
        public Text burns;
        public Text rep;
        public Text total;

        private CanvasGroup baseScoreCanvas;
        private CanvasGroup comboScoreCanvas;
        private CanvasGroup totalCanvas;

        public void SetData(Character character)
        {
                characterName.text = character.config.name;
                baseScore.text = character.scoring.GetBaseScore().ToString("N0");
                comboScore.text = character.stats.Get(Statistic.StatisticType.COMBO_SCORE).value.ToString("N0");
                total.text = character.scoring.GetTotalScore().ToString("N0");

                // The parent of each value Text must hold a CanvasGroup; alpha 0 hides the row
                // until its fade begins.
                baseScoreCanvas = baseScore.transform.parent.GetComponent<CanvasGroup>();
                baseScoreCanvas.alpha = 0;
                comboScoreCanvas = comboScore.transform.parent.GetComponent<CanvasGroup>();
                comboScoreCanvas.alpha = 0;
                totalCanvas = total.transform.parent.GetComponent<CanvasGroup>();
                totalCanvas.alpha = 0;
        }

        void Start()
        {
                // The rep and burns rows are always hidden here, and their texts are not filled.
                rep.transform.parent.gameObject.SetActive(false);
                burns.transform.parent.gameObject.SetActive(false);

                StartCoroutine(AnimateDetails());
        }

        IEnumerator AnimateDetails()
        {
                // Base starts at 0 s, combo at 0.5 s and total at 1.0 s, each fading in over 0.5
                // s, so all rows are visible after 1.5 s.
                float duration = 0.5f;
                float delay = 0.5f;
                
                baseScoreCanvas.DOFade(1, duration);

                yield return new WaitForSeconds(delay);

                comboScoreCanvas.DOFade(1, duration);
                
                yield return new WaitForSeconds(delay);

                totalCanvas.DOFade(1, duration);

        }


}
