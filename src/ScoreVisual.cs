/*
 * A floating score popup with one of three bonus panels or a generic label. The first Initialize
 * picks the panel by ScoreType, writes "+value" into its label and activates it. The second
 * Initialize writes into valueLabel if one is assigned and activates the first child.
 */
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;

public class ScoreVisual : MonoBehaviour
{
	public GameObject MusicalityBonus;
	public GameObject OriginalityBonus;
	public GameObject FlynessBonus;
	public Text MusicalityValueLabel;
	public Text MusicalityFlavorText;
	public Text OriginalityValueLabel;
	public Text FlynessValueLabel;
	public Text valueLabel;

	public Vector3 velocity = new Vector3(0f, 200f, 0f);
	public float duration = 1f;

	/// <summary>
	/// A ScoreType other than these three leaves every panel inactive; flavor text is shown only
	/// for FUNK.
	/// </summary>
	public void Initialize(ScoreType type, float value, string flavor = "")
	{
		switch (type)
		{
			case ScoreType.FUNK:
				MusicalityValueLabel.text = "+" + value.ToString();
				MusicalityFlavorText.text = flavor;
				MusicalityBonus.SetActive(true);
				break;

			case ScoreType.FLAVOR:
				OriginalityValueLabel.text = "+" + value.ToString();
				OriginalityBonus.SetActive(true);
				break;

			case ScoreType.FLYNESS:
				FlynessValueLabel.text = "+" + value.ToString();
				FlynessBonus.SetActive(true);
				break;
		}
	}

	public void Initialize(float value)
	{
		if (valueLabel != null)
		{
			valueLabel.text = "+" + value.ToString();
		}

		// The childCount check avoids GetChild throwing on a popup with no children.
		if(transform.childCount > 0)
		{
			transform.GetChild(0).gameObject.SetActive(true);
		}
	}
}
