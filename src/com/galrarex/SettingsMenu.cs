/*
 * Settings dialog. It loads the current music and sfx volumes into its sliders when shown and
 * writes slider changes back to AudioManager. It also switches the localization language by code
 * and offers credits and main-menu actions.
 */
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;

namespace com.galrarex
{
	public class SettingsMenu : ModalDialog
	{
        public Slider musicVolumeSlider;
        public Slider sfxVolumeSlider;

        protected override void OnEnable()
        {
            musicVolumeSlider.value = AudioManager.Get.musicVolume;
            sfxVolumeSlider.value = AudioManager.Get.sfxVolume;
        }

		public void OnLanguageSelect(string lang_code)
		{
			string lang = I2.Loc.LocalizationManager.GetLanguageFromCode(lang_code);
			// Unknown language codes are ignored, and the current language stays.
			if (I2.Loc.LocalizationManager.HasLanguage(lang))
			{
				I2.Loc.LocalizationManager.CurrentLanguage = lang;
			}
        }

        public void OnCreditsButton()
        {
			// The credits link comes from the localization table, so each language can open its
			// own page.
			Application.OpenURL(I2.Loc.LocalizationManager.GetTranslation("CreditsURL"));
		}
        
        public void OnMainMenu()
		{
			GlobalSystem.Instance.GlobalFSM.SendEvent("GlobalMainMenu");
		}

        public void OnMusicVolumeChanged(float value)
        {
            AudioManager.Get.musicVolume = value;
        }
        
        public void OnSfxVolumeChanged(float value)
        {
            AudioManager.Get.sfxVolume = value;
        }
    }
}
