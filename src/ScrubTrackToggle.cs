/*
 * Passes its Toggle's value to every OnToggle listener, and resets the toggle to off each time it
 * is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ScrubTrackToggle : MonoBehaviour {
	/// <summary>
	/// It starts with an empty handler, so raising the event never finds it null.
	/// </summary>
	public static event Action<bool> OnToggle = b=>{};

	private Toggle t;
	private ScrubTrackWidget s;
	
	void Awake() {
		t = gameObject.GetComponent<Toggle> ();
	}
	
	void OnEnable () {
		t.isOn = false;
	}
	
	public void Toggle(bool b) {
		OnToggle (b);
	}
}
