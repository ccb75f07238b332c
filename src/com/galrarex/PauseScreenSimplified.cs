/*
 * A pause dialog in which X or Y toggles the shared instructions flag, showing the status text
 * only while instructions are off. Plus or Minus closes the dialog, and cancel or Quit returns to
 * the map.
 */
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;

namespace com.galrarex {
	public class PauseScreenSimplified : BaseDialog {
		public Text statusText;

		protected override void OnEnable () {
			base.OnEnable();

			statusText.gameObject.SetActive(!GameState.Get.instructionsEnabled);
		}

		protected override void OnGamepadButtonPressed (PressedButton button, int cid) {
			if ( button == PressedButton.X || button == PressedButton.Y) {
				bool newValue = !GameState.Get.instructionsEnabled;
				GameState.Get.instructionsEnabled = newValue;
				statusText.gameObject.SetActive(!newValue);
				
			}

			if ( button == PressedButton.Plus || button == PressedButton.Minus) {
				Close();
			}
			base.OnGamepadButtonPressed (button, cid);
		}

        /// <summary>
        /// Cancelling leaves for the map rather than just closing the pause screen.
        /// </summary>
        protected override void OnCancel()
        {
            GlobalSystem.ReturnToMap();

        }

		public void Quit () {
			OnCancel();            
		}
	}
}
