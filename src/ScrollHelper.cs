/*
 * Turns gamepad button changes into scroll motion. While enabled, it listens to GamepadInput and
 * sets the ScrollRect's velocity whenever a changed button state includes one of the configured
 * down or up buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollHelper : MonoBehaviour {
    private ScrollRect scroller;
	[HideInInspector]
	public PressedButton downButtons = PressedButton.Down | PressedButton.StickLDown | PressedButton.StickRDown;
	[HideInInspector]
	public PressedButton upButtons = PressedButton.Up | PressedButton.StickLUp | PressedButton.StickRUp;
	public float scrollSpeed = 0.1f;

	// Use this for initialization
	void Start () {
        scroller = GetComponent<ScrollRect>();
    }

    void OnEnable()
	{
		GamepadInput.OnGamepadButtonStateChange += OnGamepadStateChange;
	}

	void OnDisable()
	{
		GamepadInput.OnGamepadButtonStateChange -= OnGamepadStateChange;
	}

	private void OnGamepadStateChange(PressedButton button, int cid)
    {
        // scroller stays null if there is no ScrollRect on this GameObject, or if an event arrives
        // before Start has run; either way the event only logs a warning.
        if(scroller == null)
        {
            Debug.LogWarning("ScrollHelper couldn't find ScrollRect instance");
            return;
        }

		// Check if PressedButton contains our desired scroll buttons.
		// If so, set the scroll velocity.
		if((button & downButtons) > 0)
		{
			// Down is checked first, so it wins when both groups are set. Velocity is assigned
			// rather than added, so repeated events don't build up speed.
			scroller.velocity = Vector2.up * scrollSpeed;
		}
		else if((button & upButtons) > 0)
		{
			scroller.velocity = Vector2.down * scrollSpeed;
		}
    }

}
