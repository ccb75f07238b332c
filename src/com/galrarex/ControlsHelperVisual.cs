/*
 * Shows the control hint for the current move. A ControlType picks one helper object, which is
 * moved under shownHelpers after the helpers already there are moved to hiddenHelpers. The move
 * category switches the top-rock and down-rock helpers on or off and, when showControllers is set,
 * tints the two controller images. Bind passes in the values from a card state's config.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex {
    public class ControlsHelperVisual : MonoBehaviour {
        public GameObject controllersContainer;
        public bool showControllers = true;

        public Image leftJoyCon;
        public Image rightJoyCon;

        public Transform shownHelpers;
        public Transform hiddenHelpers;

        public Color faded;

        public GameObject topRockHelper;
        public GameObject downRockHelper;

        [Header("Control Objects")]
        public GameObject A_Button;
        public GameObject B_Button;
        public GameObject X_Button;
        public GameObject Y_Button;

        public GameObject Clockwise1;
        public GameObject Clockwise2;
        public GameObject CounterClockwise1;
        public GameObject CounterClockwise2;

        public GameObject FreezeUp;
        public GameObject FreezeDown;
        public GameObject FreezeLeft;
        public GameObject FreezeRight;

        /// <summary>
        /// Built in Awake. PINCH and EXPAND reuse the second clockwise and counter-clockwise
        /// objects, and the four directions ending in 2 map to the freeze helpers.
        /// </summary>
        private Dictionary<ControlType, GameObject> controlToHelpers;
    
        private void Awake() {
            controlToHelpers = new Dictionary<ControlType, GameObject>();
            controlToHelpers[ControlType.A] = A_Button;
            controlToHelpers[ControlType.B] = B_Button;
            controlToHelpers[ControlType.X] = X_Button;
            controlToHelpers[ControlType.Y] = Y_Button;
            controlToHelpers[ControlType.CLOCKWISE] = Clockwise1;
            controlToHelpers[ControlType.COUNTERCLOCKWISE] = CounterClockwise1;
            controlToHelpers[ControlType.PINCH] = Clockwise2;
            controlToHelpers[ControlType.EXPAND] = CounterClockwise2;
            controlToHelpers[ControlType.UP2] = FreezeUp;
            controlToHelpers[ControlType.DOWN2] = FreezeDown;
            controlToHelpers[ControlType.LEFT2] = FreezeLeft;
            controlToHelpers[ControlType.RIGHT2] = FreezeRight;
        }

        private void OnEnable() {
            // Each enable resets showControllers to false, so the controller images are tinted
            // only if it is set to true again afterwards.
            showControllers = false;
            controllersContainer.SetActive(showControllers);
            topRockHelper.SetActive(false);
            downRockHelper.SetActive(false);
        }

        public void Bind(CharacterMoveCardState cardState) {
            var c = cardState.GetConfig();
            DisplayControl(c.moveCategory, c.controlType);
        }

        public void DisplayControl(MoveCategory category, ControlType control) {
            // A control with no entry leaves the helper already shown in place.
            if (controlToHelpers.ContainsKey(control)) {
                ShowControlObject(controlToHelpers[control]);
            }
            topRockHelper.SetActive(category == MoveCategory.TOPROCK);
            downRockHelper.SetActive(category == MoveCategory.DOWNROCK);


            if (showControllers) {
                // FUNK and DOWNROCK fade the left image, POWER fades the right and FREEZE darkens
                // both; other categories keep the previous colors.
                if (category == MoveCategory.FUNK || category == MoveCategory.DOWNROCK) {
                    leftJoyCon.color = faded;
                    rightJoyCon.color = Color.black;
                } else if (category == MoveCategory.POWER) {
                    leftJoyCon.color = Color.black;
                    rightJoyCon.color = faded;
                } else if (category == MoveCategory.FREEZE) {
                    leftJoyCon.color = Color.black;
                    rightJoyCon.color = Color.black;
                }
            }
        }

        private void ShowControlObject(GameObject o) {
            foreach (Transform t in shownHelpers) {
                // worldPositionStays false keeps each object's local position, rotation and scale,
                // so it takes its place in the new parent's layout.
                t.SetParent(hiddenHelpers, false);
            }
            o.transform.SetParent(shownHelpers, false);
        }
    }
}
