// Stand-in for the HSV Picker asset: HSVPicker, a colour picker that reports each picked colour through onValueChanged.
using System;
using UnityEngine;
using UnityEngine.Events;

public class HSVPicker : MonoBehaviour
{
	[Serializable]
	public class ColorChangedEvent : UnityEvent<Color> { }

	public Color currentColor = Color.white;
	public ColorChangedEvent onValueChanged = new ColorChangedEvent();

	// The user's pick (the host's part here).
	public void AssignColor(Color color)
	{
		currentColor = color;
		onValueChanged.Invoke(color);
	}
}
