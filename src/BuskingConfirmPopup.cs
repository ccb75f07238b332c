/*
 * Confirmation dialog for a busking location, built on NavigationDialog's panel index. Start
 * titles it with the localized, upper-cased location name and shows the waiting opponent if there
 * is one. It also offers a practice-mode switch on the first panel when game data and tutorial
 * progress allow it. Gamepad input is handled here in full: submit moves through the panels and
 * confirms on the last one, cancel goes back, and Y toggles practice mode, which writes the dance
 * mode into the current level play config.
 */
using com.galrarex;
using com.galrarex.rumble;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class BuskingConfirmPopup : NavigationDialog
{
        public CharacterPin characterPin;
        public GameObject crowdImage;
        public GameObject practiceModeButton;
        public GameObject practiceModeImage;
        public GameObject practiceModeIcon;

        /// <summary>
        /// Local on/off state for the toggle; the level play config reads the dance mode written
        /// into GameState.
        /// </summary>
        private bool practiceMode;
        private string locationString;

        protected override void Start()
        {
                base.Start();

                practiceMode = false;

                practiceModeImage.SetActive(false);
                practiceModeIcon.SetActive(false);

                // The button is shown only when PracticeModeOnMap is on and the SOLO_INTRO
                // tutorial flag is set.
                if (!GameData.Get.PracticeModeOnMap || (GameState.Get.tutorialFlags & TutorialFlag.SOLO_INTRO) == 0)
                {
                        practiceModeButton.SetActive(false);
                }

                // The key is "Location/" followed by the current location's id.
                locationString = LocalizationManager.GetTranslation(string.Format("Location/{0}", GameState.Get.current.locationConfig.id), true).ToUpper();

                editableTextLabel.text = locationString;

                if (characterPin)
                {
                        if (GameState.Get.current.opponentCharacterConfig != null)
                        {
                                characterPin.Bind(GameState.Get.current.opponentCharacterConfig);

                                string opponentName = characterPin.characterName.text;
                                // Adds a second line under the bound name, coloured with a
                                // TextMeshPro colour tag.
                                characterPin.characterName.text = string.Format("{0}\n<#CCCCCCFF>{1}", opponentName,
                                    LocalizationManager.GetTranslation("IS HERE", true));
                        }
                        else
                        {
                                characterPin.gameObject.SetActive(false);
                        }
                }
        }

        protected override void OnGamepadButtonPressed(PressedButton button, int cid)
        {
                // As in the base check, only the top dialog of a non-empty stack takes input.
                if (BaseDialog.activeDialogues.Count > 0 && BaseDialog.activeDialogues[BaseDialog.activeDialogues.Count - 1] != this)
                        return;

                if (button == GameData.Get.SubmitButton)
                {
                        // When a character selector is present, submit advances only on a valid
                        // selection. Otherwise it plays the locked sound and the disabled rumble
                        // on the pressing controller.
                        var characterSelector = GetComponentInChildren<CharacterSelector>();
                        if (characterSelector)
                        {
                                if (characterSelector.ValidSelection)
                                {
                                        RumbleManager.Get.Play(cid, RumbleTrigger.ConfirmMenu);
                                        NextButton();
                                }
                                else
                                {
                                        AudioManager.Get.PlaySoundEffect("FK_GAME_SFX_LOCKED_MENU_ITEM");
                                        RumbleManager.Get.Play(cid, RumbleTrigger.DisabledMenu);
                                }
                        }
                        else
                        {
                                NextButton();
                        }
                }
                else if (GameData.Get.IsCancel(button))
                {
                        BackButton();
                }
                else if (button == PressedButton.Y)
                {
                        // Practice mode toggles only on the first panel, and only while its button
                        // is shown.
                        if (index == 0 && practiceModeButton.activeInHierarchy)
                        {
                                TogglePracticeMode();
                        }
                }
        }

        /// <summary>
        /// Unlike the base Confirm, this does not destroy the object; only the rumble and
        /// _onConfirm run.
        /// </summary>
        public override void Confirm()
        {
                Singleton<GlobalSystem>.Instance.rumbleManager.Play(RumbleTrigger.ConfirmMenu);
                if (_onConfirm != null) _onConfirm();
        }

        public override void NextButton()
        {
                // On the last panel, submit confirms instead of advancing.
                if (index == panels.Count - 1)
                {
                        Debug.Log("BuskingConfirmPopup::NextButton()");
                        Confirm();
                }
                else
                {
                        base.NextButton();
                }
        }

        protected override void OnSubmit()
        {
                Debug.Log("BuskingConfirmPopup::OnSubmit()");
                // Runs the base submit on the selected object first, then confirms as well.
                base.OnSubmit();
                Confirm();
        }

        public override void BackButton()
        {
                // Backing out of the first panel sets the dance mode back to solo freestyle.
                if (index == 0)
                {
                        GameState.Get.currentLevelPlayConfig.danceMode = DanceMode.SOLO_FREESTYLE;
                }
                base.BackButton();
        }

        public void TogglePracticeMode()
        {
                practiceMode = !practiceMode;
                if (practiceMode)
                {
                        Debug.Log("Enabled Practice Mode.");
                        GameState.Get.currentLevelPlayConfig.danceMode = DanceMode.PRACTICE;
                        // Practice mode hides the crowd and the opponent pin and shows the
                        // practice visuals.
                        crowdImage.SetActive(false);
                        practiceModeIcon.SetActive(true);
                        practiceModeImage.SetActive(true);

                        if (characterPin)
                                characterPin.gameObject.SetActive(false);
                }
                else
                {
                        GameState.Get.currentLevelPlayConfig.danceMode = DanceMode.SOLO_FREESTYLE;
                        crowdImage.SetActive(true);
                        practiceModeIcon.SetActive(false);
                        practiceModeImage.SetActive(false);

                        // The opponent pin comes back only if an opponent is configured, the same
                        // condition Start uses.
                        if (characterPin && GameState.Get.current.opponentCharacterConfig != null)
                                characterPin.gameObject.SetActive(true);
                }
        }
}
