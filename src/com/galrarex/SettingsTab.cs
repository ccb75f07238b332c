/*
 * Runs the settings tab of an options menu. It listens to every SettingsWidget beneath it and
 * writes the selected option's header and description into a shared display panel. It also handles
 * the SFX volume slider and carries out the reset, credits, language and latency-calibration
 * actions. Widgets are gathered once in Awake, subscribed on enable and unsubscribed on disable.
 * The last selected widget becomes firstSelected.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.galrarex {
	public class SettingsTab : OptionsTab {
		public TextMeshProUGUI displayPanelHeader;
		public TextMeshProUGUI displayPanelBody;
		public Text displayPanelArrows;
		public Slider sfxVolumeSlider;
		public SettingsWidget languageButton;
		SettingsWidget[] widgets;
		float lastSaveTime;
		float saveCooldown = 1;

		void Awake() {
			widgets = GetComponentsInChildren<SettingsWidget>();
		}

		public override void OnEnable() {
			sfxVolumeSlider.value = AudioManager.Get.sfxVolume;
			sfxVolumeSlider.onValueChanged.AddListener(OnSfxVolumeChanged);
			foreach (SettingsWidget widget in widgets) {
				widget.OnWidgetSelected += OnWidgetSelected;
				widget.OnWidgetUpdated += OnWidgetUpdated;
			}
			base.OnEnable();
			// Fills the display panel right away for whichever widget is firstSelected.
			OnWidgetSelected(firstSelected.GetComponent<SettingsWidget>());
		}

		void OnDisable() {
			sfxVolumeSlider.onValueChanged.RemoveListener(OnSfxVolumeChanged);
			foreach (SettingsWidget widget in widgets) {
				widget.OnWidgetSelected -= OnWidgetSelected;
				widget.OnWidgetUpdated -= OnWidgetUpdated;
			}
		}

		void OnWidgetSelected(SettingsWidget widget) {
			displayPanelHeader.text = widget.header;
			displayPanelArrows.gameObject.SetActive(widget.showArrows);
			if (widget.GetComponentInChildren<Slider>() == sfxVolumeSlider) {
				// The volume is shown as a whole percentage: 0.75 formats with P0 to 75 %, with
				// spacing that depends on the current culture.
				displayPanelBody.text = AudioManager.Get.sfxVolume.ToString("P0");
				displayPanelHeader.text = LocalizationManager.GetTranslation("SFX VOLUME");
			}
			else if (widget == languageButton) {
				displayPanelBody.text = LocalizationManager.GetTranslation("Language/" + LocalizationManager.CurrentLanguageCode);
				displayPanelHeader.text = LocalizationManager.GetTranslation("CHANGE LANGUAGE");
			} else {
				// Widget headers may be translation keys; when no translation exists, the raw
				// header set above stays.
				string translated = LocalizationManager.GetTranslation(widget.header);
				if (!string.IsNullOrEmpty(translated)) {
					displayPanelHeader.text = translated;
				}
				displayPanelBody.text = widget.defaultBodyText;
			}
			// Remembered, so the next OnEnable describes this widget again.
			firstSelected = widget.gameObject;
		}

		void OnWidgetUpdated(string s) {
			displayPanelBody.text = s;
		}

		public void OnSfxVolumeChanged(float value) {
			AudioManager.Get.sfxVolume = value;
			AudioManager.Get.PlaySoundEffect("FK_SFX_OPTION_BUTTON_A", 0f);
			displayPanelBody.text = value.ToString("P0");
		}

		public void ResetGame() {
			AudioManager.Get.PlaySoundEffect("FK_SFX_OPTION_BUTTON_A", 0f);
			// The callback given to the dialog resets the game state and returns to the main menu.
			BaseDialog reset =  Util.ShowBaseDialog("ConfirmationDialog", null, ()=> {
				GameState.Get.InitializeToNewGame();
				Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("GlobalMainMenu");
			});
			reset.name = "Are you sure?";
			if (reset.editableTextLabel != null) {
				reset.editableTextLabel.text = LocalizationManager.GetTranslation("RESET_GAME_CONFIRMATION");
			}
		}

		public void ResetHighscores() {
			AudioManager.Get.PlaySoundEffect("FK_SFX_OPTION_BUTTON_A", 0f);
			GlobalSystem.ShowAlertDialog("Not implemented yet");
		}

		public void ShowCredits() {
			AudioManager.Get.PlaySoundEffect("FK_SFX_OPTION_BUTTON_A", 0f);
			Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("GlobalCredits");
		}

		public void ChangeLanguage() {
			AudioManager.Get.PlaySoundEffect("FK_SFX_OPTION_BUTTON_A", 0f);
			GameState.Get.languageCode = Singleton<Localization>.Instance.ChangeLanguage();
			if (languageButton) {
				OnWidgetSelected(languageButton);
				if (languageButton.prevLabel) {
					languageButton.prevLabel.gameObject.SetActive(true);
				}
			}
			// Saves at most once per second of unscaled time. A quick second change still updates
			// the language and the panel but returns before saving.
			if (lastSaveTime > Time.unscaledTime - saveCooldown) return;
			lastSaveTime = Time.unscaledTime;
			// save immediately
			GameState.Get.Save();
		}

		public void LoadLatencyCalibration() {
			displayPanelBody.text = LocalizationManager.GetTranslation("Loading/LOADING");
			Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("GlobalLatencyCalibration");
		}
	}
}
