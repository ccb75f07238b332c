/*
 * Mirrors the character's animation speed on the TwoSidedSlider attached to the same object.
 * Initialize only stores the character. The subscription happens in OnEnable, so updates flow only
 * once the object is enabled after Initialize, as happens when HUDController shows it.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using com.galrarex;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    public class VelocitySlider : MonoBehaviour
    {
        Character character;

        TwoSidedSlider velocitySlider;

        void Awake()
        {
            velocitySlider = gameObject.GetComponent<TwoSidedSlider>();
        }

        public void Initialize(Character ch)
        {
            character = ch;
        }

        void OnEnable()
        {
            if (character)
            {
                // The subscription is tied to enable state, so speed changes are not applied while
                // the slider is hidden.
                character.animationController.OnSpeedChanged += OnSpeedChanged;
            }
        }

        void OnDisable()
        {
            if (character)
            {
                character.animationController.OnSpeedChanged -= OnSpeedChanged;
            }
        }

        void OnSpeedChanged(float speed)
        {
            // Raw speed is written unscaled, so it must fit the slider's own range.
            velocitySlider.value = speed;
        }
    }
}
