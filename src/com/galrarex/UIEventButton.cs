/*
 * Turns a Button click into a UI Submit or Cancel event. The event goes either to a list of
 * explicit targets or up the hierarchy from the button's parent. Start adds OnSubmit to the
 * button's onClick once. With explicit targets, each is tried in order until one has a handler.
 * Otherwise ExecuteHierarchy climbs from the parent to the first object that handles the event.
 * The result is logged either way.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

namespace com.galrarex
{
    [RequireComponent(typeof(Button))]
    public class UIEventButton : UIBehaviour
    {
        public enum EventType
        {
            Submit = 0,
            Cancel = 1
        }

        public EventType eventType;

        [Tooltip("Optional. Attempt sending to these in order. When blank, events will be sent up the hierarchy instead")]
        public List<GameObject> explicitTargets;

        protected override void Start()
        {
            // The listener is added once in Start and never removed.
            GetComponent<Button>().onClick.AddListener(OnSubmit);
        }

        private void OnSubmit()
        {
            Debug.Log("UIEventButton::Onsubmit");

            GameObject result = null;
            var evd = new BaseEventData(EventSystem.current);

            // An empty list acts like a null one and falls through to the hierarchy search.
            if (explicitTargets != null && explicitTargets.Any())
            {
                if (eventType == EventType.Submit)
                {
                    // FirstOrDefault stops at the first object whose Execute returns true, meaning
                    // it had a handler. Later targets then never get the event, and the first one
                    // that handled it becomes result.
                    result = explicitTargets.FirstOrDefault(go => ExecuteEvents.Execute<ISubmitHandler>(go, evd, ExecuteEvents.submitHandler));
                }
                else if (eventType == EventType.Cancel)
                {
                    result = explicitTargets.FirstOrDefault(go => ExecuteEvents.Execute<ICancelHandler>(go, evd, ExecuteEvents.cancelHandler));
                }
            }
            else
            {
                if (eventType == EventType.Submit)
                {
                    // Starting at the parent keeps the event off this Button. Button handles
                    // Submit by clicking itself, which would call OnSubmit again.
                    result = ExecuteEvents.ExecuteHierarchy<ISubmitHandler>(transform.parent.gameObject, evd, ExecuteEvents.submitHandler);
                }
                else if (eventType == EventType.Cancel)
                {
                    result = ExecuteEvents.ExecuteHierarchy<ICancelHandler>(transform.parent.gameObject, evd, ExecuteEvents.cancelHandler);
                }
            }

            // A null result means no explicit target or ancestor had a matching handler.
            if (result == null)
            {
                Debug.LogWarningFormat("UIEventButton: {0} event not handled by anyone", eventType);
            }
            else
            {
                // The format arguments are deliberately out of order: {1} is the event type and
                // {0} is the handling object.
                Debug.LogFormat("UIEventButton: {1} event handled by {0}", result, eventType);
            }
        }

    }
}
