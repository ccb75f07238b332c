/*
 * A selectable, record-style track entry that clones itself into a parent, binds to a routine and
 * location, and shows a locked or unlocked look. Locked items get a desaturated, darkened sleeve,
 * no vinyl, no animation and a hidden name. When selected, they tint the target graphic instead of
 * driving the animator.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
namespace com.galrarex {
	public class MultiPlayerTrackSelectItem : Selectable {
		public RoutineConfig routineConfig { get; private set; }

		[UnityNotNull]
		public TextMeshProUGUI label;
		[UnityNotNull]
		public Animator recordAnimator;
		[UnityNotNull]
		public Image recordVinyl;
		[UnityNotNull]
		public Image recordSleeve;
		[UnityNotNull]
		public Color normalColor;

		public bool locked { get; private set; }
		public LocationId locationId { get; private set; }

		public MultiPlayerTrackSelectItem CreateIn(Transform parent) {
			// Instantiates this object and activates the copy, because the prefab it is called on
			// may be inactive.
			var obj = Instantiate(gameObject, parent, false);
			obj.SetActive(true);
			var item = obj.GetComponent<MultiPlayerTrackSelectItem>();
			return item;
		}

		public void Bind(RoutineConfig routineConfig, LocationId locationId, bool locked) {
			this.routineConfig = routineConfig;
			this.locationId = locationId;
			this.locked = locked;
			name = string.Format("MultiPlayerTrackSelectItem ({0})", routineConfig.routineName);
			label.text = routineConfig.routineName.ToUpper();
			recordSleeve.sprite = routineConfig.icon;

			// Unlocked items stop here with the normal look. The rest only applies the locked
			// appearance.
			if (!locked) { return; }
			var hsl = Util.AddOrGetComponent<HueSaturationLightness>(recordSleeve.gameObject);
			hsl.saturation = -1f;
			hsl.lightness = -0.5f;

			recordAnimator.enabled = false;
			recordVinyl.gameObject.SetActive(false);
			label.color = colors.disabledColor;
			label.text = "???";
		}

		public override void OnSelect(BaseEventData eventData) {
			if(locked)
			{
				targetGraphic.color = colors.disabledColor;
			}else{
				// The opposite trigger is reset first so that a pending Normal trigger cannot fire
				// after the highlight. OnDeselect mirrors this.
				recordAnimator.ResetTrigger("Normal");
				recordAnimator.SetTrigger("Highlighted_Multiplayer");
			}
			base.OnSelect(eventData);
		}

		public override void OnDeselect(BaseEventData eventData) {
			if(locked)
			{
				targetGraphic.color = colors.normalColor;
			}else{
				recordAnimator.ResetTrigger("Highlighted_Multiplayer");
				recordAnimator.SetTrigger("Normal");
			}
			base.OnDeselect(eventData);
		}
	}
}
