/*
 * Plays particle feedback on a character's scorable moves. Initialize binds the Character,
 * subscribes to OnScoreableMoveTriggered and mirrors the four category effects for an opponent.
 * OnDisable unsubscribes, and OnEnable resubscribes once a character is bound. Each event plays
 * the category's effect, recolors power and freeze children from GameData, and always plays the
 * burst.
 */
using UnityEngine;

namespace com.galrarex
{
    public class AcceptedInputFeedback : MonoBehaviour
    {
        public ParticleSystem topRockParticle;
        public ParticleSystem downRockarticle;
        public ParticleSystem powerParticle;
        public ParticleSystem freezeParticle;
        public ParticleSystem characterBurst;

        /// <summary>
        /// Stays null until Initialize, which makes OnEnable and OnDisable do nothing before
        /// binding.
        /// </summary>
        private Character character;

        /// <summary>
        /// Subscription happens in Initialize, and re-enabling after a disable
        /// resubscribes.
        /// </summary>
        void OnEnable()
        {
            if(character) {
                // Removing the handler first keeps it from being attached twice.
                character.OnScoreableMoveTriggered -= OnScoreableMoveTriggered;
                character.OnScoreableMoveTriggered += OnScoreableMoveTriggered;
            }
        }

        void OnDisable()
        {
            if(character) {
                character.OnScoreableMoveTriggered -= OnScoreableMoveTriggered;
            }
        }

        public void Initialize(Character c) {
            character = c;
			character.OnScoreableMoveTriggered += OnScoreableMoveTriggered;
            // Negating x mirrors the four category effects for the opponent, so (1,1,1) becomes
            // (-1,1,1). The burst is not mirrored, and a second Initialize would flip the effects
            // back.
            if(character.opponent) {
                topRockParticle.transform.localScale = Vector3.Scale(topRockParticle.transform.localScale,new Vector3(-1,1,1));
                downRockarticle.transform.localScale = Vector3.Scale(downRockarticle.transform.localScale,new Vector3(-1,1,1));
                powerParticle.transform.localScale = Vector3.Scale(powerParticle.transform.localScale,new Vector3(-1,1,1));
                freezeParticle.transform.localScale = Vector3.Scale(freezeParticle.transform.localScale,new Vector3(-1,1,1));
            }
        }

        private void OnScoreableMoveTriggered(Sequence s, float duration)
        {

            // A category outside these four plays only the burst.
            if (s.category == MoveCategory.TOPROCK) {
                topRockParticle.gameObject.SetActive(true);
                topRockParticle.Play();
            } else if (s.category == MoveCategory.DOWNROCK) {
                downRockarticle.gameObject.SetActive(true);
                downRockarticle.Play();
            } else if (s.category == MoveCategory.POWER) {
                powerParticle.gameObject.SetActive(true);
                // GetComponentsInChildren includes powerParticle itself, so it and each child get
                // the POWER color before playing.
                var subps = powerParticle.GetComponentsInChildren<ParticleSystem>();
                for(int i=0;i<subps.Length;i++) {
                    var main = subps[i].main;
                    main.startColor = GameData.Get.GetColorForMoveCategory(MoveCategory.POWER);
                }
                powerParticle.Play();
            } else if (s.category == MoveCategory.FREEZE) {
                freezeParticle.gameObject.SetActive(true);
                var subps = freezeParticle.GetComponentsInChildren<ParticleSystem>();
                for(int i=0;i<subps.Length;i++) {
                    var main = subps[i].main;
                    main.startColor = GameData.Get.GetColorForMoveCategory(MoveCategory.FREEZE);
                }
                freezeParticle.Play();
            }
            // always play burst
            characterBurst.gameObject.SetActive(true);
            characterBurst.Play();
        }
    }
}
