/*
 * Base behaviour for modal dialogs kept in a shared static stack: Start pushes the dialog,
 * OnDestroy removes it, and only the dialog on top reacts to gamepad submit and cancel. Each
 * enabled dialog listens to the static OnVisibilityChanged event, so whenever any dialog opens or
 * closes, the one now on top moves UI selection to its firstSelected object. Close and Confirm run
 * their callback and destroy the object. That destruction pops the stack, unpauses for pausing
 * dialogs, and fires OnAllDialogsClosed once the stack is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BaseDialog : UIBehaviour 
{            

        public TMPro.TextMeshProUGUI editableTextLabel;
        public bool pauseOnOpen;

        public GameObject firstSelected;

        [Header("If button defined, dialog will close automatically")]
        public Button closeButton;

        /// <summary>
        /// These start as empty delegates; Close and Confirm still check for null in case a caller
        /// assigns null.
        /// </summary>
        public Action _onClose = () => {};
        public Action _onConfirm = () => {};

        protected EventSystem eventSystem;

        public static Action<BaseDialog, bool> OnVisibilityChanged = (BaseDialog dialog, bool b) => {};
        public static Action OnAllDialogsClosed = () => { };
        /// <summary>
        /// Ordered by opening time; the last entry is the active dialog.
        /// </summary>
        public static List<BaseDialog> activeDialogues = new List<BaseDialog>();

        public static bool anyDialoguesOpen { get { return activeDialogues.Any(); } }

        protected override void OnEnable()
        {
                    base.OnEnable();
                    GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
                    OnVisibilityChanged += VisibilityChanged;
                    // The close button goes through OnCancel, so a subclass override also applies
                    // to it. The listener is removed in OnDisable, so re-enabling does not stack a
                    // second one.
                    if(closeButton != null)
                        closeButton.onClick.AddListener(OnCancel);
        }

        protected override void OnDisable()
        {
                    GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
                    OnVisibilityChanged -= VisibilityChanged;
                    if (closeButton != null)
                        closeButton.onClick.RemoveListener(OnCancel);
                    base.OnDisable();
        }

        protected virtual void OnGamepadButtonPressed(PressedButton button, int cid)
        {
                // The press is ignored unless the stack is empty or this dialog is on top.
                if (activeDialogues != null && activeDialogues.Count > 0 && activeDialogues[activeDialogues.Count - 1] != this)
                        return;

                if (button == GameData.Get.SubmitButton)
                {
                        OnSubmit();
                }
                else if (GameData.Get.IsCancel(button))
                {
                        OnCancel();
                }
        }

        private void VisibilityChanged(BaseDialog d, bool b)
        {
            // The list can be empty when the last dialog is destroyed while other dialogs are
            // still subscribed.
            if (activeDialogues.Count > 0 && activeDialogues[activeDialogues.Count - 1] == this)
            {
                UpdateFirstSelected();
            }
        }

        protected virtual void UpdateFirstSelected()
        {
                if (firstSelected != null)
                {
                        eventSystem.SetSelectedGameObject(firstSelected);
                }
        }

        protected virtual void OnSubmit()
        {
                var activeGameObject = eventSystem.currentSelectedGameObject;
                if (activeGameObject == null)
                        return;

                // A GlobalSystemButtonHandler on the selected object takes the press instead of
                // the standard submit event.
                com.galrarex.GlobalSystemButtonHandler gsClick = activeGameObject.GetComponent<com.galrarex.GlobalSystemButtonHandler>();
                if (gsClick)
                {
                        gsClick.OnClick();
                        return;
                }

                ExecuteEvents.Execute(activeGameObject, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
        }

        protected virtual void OnCancel()
        {
                Close();
        }

        protected override void Start()
        {
                base.Start();
                // Must be found before UpdateFirstSelected runs, both just below and through the
                // event raised further down, since both use it.
                eventSystem = FindObjectOfType<EventSystem>();

                if (firstSelected != null)
                {
                        UpdateFirstSelected();
                }

                // The push happens after OnEnable has subscribed, so the event raised next reaches
                // this dialog's own VisibilityChanged while it is the top entry.
                activeDialogues.Add(this);
                OnVisibilityChanged(this, true);

                if (pauseOnOpen)
                {
                     Singleton<GlobalSystem>.Instance.Paused = true;
                }
        }

        protected override void OnDestroy()
        {
                activeDialogues.Remove(this);
                OnVisibilityChanged(this, false);
                // Fires only when this was the last dialog on the stack.
                if(!anyDialoguesOpen)
                        OnAllDialogsClosed();

                // Unpausing is skipped when the GlobalSystem instance is null.
                if (pauseOnOpen && Singleton<GlobalSystem>.Instance != null)
                {
                    Singleton<GlobalSystem>.Instance.Paused = false;
                }

                base.OnDestroy();
        }

        public virtual void Close()
        {
                if (_onClose != null) _onClose();
                // Destroying the object leads to OnDestroy, which pops the stack.
                Destroy(gameObject);
        }

        public virtual void Confirm()
        {
                // Same flow as Close, but with a confirm rumble first and _onConfirm instead of
                // _onClose.
                Singleton<GlobalSystem>.Instance.rumbleManager.Play(com.galrarex.rumble.RumbleTrigger.ConfirmMenu);
                if (_onConfirm != null) _onConfirm();
                Destroy(gameObject);
        }

        public bool IsActiveDialog()
        {
                // Returns false for an empty stack, where LastOrDefault yields null.
                return activeDialogues.LastOrDefault() == this;
        }
}
