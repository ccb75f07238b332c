/*
 * Drives a gamepad menu made of buttons. Initialize gathers the buttons and links their
 * navigation. It also hooks select and deselect so each recolors its label, and select
 * additionally rumbles and plays a menu sound; each then raises OnSelect or OnDeselect. Pressing
 * the gamepad submit button activates whatever the EventSystem has selected; Start finds the
 * EventSystem and optionally seeds it with firstSelected. Disable and Enable toggle every button's
 * interactability together with the focus helper added in Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuGroup : UIBehaviour
{
    public GameObject firstSelected;

    protected  EventSystem eventSystem;
    private com.galrarex.GamepadFocusHelper focusHelper;

    private List<Button> allButtons = new List<Button>();
    
    private Button currentButton;
    
    /// <summary>
    /// Both events start with an empty handler so they can be raised with no subscribers.
    /// </summary>
    public event Action<Button> OnSelect = (b) => { };
    public event Action<Button> OnDeselect = (b) => { };
    
    protected override void OnEnable()
    {
        base.OnEnable();

        // Subscribed only while enabled, so a disabled menu ignores gamepad presses.
        GamepadInput.OnGamepadButtonPressed += OnGamepadButtonPressed;
    }
    
    protected override void OnDisable()
    {
        GamepadInput.OnGamepadButtonPressed -= OnGamepadButtonPressed;
        
        base.OnDisable();
    }

    protected override void Start()
    {
        base.Start();
        
        focusHelper = gameObject.AddOrGetComponent<com.galrarex.GamepadFocusHelper>();
        eventSystem = FindObjectOfType<EventSystem>();

        if (firstSelected != null)
        {
            eventSystem.SetSelectedGameObject(firstSelected);
        }
    }

    public void Initialize(bool cyclical, bool horizontal, bool vertical, List<Button> passedButtons = null)
    {
        // Passed buttons win; otherwise each active Button below this object is used, in hierarchy
        // order.
        allButtons = passedButtons ?? GetComponentsInChildren<Button>().ToList();

        com.galrarex.UIUtils.MakeLinearNavigation(allButtons, cyclical, horizontal, vertical);

        foreach (var b in allButtons)
        {
            b.AddEventListener(EventTriggerType.Select, (evt) =>
            {
                var text = b.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>();
                text.color = com.galrarex.GameData.Get.HighlightColor;
                com.galrarex.rumble.RumbleManager.Get.PlayDefaultForEvent(evt);
                com.galrarex.AudioManager.Get.PlayNextMenuSequenceClip();
                
                OnSelect(b);
            });
            b.AddEventListener(EventTriggerType.Deselect, (evt) =>
            {
                var text = b.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>();
                text.color = Color.grey;
                
                OnDeselect(b);
            });
        }
        
        allButtons[0].Select();
    }

    public void Disable()
    {
        if (focusHelper)
        {
            focusHelper.enabled = false;
        }

        foreach (var b in allButtons)
        {
            b.interactable = false;
        }
    }

    public void Enable()
    {
        foreach (var b in allButtons)
        {
            b.interactable = true;
        }

        if (focusHelper)
        {
            focusHelper.enabled = true;
        }
        else if (allButtons != null && allButtons.Count > 0)
        {
            // Without a focus helper, the first button is reselected after a 0.1 second wait
            // rather than at once.
            Waiters.Wait(0.1f, null).Then(() =>
            {
                allButtons[0].Select();
            });
        }
    }
    
    /// <summary>
    /// Only the submit button is handled here; subclasses can override this to react to other
    /// buttons.
    /// </summary>
    protected virtual void OnGamepadButtonPressed(PressedButton button, int cid)
    {
        if (button == com.galrarex.GameData.Get.SubmitButton)
        {
            OnSubmit();
        }
    }

    protected virtual void OnSubmit()
    {        
        var current = eventSystem.currentSelectedGameObject;
        if (current == null)
        {
            return;
        }

        // A selected object carrying a GlobalSystemButtonHandler gets that handler's OnClick. Any
        // other object receives a standard UI submit event.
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
}
