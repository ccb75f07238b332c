/*
 * Mirrors a character's tilt onto a Slider on the same GameObject while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{ 
    public class BalanceSlider : MonoBehaviour
    {

        Character character;
        Slider balanceSlider;

        void Awake()  {
            balanceSlider = this.gameObject.GetComponent<Slider>();
        }

        public void Initialize(Character ch) {
            character = ch;
        }

        void OnEnable()
        {
            // Subscription happens only on enable. A character passed to Initialize while the
            // object is already enabled is heard only after the next disable and enable.
            if (character) {
                character.OnTiltChanged += OnTiltChanged;        
            }
        }

        void OnDisable()
        {
            if (character) {
                character.OnTiltChanged -= OnTiltChanged;        
            }
        }


        private void OnTiltChanged(float tilt)
        {
            // The Slider clamps the tilt to its min and max.
            balanceSlider.value =  tilt;
        }
        
    }
}
