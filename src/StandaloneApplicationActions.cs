/*
 * Quits the application when a cancel button is pressed on a gamepad while no dialog is open. It
 * also reveals the on-screen cancel button when enabled.
 */
using UnityEngine;
using com.galrarex;

public class StandaloneApplicationActions : MonoBehaviour
{
    public GameObject cancelButton;

    void Awake()
    {
        cancelButton.gameObject.SetActive(false);
    }

    void OnEnable()
    {
		cancelButton.gameObject.SetActive(true);
        GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
    }

    void OnDisable()
    {
        GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
    }

    private void OnGamepadButtonPressed(PressedButton button, int cid)
    {
        // Any open dialog blocks quitting.
        if (BaseDialog.activeDialogues.Count != 0)
        {
            return;
        }

        if (com.galrarex.GameData.Get.IsCancel(button))
        {
            Quit();
        }
    }

    public void Quit()
    {
        Debug.Log("System player quit");
        GlobalSystem.QuitApplication();
    }
}
