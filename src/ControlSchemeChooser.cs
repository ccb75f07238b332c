/*
 * Lets the player choose a button pattern config from a dropdown that lists GameData's available
 * configs by name. Choosing one stores it in GameData and raises OnControlSchemeChanged.
 */
using com.galrarex;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ControlSchemeChooser : MonoBehaviour {
	public static event Action OnControlSchemeChanged = () => {};

	private Dropdown dropdown;
	private List<ButtonPatternConfig> configs;
	private int index;

	void Awake() {
		dropdown = gameObject.GetComponent<Dropdown>();

		var options = new List<string>();
		configs = GameData.Get.availablePatternConfigs;
		for (int i = 0; i < configs.Count; i++) {
			options.Add(configs[i].name);
		}
		
		dropdown.ClearOptions();
		dropdown.AddOptions(options);
		dropdown.RefreshShownValue();

		dropdown.onValueChanged.AddListener(OnValueChanged);
	}

	/// <summary>
	/// Each enable selects the current config by name, and the first match wins; with no match,
	/// index keeps its previous value, zero at first. Changing dropdown.value also runs
	/// OnValueChanged, which stores the config again and raises the event.
	/// </summary>
	private void OnEnable() {
		var configName = GameData.Get.buttonPatternConfig.name;
        for (int i = 0; i < configs.Count; i++) {
            if (configs[i].name == configName) {
            	index = i;
            	break;
            }
        }

        dropdown.value = index;
	    dropdown.RefreshShownValue();
	}

	private void OnValueChanged(int i) {
		if (i >= configs.Count) return;
		index = i;
		GameData.Get.buttonPatternConfig = configs[index];
		ControlSchemeChooser.OnControlSchemeChanged();
	}
}
