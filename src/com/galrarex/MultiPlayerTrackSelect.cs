/*
 * Builds a grid of multiplayer track items, one for each routine of each configured location, and
 * lets the player pick one. Items are created once, on the first enable, from a hidden prefab, and
 * each is locked unless its location is unlocked. After a zero-length wait the first item is
 * selected, and the camera blur is switched on while the screen is enabled. Selecting an item
 * plays feedback and tweens the scroll position near the viewport edges. Submitting stores the
 * chosen routine and location in the current game state and hides the screen, unless the item is
 * locked.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using com.galrarex;
using DG.Tweening;
using com.galrarex.rumble;
namespace com.galrarex {
	public class MultiPlayerTrackSelect : MonoBehaviour {

		/// <summary>
		/// The screen counts as initialized once a first item exists.
		/// </summary>
		bool initialized { get { return first != null; } }

		[UnityNotNull]
		public MultiPlayerTrackSelectItem prefabTrackSelectItem;

		[UnityNotNull]
		public GridLayoutGroup gridLayout;

		[UnityNotNull]
		public ScrollRect scroller;

		MultiPlayerTrackSelectItem first;
		MultiPlayerTrackSelectItem lastSelected;

		const float SCROLL_EDGE_HEIGHT = 120f;
		const float SCROLL_DURATION = 0.3f;
		const float SCROLL_PADDING = 15f;

		void OnEnable () {
			if (!initialized) {
				Initialize ();
			}

			Waiters.Wait(0).Then (() => {
				first.Select();
			});

			var blur = Camera.main.GetComponent<BlurBehind> ();
			if (blur) {
				blur.activated = true;
			}
		}

		void OnDisable () {
			if (Camera.main) {
				var blur = Camera.main.GetComponent<BlurBehind> ();
				if (blur) {
					blur.activated = false;
				}
			}
		}

		void Initialize () {
			prefabTrackSelectItem.gameObject.SetActive (false);

			var state = GameState.Get;
			foreach ( var location in GameData.Get.locationConfig ) {
				var locationId = location.id;
				var locationState = state.locations[locationId];

				var locked = !locationState.unlocked;
				foreach ( var item in location.routines ) {
					var obj = prefabTrackSelectItem.CreateIn (gridLayout.transform);
					obj.Bind (item, location.id, locked);
					UIUtils.AddEventListener (obj, EventTriggerType.Select, OnItemSelect);
					if (first == null) {
						first = obj;
					}
				}
			}
		}

		void OnItemSelect (UIBehaviour obj, BaseEventData evt) {
			lastSelected = obj.GetComponent<MultiPlayerTrackSelectItem>();
			RumbleManager.Get.PlayDefaultForEvent(evt);
			AudioManager.Get.PlayNextMenuSequenceClip();


			var rt = obj.GetComponent<RectTransform>();
			float y = rt.anchoredPosition.y;
			float pos = -scroller.content.anchoredPosition.y;
			float height = scroller.viewport.rect.height;
			float max = scroller.content.rect.height - height;

			// screenPos is the negated content offset minus the item's y. Values under
			// SCROLL_EDGE_HEIGHT, or over the viewport height minus it, start a scroll.
			float screenPos = pos - y;

			if (screenPos < SCROLL_EDGE_HEIGHT) {
				// The pixel shift diff is divided by max, the scrollable height, to get a change
				// in verticalNormalizedPosition. For example, screenPos 100 gives diff -85, and
				// with max 1000 the position changes by -0.085 over 0.3 seconds.
				float diff = -screenPos + SCROLL_PADDING;
				float newY = scroller.verticalNormalizedPosition + diff / max;
				DOTween.To(()=> scroller.verticalNormalizedPosition, f => scroller.verticalNormalizedPosition = f, newY, SCROLL_DURATION);
			} else if (screenPos > height - SCROLL_EDGE_HEIGHT) {
				float diff = height - screenPos - rt.rect.height - SCROLL_PADDING;
				float newY = scroller.verticalNormalizedPosition + diff / max;
				DOTween.To(()=> scroller.verticalNormalizedPosition, f => scroller.verticalNormalizedPosition = f, newY, SCROLL_DURATION);
			}
        }

		public void Submit () {
			OnSubmit ();
		}

		protected void OnSubmit() {
			// The routine is cleared first, so a locked item or an empty selection leaves no
			// routine set.
			GameState.Get.current.routine = null;

			// The live EventSystem selection wins. lastSelected covers the case where nothing is
			// selected at submit time.
			MultiPlayerTrackSelectItem selectedItem = EventSystem.current.GetSelectedComponent<MultiPlayerTrackSelectItem>() ?? lastSelected;
			if (selectedItem) {
				if(selectedItem.locked)
				{
					AudioManager.Get.PlaySoundEffect("FK_GAME_SFX_LOCKED_MENU_ITEM");
					RumbleManager.Get.Play(RumbleTrigger.DisabledMenu);
					return;
				}
				GameState.Get.current.routine = selectedItem.routineConfig;
				GameState.Get.current.locationId = selectedItem.locationId;
				Confirm ();
			} else {
				Debug.Log("Nothing selected!");
			}
		}

		public void Confirm()
		{
			gameObject.SetActive(false);
		}
	}
}
