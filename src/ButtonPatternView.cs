/*
 * Edits one button pattern row: ten toggle views each hold one input's bitmask, and a dropdown
 * picks the row's control type. Awake fills the dropdown with the enum's names, so option text and
 * enum names can be swapped for each other. A user's pick parses the text back into the enum, and
 * the ControlType setter finds the matching option to select. GetPattern and SetPattern copy the
 * ten masks out of and into the toggle views, and Delete only reports the row's index through the
 * static OnDelete event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ButtonPatternView : MonoBehaviour {
    public int                  index;
    public Dropdown              ControlTypeDropdown;

    public ButtonPatternToggleView A;
    public ButtonPatternToggleView B;
    public ButtonPatternToggleView X;
    public ButtonPatternToggleView Y;
    public ButtonPatternToggleView Up;
    public ButtonPatternToggleView Down;
    public ButtonPatternToggleView Left;
    public ButtonPatternToggleView Right;
    public ButtonPatternToggleView Clockwise;
    public ButtonPatternToggleView CounterClockwise;

    /// <summary>
    /// Starts with an empty handler, so Delete can invoke it without a null check.
    /// </summary>
    public static event Action<int> OnDelete = (i) => {};

    public bool         deleted { get; set; }

    private ControlType controlType;
    public ControlType ControlType {
        get {
            return controlType;
        }
        set {
            controlType = value;
            String controlTypeString = controlType.ToString();
            // Matching by text works because Awake built each option from Enum.GetNames; if no
            // option matches, FirstOrDefault yields null and IndexOf then returns -1.
            var o = ControlTypeDropdown.options.FirstOrDefault(o2 => {
                return o2.text.Equals(controlTypeString);
            });
            // Assigning value raises onValueChanged when the selection changes, and the handler
            // parses the same text back into controlType.
            ControlTypeDropdown.value = ControlTypeDropdown.options.IndexOf(o);
            ControlTypeDropdown.RefreshShownValue();
        }
    }
    
    private void Awake() {
        var options = new List<Dropdown.OptionData>();
        ControlTypeDropdown.ClearOptions();
        var controlTypes = Enum.GetNames(typeof(ControlType));

        for (int i = 0; i < controlTypes.Length; i++) {
            var o = new Dropdown.OptionData {
                text = controlTypes[i]
            };
            options.Add(o);
        }

        ControlTypeDropdown.AddOptions(options);
        ControlTypeDropdown.onValueChanged.AddListener(OnValueChanged); 
    }

    private void OnValueChanged(int v) {
        // v indexes the options in the order Awake added them.
        controlType = (ControlType) Enum.Parse(typeof(ControlType), ControlTypeDropdown.options[v].text);
    }

    public ButtonPattern GetPattern() {
        ButtonPattern p = new ButtonPattern() {
            A = A.flag,
            B = B.flag,
            X = X.flag,
            Y = Y.flag,
            Up = Up.flag,
            Down = Down.flag,
            Left = Left.flag,
            Right = Right.flag,
            Clockwise = Clockwise.flag,
            CounterClockwise = CounterClockwise.flag
        };
        return p;
    }

    /// <summary>
    /// SetFlag on each toggle view turns its toggles on or off to match the pattern's bits.
    /// </summary>
    public void SetPattern(ButtonPattern p) {
        A.SetFlag(p.A);
        B.SetFlag(p.B);
        X.SetFlag(p.X);
        Y.SetFlag(p.Y);
        Up.SetFlag(p.Up);
        Down.SetFlag(p.Down);
        Left.SetFlag(p.Left);
        Right.SetFlag(p.Right);
        Clockwise.SetFlag(p.Clockwise);
        CounterClockwise.SetFlag(p.CounterClockwise);
    }

    public void Delete() {
        ButtonPatternView.OnDelete(index);
    }
}
