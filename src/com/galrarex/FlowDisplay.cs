/*
 * Shows flow popups for one character. A pooled bonus visual shows the score for four beats when
 * the character's scoring reports a flow bonus. A pooled failure visual shows for two beats on an
 * upkeep failure or a fall, except during a tutorial. Each visual's completion callback releases
 * it back to its pool.
 */
using UnityEngine;

namespace com.galrarex
{
    public class FlowDisplay : MonoBehaviour
    {
        public BonusVisual flowBonusPrefab;
        public BonusVisual flowFailurePrefab;

        private BonusVisualPooler flowBonusPooler;
        private BonusVisualPooler flowFailurePooler;

        Character character;

        private void Awake()
        {
            // Pools of two bonus visuals and one failure visual, parented under this object.
            flowBonusPooler = new BonusVisualPooler(2, flowBonusPrefab, transform);
            flowFailurePooler = new BonusVisualPooler(1, flowFailurePrefab, transform);
        }

        void OnEnable()
        {
            if (character)
                Initialize(character);
        }

        void OnDisable()
        {
            // Unsubscribes the current character but keeps it, so OnEnable can subscribe it again.
            var kept = character;
            Initialize(null);
            character = kept;

            flowBonusPooler.DeactivateAll();
            flowFailurePooler.DeactivateAll();
        }

        public void Initialize(Character c)
        {
            // Unsubscribing the previous character first keeps a handler from being attached twice
            // when Initialize is called again, including with null.
            if (character)
            {
                character.scoring.OnFlowBonus -= ShowGoodFlow;
                character.OnUpkeepFailure -= OnUpkeepFailure;
                character.OnFall -= OnFall;
            }

            character = c;

            if (character)
            {
                character.scoring.OnFlowBonus += ShowGoodFlow;
                character.OnUpkeepFailure += OnUpkeepFailure;
                character.OnFall += OnFall;
            }
        }

        void OnUpkeepFailure()
        {
            ShowBadFlow();
        }

        void OnFall(Character c)
        {
            ShowBadFlow();
        }

        void ShowBadFlow()
        {
            if (GameState.Get.current.tutorial != null)
                return;

            // The cast yields null if the pooled prefab is not a FlowFailureVisual.
            var visual = flowFailurePooler.GetObject() as FlowFailureVisual;
            visual.Show(GlobalSystem.Instance.metronome.TimePerBeat * 2.0f, () => {
                flowFailurePooler.ReleaseObject();
            });
        }

        void ShowGoodFlow(float value)
        {
            var visual = flowBonusPooler.GetObject() as FlowBonusVisual;
            visual.score = value;
            visual.Show(GlobalSystem.Instance.metronome.TimePerBeat * 4.0f, () => {
                flowBonusPooler.ReleaseObject();
            });
        }
    }
}
