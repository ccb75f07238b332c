/*
 * A results panel that reveals rewarded move cards one at a time. SetRewards must run before the
 * panel is enabled: it builds a hidden card view for each move card reward under
 * finalSizeConstraint. OnEnable reveals the first card, processes move card achievements and
 * passes the reward count to the title's localisation parameter. Each later MoveNext call reveals
 * the next card, and it returns false once every card has been shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using UnityEngine;

namespace com.galrarex {
    public class MoveCardRewardMoment : ResultsPanel {
        [UnityNotNull] public CharacterMoveCardView prefabMoveCard;

        [UnityNotNull] public TMPro.TextMeshProUGUI title;
        [UnityNotNull] public TMPro.TextMeshProUGUI counterLabel;
        [UnityNotNull] public Transform finalSizeConstraint;
        
        /// <summary>
        /// This list stays null until SetRewards runs, and OnEnable bails out on null.
        /// </summary>
        private LinkedList<GameObject> cardViewList;
        /// <summary>
        /// The sequence is created on the first MoveNext and never reset. Enabling the panel again
        /// therefore continues from the next card instead of starting over.
        /// </summary>
        private IEnumerator cardSequence;
        private int cardsRewarded;

        private void OnEnable() {
            if (cardViewList == null) {
                Debug.LogWarning("MoveCardRewardMoment enabled before rewards were set");
                return;
            }

            MoveNext();
            
            // Moves are shuffled during bind to gamestate, unlocked after confirm
            GameState.Get.ProcessAchievementsByCategory<MoveCardAchievement>();
            
            var locParams = title.gameObject.AddOrGetComponent<LocalizationParamsManager>();
            locParams.SetParameterValue("COUNT", cardsRewarded.ToString(), true);
        }

        public bool MoveNext() {
            if (cardSequence == null) {
                cardSequence = CardSequence();
            }
            // This returns false once the iterator has no cards left.
            return cardSequence.MoveNext();
        }

        public void SetRewards(List<Reward> rewards) {
            var state = GameState.Get;
            // Rewards that are not move card rewards are skipped, so cardsRewarded counts move
            // cards only.
            cardViewList =
                new LinkedList<GameObject>(rewards
                    .Where(x => x is CharacterMoveCardReward)
                    .Cast<CharacterMoveCardReward>()
                    .Select(x => state.GetCardStateForReward(x))
                    .Select(x => {
                        var instantiated = prefabMoveCard.CreateInstanceFor(x, finalSizeConstraint);
                        instantiated.SetActive(false);
                        return instantiated.gameObject;
                    }));
            cardsRewarded = cardViewList.Count;
        }

        System.Collections.IEnumerator CardSequence() {
            int count = 0;
            foreach (var card in cardViewList) {
                card.SetActive(true);
                AudioManager.Get.PlaySoundEffect("FK_SFX_CARD_SLAP_DOWN");
                // The first card keeps its position. Later cards get a random offset of up to ±150
                // horizontally and ±25 vertically, so they look piled up.
                if (count > 0) {
                    ((RectTransform)card.transform).anchoredPosition = new Vector2(UnityEngine.Random.Range(-150f, 150f), UnityEngine.Random.Range(-25f, 25f));
                }
                card.transform.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-8f, 8f));
                // From() plays each tween starting at the given value and ending at the current
                // one, so the card shrinks from 1.3 scale and its fade starts at alpha 1.
                card.transform.DOScale(UnityEngine.Vector3.one*1.3f, 0.15f).From();
                card.GetComponent<UnityEngine.CanvasGroup>().DOFade(1, 0.15f).From();
                
                // The counter updates only from the second card onwards. After the third card it
                // shows "3" and pulses.
                if (++count > 1) {
                    counterLabel.text = count.ToString();
                    counterLabel.transform.DOScale(UnityEngine.Vector3.one*1.15f, 0.15f).From();
                }
                yield return card;
            }
        }
    }
}
