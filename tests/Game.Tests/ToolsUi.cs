using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Builds the plain UI objects that the debug-tool and UI-effect scenes would hold (J27, J28).
static class ToolsUi
{
	public static T Child<T>(GameObject parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	// A control with a child Text label, as the options-tab templates are.
	public static T Labelled<T>(string name) where T : Component
	{
		var go = new GameObject(name);
		var control = go.AddComponent<T>();
		Child<Text>(go, "Label");
		return control;
	}

	public static void Click(Transform target)
	{
		ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
	}
}
