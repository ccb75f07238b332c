using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.galrarex
{
    /// <summary>
    /// UI helpers; the extension forms (button.AddEventListener(...) and so on) are in the global Extensions.
    /// </summary>
    public static class UIUtils
    {
        /// <summary>
        /// Links the selectables in list order with explicit navigation: the next one is down and/or right,
        /// the previous one up and/or left. Circular joins the ends; skipDisabled leaves out the
        /// non-interactable ones.
        /// </summary>
        public static void MakeLinearNavigation<T>(IEnumerable<T> items, bool circular = true, bool horizontal = true, bool vertical = true, bool skipDisabled = false) where T : Selectable
        {
            var list = items.Where(s => s != null && (!skipDisabled || s.IsInteractable())).ToList();
            int n = list.Count;
            for (int i = 0; i < n; i++)
            {
                Selectable prev = i > 0 ? list[i - 1] : (circular ? list[n - 1] : null);
                Selectable next = i < n - 1 ? list[i + 1] : (circular ? list[0] : null);
                var nav = new Navigation();
                nav.mode = Navigation.Mode.Explicit;
                if (vertical)
                {
                    nav.selectOnUp = prev;
                    nav.selectOnDown = next;
                }
                if (horizontal)
                {
                    nav.selectOnLeft = prev;
                    nav.selectOnRight = next;
                }
                list[i].navigation = nav;
            }
        }

        public static void AddEventListener(UIBehaviour target, EventTriggerType type, Action<BaseEventData> callback)
        {
            var entry = new EventTrigger.Entry();
            entry.eventID = type;
            entry.callback.AddListener(data => callback(data));
            target.gameObject.AddOrGetComponent<EventTrigger>().triggers.Add(entry);
        }

        public static void AddEventListener(UIBehaviour target, EventTriggerType type, Action<UIBehaviour, BaseEventData> callback)
        {
            AddEventListener(target, type, data => callback(target, data));
        }

        // The callback hears selection (true) and deselection (false) of the target.
        public static void AddSelectEventListenerGroup(UIBehaviour target, Action<bool, UIBehaviour, BaseEventData> callback)
        {
            AddEventListener(target, EventTriggerType.Select, data => callback(true, target, data));
            AddEventListener(target, EventTriggerType.Deselect, data => callback(false, target, data));
        }

        // The T on the selected object, or null when nothing is selected or it has no T.
        public static T GetSelectedComponent<T>(EventSystem eventSystem) where T : Component
        {
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null)
                return null;
            var c = eventSystem.currentSelectedGameObject.GetComponent<T>();
            return c != null ? c : null;
        }

        public static void ExecuteSubmit(Selectable target)
        {
            ExecuteEvents.Execute(target.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }
}
