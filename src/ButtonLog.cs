/*
 * Keeps a rolling log of recent gamepad presses in the child Text elements, oldest first, one
 * press per slot. It recolours the whole log when a pattern result arrives. Awake gathers the text
 * slots and the queue before OnEnable subscribes to the two static input events.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using com.galrarex;

public class ButtonLog : MonoBehaviour
{
    public Color altColor;
    private List<Text> buttons;
    /// <summary>
    /// The queue's capacity is the number of text slots.
    /// </summary>
    private Queue<string> presses;

    void OnEnable()
    {
        GamepadInput.OnGamepadButtonPressed += OnButtonPress;
        InputGamepad.OnPattern += OnPatternProcessed;
    }

    void OnDisable()
    {
        GamepadInput.OnGamepadButtonPressed -= OnButtonPress;
        InputGamepad.OnPattern -= OnPatternProcessed;
    }

    void Awake()
    {
        buttons = new List<Text>(gameObject.GetComponentsInChildren<Text>());
        presses = new Queue<string>();

        for(int i = 0; i < buttons.Count; i++)
        {
            Text bText = buttons[i];
            bText.text = " ";

            // Even-numbered slots use altColor, so the log alternates colours.
            if (i % 2 == 0)
                bText.color = altColor;
        }
    }

    public void OnButtonPress(PressedButton button, int cid)
    {
        // A full queue drops its oldest entry first. With four slots, the fifth press pushes out
        // the first.
        if (presses.Count == buttons.Count)
            presses.Dequeue();

        presses.Enqueue(button.ToString());

        string[] pressedButtons = presses.ToArray();

        // Slots beyond the current number of presses are blanked.
        for(int i = 0; i < buttons.Count; i++)
        {
            if(i < pressedButtons.Length)
            {
                buttons[i].text = pressedButtons[i];
            }
            else
            {
                buttons[i].text = string.Empty;
            }
        }
    }

    void OnPatternProcessed(bool b)
    {
        // Success restores the alternating colours. Failure turns every slot red until the next
        // success.
        if (b)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                Text bText = buttons[i];
                if (i % 2 == 0)
                    bText.color = altColor;
                else
                    bText.color = Color.white;
            }
        }
        else
        {
            for(int i = 0; i < buttons.Count; i++)
            {
                buttons[i].color = Color.red;
            }
        }
    }
}
