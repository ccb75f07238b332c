/*
 * Base for settings-style panels. Gamepad submit goes to the selected UI object and cancel goes to
 * Close, which runs the _onClose callback; Confirm rumbles, then runs _onConfirm. Child
 * SettingsWidgets are found once in Awake and watched while enabled. Selecting one puts its header
 * into displayPanelHeader, translated when a translation exists.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;

public class MenuHelper : UIBehaviour
{
    public GameObject firstSelected;

    protected EventSystem eventSystem;

    /// <summary>
    /// Callbacks start as empty actions; the null checks in Close and Confirm cover callers that
    /// assign null.
    /// </summary>
    public System.Action _onClose = () => { };
    public System.Action _onConfirm = () => { };

    public Text displayPanelHeader;

    SettingsWidget[] widgets;

    protected override void Awake()
    {
        base.Awake();

        // Gathered once, before OnEnable first subscribes; widgets added later are not watched.
        widgets = GetComponentsInChildren<SettingsWidget>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;

        for (var i = 0; i < widgets.Length; i++)
        {
            widgets[i].OnWidgetSelected += OnWidgetSelected;
        }
    }

    protected override void OnDisable()
    {
        GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;

        for (var i = 0; i < widgets.Length; i++)
        {
            widgets[i].OnWidgetSelected -= OnWidgetSelected;
        }

        base.OnDisable();
    }

    protected virtual void OnGamepadButtonPressed(PressedButton button, int cid)
    {
        if (button == com.galrarex.GameData.Get.SubmitButton)
        {
            OnSubmit();
        }
        else if (com.galrarex.GameData.Get.IsCancel(button))
        {
            OnCancel();
        }
    }

    protected virtual void OnSubmit()
    {
        // eventSystem is set in Start, so a press arriving before then is ignored.
        if (eventSystem == null)
        {
            return;
        }

        var current = eventSystem.currentSelectedGameObject;
        if (current == null)
        {
            return;
        }

        var globalButton = current.GetComponent<com.galrarex.GlobalSystemButtonHandler>();
        if (globalButton)
        {
            globalButton.OnClick();
        }
        else
        {
            ExecuteEvents.Execute(current, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
        }
    }

    /// <summary>
    /// Cancel closes the panel by default; subclasses may override this.
    /// </summary>
    protected virtual void OnCancel()
    {
        Close();
    }

    protected override void Start()
    {
        base.Start();

        eventSystem = FindObjectOfType<EventSystem>();

        if (firstSelected != null)
        {
            eventSystem.SetSelectedGameObject(firstSelected);
        }
    }

    /// <summary>
    /// Close does nothing besides the callback, so hiding the panel is up to whoever set _onClose.
    /// </summary>
    public virtual void Close()
    {
        if (_onClose != null)
        {
            _onClose();
        }
    }

    public virtual void Confirm()
    {
        Singleton<GlobalSystem>.Instance.rumbleManager.Play(com.galrarex.rumble.RumbleTrigger.ConfirmMenu);

        if (_onConfirm != null)
        {
            _onConfirm();
        }
    }

    private void OnWidgetSelected(SettingsWidget widget)
    {
        if (displayPanelHeader)
        {
            // The raw header is shown first and is kept when the translation comes back null or
            // empty.
            displayPanelHeader.text = widget.header;

            var locHeader = LocalizationManager.GetTranslation(widget.header);
            if (!string.IsNullOrEmpty(locHeader))
            {
                displayPanelHeader.text = locHeader;
            }
        }
    }
}
