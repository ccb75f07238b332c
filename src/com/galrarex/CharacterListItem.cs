/*
 * Represents one character entry whose lock state is shown visually. Setting Locked toggles the
 * optional lock icon and reason objects and dims the character image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace com.galrarex
{

	public class CharacterListItem : MonoBehaviour
	{
		public CharacterConfig  config      ;
		public Image            characterImage;
		public Text   characterName      ;
		public GameObject       lockIcon    ;
		public GameObject       lockReason;
		public GameObject       recruitBadge;
		public Text recruitCountLabel;

		[Header("Character Stats")]
		public CharacterStats stats;

		private bool locked;

		public bool Locked
		{
			get { return locked; }
			// lockIcon and lockReason may be null, but characterImage must be assigned. Locked
			// uses grey 0.5 at 70% alpha, and unlocked restores white.
			set { 
				locked = value; 

				if (lockIcon != null) lockIcon.SetActive(value);

				if (lockReason != null) lockReason.SetActive(value);

				characterImage.color = value ? new Color(0.5f, 0.5f, 0.5f, 0.7f) : Color.white;
			}
		}

		public void SetAsOpponent()
		{
			characterImage.transform.localScale = Vector3.one;
		}

	}
}
