/*
 * Switches between quality levels 0 and 1. On enable, the toggle shows whether level 1 is active,
 * and a change applies level 1 when on or 0 when off, logging the level before and after.
 */
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;

public class QualityToggle : MonoBehaviour {
	private Toggle t;

	void Awake() {
		t = gameObject.GetComponent<Toggle> ();
	}

	void	OnEnable () {
		t.isOn = QualitySettings.GetQualityLevel() == 1;
	}
	
	public void ToggleQualitySettings(bool b) {
		Debug.Log ("Current QualityLevel: " + QualitySettings.GetQualityLevel() + " = " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
		// The second argument true also applies the expensive quality changes.
		if (b) QualitySettings.SetQualityLevel (1, true);
		else QualitySettings.SetQualityLevel (0, true);
		Debug.Log ("New QualityLevel: " + QualitySettings.GetQualityLevel() + " = " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
	}
}
