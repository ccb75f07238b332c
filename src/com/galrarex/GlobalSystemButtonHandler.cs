/*
 * Hooks a Button's click to one of several actions chosen in the inspector. OnEnable caches the
 * Button and adds OnClick to its onClick, and OnDisable removes it. OnClick dispatches on type: it
 * sends fsmEvent to the global FSM or to targetFsm, opens a dialog by prefab name, or runs a
 * PresetAction through GlobalSystem. Preset actions cover menu navigation, restarting a dance,
 * pause and breakdeck screens, or a Submit event forwarded to the selected UI object. A value
 * outside either enum throws.
 */
namespace com.galrarex
{
    using UnityEngine;
    using UnityEngine.UI;

    public class GlobalSystemButtonHandler : MonoBehaviour
    {
        /// <summary>
        /// The numbers are fixed explicitly because Unity stores enum fields by value. Renumbering
        /// would change what existing configured buttons select.
        /// </summary>
        public enum ButtonType : int
        {
            GlobalFsmEvent = 0,
            PresetAction = 1,
            ShowDialog = 5,
            LocalFsmEvent = 10
        }
        /// <summary>
        /// None is a real choice that makes the click do nothing. Any undeclared number still
        /// throws in DoPresetAction.
        /// </summary>
        public enum PresetAction : int
        {
            None = 0,
            NavigateBack = 1,
            Submit = 2,
            ReturnToMenu = 10,
            RestartDance = 11,
            ReturnToMap = 12,
            ReturnToPrevious = 13,
            ShowOptionsScreen = 80,
            ShowBreakdeckView = 81
        }

        public ButtonType type;

        /// <summary>
        /// Read only for ButtonType.ShowDialog.
        /// </summary>
        public string dialogPrefabName;

        /// <summary>
        /// Used by both GlobalFsmEvent and LocalFsmEvent.
        /// </summary>
        public string fsmEvent;

        public PresetAction action;

        /// <summary>
        /// Read only for LocalFsmEvent; when it is null, the event is dropped with a warning.
        /// </summary>
        public global::PlayMakerFSM targetFsm;

        /// <summary>
        /// Not read in this class.
        /// </summary>
        public int customValue;

        private Button btn;

        private void OnEnable()
        {
            // The Button is looked up once, and later enables reuse it. With no Button, nothing is
            // wired, but OnClick stays public and can still be called directly.
            if (btn == null)
            {
                btn = GetComponent<Button>();
            }

            if (btn != null)
            {
                btn.onClick.AddListener(OnClick);
            }
        }

        /// <summary>
        /// RemoveListener drops only this handler's OnClick, so runtime listeners other scripts
        /// added stay, and one OnClick remains after each disable/enable pair. Listeners set in
        /// the Inspector stay.
        /// </summary>
        private void OnDisable()
        {
            if (btn != null)
            {
                btn.onClick.RemoveListener(OnClick);
            }
        }

        public void OnClick()
        {
            // Each branch uses only the fields that belong to its type. For example, a
            // GlobalFsmEvent button ignores targetFsm and dialogPrefabName.
            switch (type)
            {
                case ButtonType.GlobalFsmEvent:

                    Debug.Log("Sending GlobalFSM event: " + fsmEvent);

                    // The event is sent even when fsmEvent is empty.
                    Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent(fsmEvent);


                    break;
                case ButtonType.LocalFsmEvent:

                    if (targetFsm != null)
                    {
                        targetFsm.SendEvent(fsmEvent);
                    }
                    else
                    {
                        Debug.LogWarning("Tried to send fsm event '" + fsmEvent + "' but no target fsm defined");
                    }
                    break;
                case ButtonType.ShowDialog:
                    GlobalSystem.ShowDialog(dialogPrefabName);
                    break;

                case ButtonType.PresetAction:
                    DoPresetAction();
                    break;

                default:
                    // Reached only for a numeric value not in ButtonType, so a corrupt setting
                    // fails on the click, not on load.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private void DoPresetAction()
        {
            // Only the Submit case is handled locally. The others hand off to GlobalSystem.
            switch (action)
            {
                case PresetAction.ReturnToMenu:
                    GlobalSystem.ReturnToMenu();
                    break;
                case PresetAction.RestartDance:
                    GlobalSystem.RestartDance();
                    break;
                case PresetAction.ReturnToMap:
                    GlobalSystem.ReturnToMap();
                    break;
                case PresetAction.ReturnToPrevious:
                    GlobalSystem.ReturnToPreviousMenu();
                    break;
                case PresetAction.NavigateBack:
                    GlobalSystem.NavigateBack();
                    break;
                case PresetAction.Submit:
                    // Sends Submit to the object the EventSystem currently has selected, as a
                    // keyboard or gamepad submit would. Any exception, such as one from having no
                    // current EventSystem, is swallowed, so the click then does nothing.
                    try
                    {
                        var ed = UnityEngine.EventSystems.EventSystem.current;
                        var go = ed.currentSelectedGameObject;
                        UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.ISubmitHandler>(go, new UnityEngine.EventSystems.BaseEventData(ed), UnityEngine.EventSystems.ExecuteEvents.submitHandler);

                    }
                    catch
                    {
                        //suppressing exceptions here bc of questionable cross-platform support
                    }
                    break;
  
                case PresetAction.ShowOptionsScreen:
                    GlobalSystem.ShowPauseScreen();
                    break;
                case PresetAction.ShowBreakdeckView:
                    GlobalSystem.ShowBreakdeckView();
                    break;
                case PresetAction.None:
                    break;

                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
