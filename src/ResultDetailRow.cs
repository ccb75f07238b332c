/*
 * Fills one results row from a ResultRowData entry and a statistics set. The row gets a localized
 * or generated description, a secondary line, icons, header or normal styling and a formatted
 * value. When animated in play mode, the value counts up after a delay using Waiters
 * interpolation.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.galrarex;
using System;

public class ResultDetailRow : MonoBehaviour {
	public com.galrarex.Statistic.StatisticType statID;
	public Graphic bg;
	public TextMeshProUGUI descriptionLabel;
	public Text valueLabel;
	public Text secondaryLabel;
	public Image iconRight;
    public Image iconLeft;

    /// <summary>
    /// Shared by all rows. ResultDetailsView also multiplies it by the row index to stagger row
    /// delays.
    /// </summary>
    public static float animDuration = 0.25f;

    public void Set(ResultRowData data, StatisticsConfig stats, bool animated = false, float animDelay = 0f)
	{
        // Six spaces push the description to the right when the row has a left icon or asks for an
        // indent.
        string indent = (data.leftIcon != null || data.indent) ? "      " : string.Empty;
        if (data.useStatAsLocalizationKey)
        {
            var translated = I2.Loc.LocalizationManager.GetTranslation("Results/" + data.value);
            // If the lookup returns nothing, the description label keeps whatever text it already
            // had.
            if (!string.IsNullOrEmpty(translated))
            {
                descriptionLabel.text = (indent + translated).ToUpper();
            }
            
        }
        else
        {
            descriptionLabel.text = indent + Statistic.GenerateStatisticString(data.Name, stats).ToUpper();
        }

        var descriptionStat = data.description;
        if(I2.Loc.LocalizationManager.CurrentLanguageCode.Equals("ja") && data.value == Statistic.StatisticType.ACHIEVED_CROWD_REQUEST_COUNT)
                descriptionStat = "([TOTAL_CROWD_REQUEST_COUNT] <OUT_OF>)";

        secondaryLabel.text = com.galrarex.Statistic.GenerateStatisticString (descriptionStat, stats).ToUpper();
        if (data.leftIcon)
        {
            iconLeft.sprite = data.leftIcon;
        }
        else
        {
            iconLeft.gameObject.SetActive(false);
        }
        iconRight.gameObject.SetActive(false);
        if (data.header)
        {
            bg.enabled = true;
            descriptionLabel.color = new Color(1f, 0.8f, 0f, 1f);
            descriptionLabel.fontSize = 32;
            secondaryLabel.fontSize = 32;
        }
        else
        {
            bg.enabled = false;
            descriptionLabel.color = Color.white;
            descriptionLabel.fontSize = 28;
            secondaryLabel.fontSize = 24;
        }

        // Branches are checked in this order: a NONE stat clears the value, then the animated
        // case, then null stats show zero; otherwise the final value is shown at once.
        if (data.value == Statistic.StatisticType.NONE)
        {
            valueLabel.text = string.Empty;
        }
        else if (Application.isPlaying && animated )
        {
            Waiters.Wait(animDelay, this.gameObject)
            .ThenInterpolate(animDuration, t =>
            {
                // During the interpolation the stat value is scaled by t, so a value of 40 shows
                // 20 at t 0.5. The Then step afterwards writes the unscaled value, so the label
                // ends on the exact figure.
                valueLabel.text = GetValueLabel(stats.Get(data.value).value * t, data.valueDisplayFormat);
            })
            .Then(() =>
            {
                valueLabel.text = GetValueLabel(stats.Get(data.value).value, data.valueDisplayFormat);
            });
        }
        else if (stats == null)
        {
            valueLabel.text = GetValueLabel(0, data.valueDisplayFormat);
        }
        else
        {
            valueLabel.text = GetValueLabel(stats.Get(data.value).value, data.valueDisplayFormat);
        }
    }

    string GetValueLabel(float v, string displayFormat){
        // The "b" format shows a check mark for any positive value and a dash otherwise. Other
        // formats go to float.ToString, so 1234.5 with "N0" becomes "1,235" under an English
        // culture.
        if (displayFormat == "b") { //boolean value
            return v > 0 ? "√" : "-";
        }
        return v.ToString(displayFormat);
    }
}
