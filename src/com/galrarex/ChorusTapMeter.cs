/*
 * Fills a slider by one step for each accepted input whose controller id equals playerId, and
 * resets it to zero whenever the component is enabled. Once the value reaches maxValue, the
 * particle effect plays, and it plays again on each later matching input.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    public class ChorusTapMeter : MonoBehaviour
    {
        public Slider slider;
        public ParticleSystem particles;
        public int playerId;

        private void OnEnable()
        {
            slider.value = 0;
            InputBase.OnAcceptedInput += OnAcceptedInput;
        }

        private void OnDisable()
        {
            InputBase.OnAcceptedInput -= OnAcceptedInput;
        }

        private void OnAcceptedInput(PressedButton button, int cid)
        {
            if (cid != playerId)
                return;

            slider.value++;

            if(slider.value >= slider.maxValue)
            {
                particles.Play();
            }
        }
    }
}
