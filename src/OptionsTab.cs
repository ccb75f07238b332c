/*
 * Decides whether an options tab is shown in the current global state and focuses its first
 * control when the tab is enabled. ShouldDisplay compares the global state machine's active state
 * name against a fixed list of dance-related states, ignoring case.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;

public class OptionsTab : MonoBehaviour {

	public enum DisplayMode
	{
		ALWAYS = 0,
		MENU_ONLY = 1,
		DANCE_ONLY = 2,
		DEBUG_ONLY = 3,
		NEVER = 99,
	}
	public DisplayMode displayMode;
	public Button TabButton;
    public GameObject firstSelected;

    public bool ShouldDisplay()
    {
        string currentState = Singleton<GlobalSystem>.Instance.GlobalFSM.ActiveStateName;
        var dancingState = new List<string> { "Dance", "Multiplayer Dance", "TutorialBasics", "TutorialBasics Replay", "Practice" };

        // ALWAYS passes every check and returns true. For example, MENU_ONLY returns false while
        // the state is "practice", because the list lookup ignores case.
        if (displayMode == DisplayMode.DEBUG_ONLY && !Debug.isDebugBuild) { return false; }
        if (displayMode == DisplayMode.DANCE_ONLY && !dancingState.Contains(currentState, StringComparer.OrdinalIgnoreCase)) { return false; }
        if (displayMode == DisplayMode.MENU_ONLY && dancingState.Contains(currentState, StringComparer.OrdinalIgnoreCase)) { return false; }
        if (displayMode == DisplayMode.NEVER) { return false; }
        return true;
    }

    public virtual void OnEnable()
    {
        if (firstSelected != null)
        {
            Debug.Log("Showing tab: '" + gameObject.name + "'. First selected object=" + firstSelected.name);
            GameObject.FindObjectOfType<UnityEngine.EventSystems.EventSystem>().SetSelectedGameObject(firstSelected);
        }
    }
}
