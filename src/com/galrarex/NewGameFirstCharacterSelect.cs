/*
 * Handles the first character choice of a new game. It records the character last reported by
 * CharacterSelector and acts on gamepad submit or cancel only after a two second delay from
 * enabling. Submit with a defined character assigns it to the single player, unlocking it first
 * when the BASICS flag is unset. It then sends the global state machine toward the intro or the
 * tutorial. Cancel sends Back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    public class NewGameFirstCharacterSelect : MonoBehaviour
    {
        public GameObject instructions;
        float startTime;
        CharacterId selectedCharacter = CharacterId.NONE;
        float inputDelayTime = 2.0f;

        void OnEnable()
        {
            GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
            CharacterSelector.OnCharacterSelected += OnCharacterSelected;
            // The delay is measured from each enable, so every return to this screen restarts it.
            startTime = Time.time;

            // Instructions are hidden once the BASICS tutorial flag is set.
            if ((GameState.Get.tutorialFlags & TutorialFlag.BASICS) != 0)
            {
                instructions.SetActive(false);
            }
        }

        void OnDisable()
        {
            GamepadInput .OnGamepadButtonPressed -= OnGamepadButtonPressed;
            CharacterSelector.OnCharacterSelected -= OnCharacterSelected;
        }

        private void OnGamepadButtonPressed(PressedButton button, int cid)
        {
            if(Time.time < startTime + inputDelayTime)
            {
                return;
            }

            if (button == GameData.Get.SubmitButton)
            {
                OnSubmit();
            }
            else if (GameData.Get.IsCancel(button))
            {
                OnCancel();
            }
        }

        private void OnCharacterSelected(CharacterId id)
        {
            selectedCharacter = id;
        }

        public void OnCancel()
        {
            GlobalSystem.Instance.GlobalFSM.SendEvent("Back");
        }

        public void OnSubmit()
        {
            // Submit does nothing until the selection counts as defined.
            if (selectedCharacter.IsDefined())
            {
                if ((com.galrarex.GameState.Get.tutorialFlags & com.galrarex.TutorialFlag.BASICS) == 0)
                {
                    com.galrarex.GameState.Get.UnlockFirstPlayer(selectedCharacter);
                }

                GameState.Get.current.SetCharacterForPlayer(com.galrarex.PlayerId.SINGLE, selectedCharacter);

                // Make sure they get the intro tutorial...
                if ((com.galrarex.GameState.Get.tutorialFlags & com.galrarex.TutorialFlag.INTRO) == 0)
                {
                    com.galrarex.GameState.Get.tutorialFlags |= com.galrarex.TutorialFlag.INTRO;
                    com.galrarex.GameState.Get.Save();
                    Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Next");
                }
                else
                {
                    Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Tutorial");
                }
            }
        }
    }
}
