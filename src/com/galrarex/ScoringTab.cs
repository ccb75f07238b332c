/*
 * Each time the tab opens, it hides every detail container, clears the selection, and re-selects
 * firstSelected one frame later.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using System.Collections;
namespace com.galrarex {
	public class ScoringTab : OptionsTab {
		public GameObject detailContainers;
		EventSystem eventSystem;

		public override void OnEnable() {
			eventSystem = FindObjectOfType<EventSystem>();
			foreach (Transform child in detailContainers.transform) {
				child.gameObject.SetActive(false);
			}
			StartCoroutine (ForceHighlight ());
		}

		IEnumerator ForceHighlight() {
			// Clearing first makes the later selection raise select events even if firstSelected
			// was already selected.
			eventSystem.SetSelectedGameObject (null);
			yield return new WaitForEndOfFrame ();
			eventSystem.SetSelectedGameObject (firstSelected);
		}
	}
}
