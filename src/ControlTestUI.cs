/*
 * Debug input source whose on-screen test buttons send the same control events a real input would.
 * On start it finds the object tagged Player and registers with that character's command
 * controller. While enabled it registers again whenever Character.ControllerChanged fires, so
 * swapping controllers keeps the buttons working. Taps, rotations, pinch and the "2" flicks go
 * through OnDirectCommand with only a control type; the four plain flicks go through OnInput with
 * a unit direction.
 */
using UnityEngine;

using com.galrarex;

public class ControlTestUI : InputBase
{
    Character player;

    void Start()
    {
        GameObject go = GameObject.FindGameObjectWithTag("Player");
        // With no Player-tagged object, player stays unset and nothing is registered until a
        // controller-change event arrives.
        if (go)
        {
            this.player = go.GetComponent<Character>();
            Init(player, player.commandController);
        }
    }

    void OnEnable()
    {
        // The handler is added here and removed in OnDisable, so a disabled panel ignores
        // controller swaps until it is enabled again and another swap occurs.
        Character.ControllerChanged += Init;
    }

    void OnDisable()
    {
        Character.ControllerChanged -= Init;
    }

    void Init(Character character, CommandController controller)
    {
        this.player = character;
        // Guards against registering twice when Start and the ControllerChanged event both run
        // Init; an unload reports no controller, and there is nothing to register with.
        if (controller != null && !controller.inputs.Contains(this))
        {
            controller.RegisterInput(this);
        }
    }


    public void ToggleVisibility()
    {
        // Deactivating the object also runs OnDisable, which stops listening for controller
        // changes.
        this.gameObject.SetActive(!this.gameObject.activeSelf);
    }

    #region test buttons
    public void DoSlowTap()
    {
        OnDirectCommand.Invoke(ControlType.SLOW_TAP);
    }

    public void DoFastTap()
    {
        OnDirectCommand.Invoke(ControlType.FAST_TAP);
    }

    public void DoAltTap()
    {
        OnDirectCommand.Invoke(ControlType.ALT_TAP);
    }

    public void DoFastAltTap()
    {
        OnDirectCommand.Invoke(ControlType.FAST_ALT_TAP);
    }

    public void DoFlickUp()
    {
        // Vector2.up is (0, 1); the other plain flick buttons pass the down, left and right unit
        // vectors the same way.
        OnInput.Invoke(ControlType.FLICK, Vector2.up);
    }
    public void DoFlickDown()
    {
        OnInput.Invoke(ControlType.FLICK, Vector2.down);
    }
    public void DoFlickLeft()
    {
        OnInput.Invoke(ControlType.FLICK, Vector2.left);
    }
    public void DoFlickRight()
    {
        OnInput.Invoke(ControlType.FLICK, Vector2.right);
    }

    public void DoFlickUp2()
    {
        OnDirectCommand.Invoke(ControlType.UP2);
    }
    public void DoFlickDown2()
    {

        OnDirectCommand.Invoke(ControlType.DOWN2);
    }
    public void DoFlickLeft2()
    {

        OnDirectCommand.Invoke(ControlType.LEFT2);
    }
    public void DoFlickRight2()
    {

        OnDirectCommand.Invoke(ControlType.RIGHT2);
    }

    public void DoClockwise()
    {
        OnDirectCommand.Invoke(ControlType.CLOCKWISE);
    }
    public void DoCounterclockwise()
    {
        OnDirectCommand.Invoke(ControlType.COUNTERCLOCKWISE);
    }
    public void DoPinch()
    {
        OnDirectCommand.Invoke(ControlType.PINCH);
    }
    public void DoExpand()
    {
        OnDirectCommand.Invoke(ControlType.EXPAND);
    }
    #endregion
}
