/*
 * Leaves the disclaimer screen on a button click or gamepad submit by loading the MainMenu scene
 * in Single mode, which replaces the loaded scenes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using DG.Tweening;

using com.galrarex;

public class Disclaimer : MonoBehaviour
{
	public Button submitButton;

	private void OnEnable() {
		submitButton.onClick.AddListener(GotoMainMenu);
		GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
	}

	private void OnDisable() {
		GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
	}

	private void OnGamepadButtonPressed(PressedButton button, int cid) {
		if(button == GameData.Get.SubmitButton) {
			GotoMainMenu();
		}
	}

    private void GotoMainMenu() {
    	// The first call disables the component, so a click and a gamepad press in the same frame
    	// start only one scene load.
    	if (!enabled) return;
    	enabled = false;
    	SceneManager.LoadSceneAsync("MainMenu", LoadSceneMode.Single);
    }
}
