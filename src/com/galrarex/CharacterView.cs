/*
 * Shows a character's portrait, full image, uppercased name, stats and lock info. The public Set
 * overloads resolve an id or config to its state and config, then call the private Set. Any
 * reference left unassigned is skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace com.galrarex
{
public class CharacterView : MonoBehaviour
{
	public bool isOpponent;
	public Image characterIcon;
	public Image characterImage;
	public Text characterName;
	public CharacterStats characterStats;
	public CharacterRecruitBadge recruitBadge;
	public GameObject lockIcon;
	public GameObject lockReason;

	public void Set(CharacterId cId)
	{
		Set(GameState.Get.characters[cId], GameData.Get.GetCharacterConfig(cId));
	}


	/// <summary>
	/// fullView becomes hideLockInfo, which keeps the image undimmed and suppresses lock items.
	/// </summary>
	public void Set(CharacterConfig cConfig, bool fullView = false)
	{
		Set(GameState.Get.characters[cConfig.id], cConfig, fullView);
	}

	private void Set(CharacterState cData, CharacterConfig cConfig, bool hideLockInfo = false)
	{
		if (characterIcon != null)
		{
			characterIcon.sprite = cConfig.portraitSprite;
		}
			
		if (characterImage != null)
		{
			characterImage.sprite = cConfig.fullsizeSprite;
			// The image is dimmed only when the character is locked, this view is not an opponent,
			// and lock info is not hidden.
			characterImage.color = cData.unlocked || isOpponent || hideLockInfo ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.7f);
		}

		if (characterName != null)
		{
			characterName.text = cConfig.name.ToUpper();
		}

		if (characterStats != null)
		{
			characterStats.SetStats(cConfig);
		}

		// Lock items are reset first so reusing the view for an unlocked character clears earlier
		// lock visuals.
		if (lockIcon) lockIcon.SetActive(false);

		if (lockReason) lockReason.SetActive(false);

		if (recruitBadge) recruitBadge.gameObject.SetActive(false);

		if (!hideLockInfo && !cData.unlocked)
		{
			if (lockIcon) lockIcon.SetActive(true);

			if (lockReason) lockReason.SetActive(true);

			if (recruitBadge)
			{
				// The badge is activated before Bind because Bind may deactivate it again when
				// recruitment is complete.
				recruitBadge.gameObject.SetActive(true);
				recruitBadge.Bind( cData.id );
			}
		}
	}
}
}
