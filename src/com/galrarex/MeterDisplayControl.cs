/*
 * Shows the power or freeze meter to match the character's current scorable sequence and hides
 * both otherwise, reacting to the animation controller's sequence-change event.
 */
using UnityEngine;

namespace com.galrarex
{
    public class MeterDisplayControl : MonoBehaviour
    {
        public MoveMeter powerMeter;
        public MoveMeter freezeMeter;
        public MojoMeter mojoMeter;
        

        private Character character;

        private void OnEnable()
        {
            if (character)
            {
                character.animationController.OnSequenceChanged += OnSequenceChanged;
            }
        }

        private void OnDisable()
        {
            if (character)
            {
                character.animationController.OnSequenceChanged -= OnSequenceChanged;
            }
        }


        /// <summary>
        /// Sets the character before activating the object, so an OnEnable caused by that
        /// activation finds it and subscribes; all three meters start hidden.
        /// </summary>
        public void Initialize(Character c)
        {
            character = c;
            powerMeter.Hide();
            freezeMeter.Hide();
            mojoMeter.Hide();
            gameObject.SetActive(true);
        }
        private void OnSequenceChanged(Sequence seq)
        {
            
            if (MoveListUtil.IsScorableSequence(seq))
            {
                if (seq.category == MoveCategory.POWER)
                {
                    powerMeter.Show();
                    freezeMeter.Hide();
                    mojoMeter.Hide();
                }
                else if (seq.category == MoveCategory.FREEZE)
                {
                    freezeMeter.Show();
                    powerMeter.Hide();
                    mojoMeter.Hide();
                }
                else
                {
                    // Scorable sequences of other categories hide both move meters but leave the
                    // mojo meter as it is; this class only ever hides it.
                    powerMeter.Hide();
                    freezeMeter.Hide();
                }
            }
            else
            {
                powerMeter.Hide();
                freezeMeter.Hide();
            }

        }
    }
}
