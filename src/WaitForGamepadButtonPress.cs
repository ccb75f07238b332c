using UnityEngine;

/// <summary>
/// Yield instruction that waits until any controller presses one of the buttons in the mask.
/// </summary>
public class WaitForGamepadButtonPress : CustomYieldInstruction
{
	readonly PressedButton mask;
	bool pressed;

	public WaitForGamepadButtonPress(PressedButton mask)
	{
		this.mask = mask;
		GamepadInput.OnGamepadButtonPressed += OnPressed;
	}

	void OnPressed(PressedButton button, int cid)
	{
		if ((button & mask) == 0)
			return;
		pressed = true;
		GamepadInput.OnGamepadButtonPressed -= OnPressed;
	}

	public override bool keepWaiting
	{
		get { return !pressed; }
	}
}
