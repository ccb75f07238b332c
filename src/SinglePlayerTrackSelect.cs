/*
 * Creates one item per enabled routine of the current location under the container, hides the
 * template, then after a short wait links the items' buttons for linear navigation and focuses the
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using UnityEngine;
using UnityEngine.UI;

public class SinglePlayerTrackSelect : MonoBehaviour {
	[UnityNotNull]
	public SinglePlayerTrackSelectItem routineItemPrefab;
	[UnityNotNull]
	public GameObject routineContainer;

    void Start () {
		StartCoroutine(Initialize());
	}

	IEnumerator Initialize() {
		List<RoutineConfig> routines = GameState.Get.current.locationConfig.routines;
		List<Button> buttons = routines.Where(routine => routine.enabled).Select(routine => {
			SinglePlayerTrackSelectItem routineItem = Instantiate(routineItemPrefab);
			routineItem.transform.SetParent(routineContainer.transform, false);
			routineItem.Bind(routine);
			return routineItem.button;
		}).ToList();
		// The template is hidden only after cloning, so the clones start active.
		routineItemPrefab.gameObject.SetActive(false);

		yield return new WaitForSeconds(0.33f);
		
		UIUtils.MakeLinearNavigation(buttons, true, true, false);
		GamepadFocusHelper.AddTo(this);
		// If no routine is enabled, First() throws.
		buttons.First().Select();
	}
}
