/*
 * Binds a CharacterConfig to a pin by setting the portrait, the optional recruit badge and the
 * name, then shows the pin. From Start until it is destroyed, the pin hides whenever a BaseDialog
 * becomes visible and reappears only when no dialogs remain open.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace com.galrarex {
	public class CharacterPin : MonoBehaviour {
		public Image characterIcon;
		public CharacterRecruitBadge recruitBadge;
		public TextMeshProUGUI characterName;

		public void Bind(CharacterConfig characterConfig) {
			characterIcon.sprite = characterConfig.portraitSprite;
			// Turning off raycastTarget stops the portrait from catching pointer events.
			characterIcon.raycastTarget = false;

			if (recruitBadge) {
				recruitBadge.Bind(characterConfig.id);
			}

			if (characterName) {
				characterName.text = characterConfig.name;
			}

			gameObject.SetActive (true);
		}

		void Start() {
			// Subscribing in Start rather than OnEnable keeps the handler running while the pin is
			// inactive, so it can reactivate itself.
			BaseDialog.OnVisibilityChanged += OnDialogVisibilityChanged;
		}

		void OnDestroy() {
			BaseDialog.OnVisibilityChanged -= OnDialogVisibilityChanged;
		}

		void OnDialogVisibilityChanged(BaseDialog dialog, bool b) {
			if (b) {
				gameObject.SetActive(false);
			} else {
				// With two dialogs open, closing one keeps the pin hidden until the other closes.
				if (BaseDialog.activeDialogues.Count == 0) {
					gameObject.SetActive(true);
				}
			}
		}
	}
}
