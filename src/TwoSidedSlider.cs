using UnityEngine;
using UnityEngine.UI;

//This script is used for making two sliders move in opposite directions,
//for example the staminaBar makes it so that the white bar on the left grows the opposite direction as the right.

[ExecuteInEditMode]
public class TwoSidedSlider : MonoBehaviour
{
	/// <summary>
	/// Both sliders get the same value; the opposite movement comes from their configured
	/// directions.
	/// </summary>
	public Slider left, right;
	private float v = 0.5f;

	public float value
	{
		get { return v; }
		set
		{ 
			v = value;
			left.value = value;
			right.value = value;
		}
	}
}
