/*
 * Drives one option row in a settings menu. Selection events from the UI event system switch it
 * between a highlight colour, with a sound, and grey. Selecting it also raises OnWidgetSelected so
 * a listening tab can refresh its description panel. OnEnable resets the look to match the current
 * selection and limits which rows can be clicked before the basics tutorial.
 */
using System;
using System.Collections.Generic;
using com.galrarex;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SettingsWidget : UIBehaviour, ISelectHandler, IDeselectHandler {
	public TextMeshProUGUI label;
	public string header;
	public string defaultBodyText;
	public bool showArrows;
	public List<Graphic> graphicsToHighlight;
	public TextMeshProUGUI prevLabel;
	
	/// <summary>
	/// Both events start with an empty handler, so they can be invoked with no null check even when
	/// nothing is subscribed.
	/// </summary>
	public event Action<SettingsWidget> OnWidgetSelected = w => { };
	public event Action<string> OnWidgetUpdated = s => { };
	public Color highlightColor = Color.white;
	public bool validAtNewGame = true;

	protected override void OnEnable() {
		// Skipped in the editor, since ExecuteInEditMode also runs OnEnable outside play mode.
		if (Application.isPlaying) {
			if (FindObjectOfType<EventSystem>().currentSelectedGameObject == gameObject) {
				SetHighlight(true, false);
			}
			else {
				SetHighlight(false, true);
			}
			Button button = GetComponent<Button>();
			// Until the BASICS tutorial flag is set, only rows marked validAtNewGame stay
			// clickable; after that, interactable is left unchanged.
			if (button && (GameState.Get.tutorialFlags & TutorialFlag.BASICS) == 0) {
				button.interactable = validAtNewGame;
			}
			if (prevLabel) {
				prevLabel.gameObject.SetActive(false);
				prevLabel.text = LocalizationManager.GetTranslation("LANGUAGE");
			}
		}
	}

	public void OnSelect(BaseEventData eventData) {
		Debug.Log ("SettingsWidget SELECT: " + this.gameObject.name);
		SetHighlight (true);
		OnWidgetSelected(this);
	}

	public void OnDeselect(BaseEventData eventData) {
		Debug.Log ("SettingsWidget DESELECT: " + this.gameObject.name);
		SetHighlight (false);
	}

	void SetColor(Color c) {
		for (int i = 0; i < graphicsToHighlight.Count; i++) {
			graphicsToHighlight[i].color = c;
		}
	}
	void SetHighlight(bool active, bool playSFX = true) {
		if (active) {
			if (playSFX) {
				AudioManager.Get.PlaySoundEffect("FK_SFX_OPTION_BUTTON_A", 0f);
			}
			if (label != null) {
				label.color = GameData.Get.HighlightColor;
			}
			SetColor(highlightColor);
		} else {
			if (label != null) {
				label.color = Color.grey;
			}
			SetColor(Color.grey);
		}
	}
}
