/*
 * Shows a list of panels one at a time inside a dialog. Start instantiates any panel that has no
 * parent yet under the container, shows only the first, and shows the confirm button or the next
 * button depending on the panel count. NextButton and BackButton hide the current panel, show its
 * neighbour and fire OnPanelChanged. Reaching the last panel swaps next for confirm. Close goes
 * through BackButton, so closing steps back one panel and only closes the dialog from the first
 * panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class NavigationDialog : BaseDialog {
    public Transform panelContainer;
    public List<GameObject> panels;
    protected int index;
    public Button nextButton; 
    public Button confirmButton;

	/// <summary>
	/// Starts as an empty lambda, so Start and the buttons can call it without a null check.
	/// </summary>
	public Action<GameObject, int> OnPanelChanged = (g,i) =>  { };
	static Action<GameObject, int> acs;

    protected override void Start()
    {
		if (panelContainer == null) {
			panelContainer = this.transform;
		}
        for (int i = 0; i < panels.Count; i++)
        {
			if (panels[i].transform.parent == null) {
				Debug.Log ("prefab '" + panels [i].name + "' not yet instantiated, so doing that now");
				panels [i] = Instantiate (panels [i], panelContainer, false);
			}
            if (i == 0)
            {
                panels[i].gameObject.SetActive(true);
                OnPanelChanged(panels[i], i);
            }
            else
            {
                panels[i].gameObject.SetActive(false);
            }
        }
        if(confirmButton)
            confirmButton.gameObject.SetActive(panels.Count <= 1);
        if(nextButton)
            nextButton.gameObject.SetActive(panels.Count > 1);
        base.Start();
    }

    public virtual void NextButton()
    {
        if (index + 1 < panels.Count)
        {
            panels[index].gameObject.SetActive(false);
            panels[++index].gameObject.SetActive(true);
			OnPanelChanged (panels[index], index);
        }

        // This runs even when no step was taken, so pressing next on the last panel applies the
        // confirm-button state again.
        if(index == panels.Count - 1)
        {
            if(nextButton)
                nextButton.gameObject.SetActive(false);
            if (confirmButton)
                confirmButton.gameObject.SetActive(true);
        }
    }

    public virtual void BackButton()
    {
		if (index == 0) {
			base.Close ();
			return;
		}

        if (index - 1 >= 0)
        {
            panels[index].gameObject.SetActive(false);
            panels[--index].gameObject.SetActive(true);
			OnPanelChanged (panels[index], index);
        }
    
        if (nextButton)
            nextButton.gameObject.SetActive(true);
        if (confirmButton)
            confirmButton.gameObject.SetActive(false);
    }

    public override void Close()
    {
        BackButton();
    }
}
