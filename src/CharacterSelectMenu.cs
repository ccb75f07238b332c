/*
 * Handles gamepad submit and cancel on the character select screen by sending "Next" or "Back" to
 * the global state machine. The handler is subscribed only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using com.galrarex;
using System.Linq;

public class CharacterSelectMenu : MonoBehaviour
{
    private void OnEnable() {
        GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
    }

    private void OnDisable() {
        GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
    }

    private void OnGamepadButtonPressed(PressedButton button, int cid) {
        if(button == GameData.Get.SubmitButton) {
            OnSubmit();
        }
        else if(GameData.Get.IsCancel(button)) {
            OnCancel();
        }
    }

    public void OnCancel() {
        Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Back");
    }

    public void OnSubmit() {
        // "Next" is sent only when every CharacterSelector found is active in the hierarchy and
        // has a valid selection. With no selectors found, All returns true, so the menu still
        // advances.
        if (FindObjectsOfType<CharacterSelector>().All(cs => cs.gameObject.activeInHierarchy && cs.ValidSelection)) {
            Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Next");
        } else {
            Debug.Log("Sorry, one or more players have an invalid character selection.");
        }
    }
}
