/*
 * Shows a crowd sprite chosen by size, and hides itself while any BaseDialog is visible, returning
 * once activeDialogues is empty. It uses the same Start and OnDestroy subscription as
 * CharacterPin.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

namespace com.galrarex {

	public class CrowdPin : MonoBehaviour {
		public Text completionLabel;
		public Image crowdImage;
		public List<Sprite> crowds;

		/// <summary>
		/// The size is 1-based, so size 3 selects crowds[2], and a size above the list count leaves
		/// the sprite unchanged.
		/// </summary>
		public void SetCrowdSize(int size) {
			if(size <= crowds.Count) {
				crowdImage.sprite = crowds [size-1];
			}
		}

		void Start() {
			BaseDialog.OnVisibilityChanged += OnDialogVisibilityChanged;
		}
		
		void OnDestroy() {
			BaseDialog.OnVisibilityChanged -= OnDialogVisibilityChanged;
		}
		
		void OnDialogVisibilityChanged(BaseDialog dialog, bool b) {
			if (b) {
				gameObject.SetActive(false);
			} else {
				if (BaseDialog.activeDialogues.Count == 0) {
					gameObject.SetActive(true);
				}
			}
		}
	}
}
