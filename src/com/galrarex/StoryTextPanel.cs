/*
 * A story panel whose text is revealed by an FxTypeIn effect holding the localized, upper-cased
 * string.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using I2.Loc;

namespace com.galrarex
{
	public class StoryTextPanel : StoryPanel
	{
		public string storyTextKey;
		public Text text;
		public TextMeshProUGUI textMesh;

		GameObject textObject;
		FxTypeIn fxTypeIn;

		void Awake()
		{
			string localized = LocalizationManager.GetTranslation(storyTextKey).ToUpper();
			// Without a TextMeshPro field, the first Text child hosts the effect, and its text
			// starts empty.
			if (textMesh == null)
			{
				textObject = GetComponentInChildren<Text>().gameObject;
				text.text = string.Empty;
			}
			else
			{
				textObject = textMesh.gameObject;
				textMesh.text = localized;
			}
			fxTypeIn = Util.AddOrGetComponent<FxTypeIn>(textObject);
			// The effect waits for Play instead of starting on enable, and it types out the
			// translation.
			fxTypeIn.playOnEnable = false;
			fxTypeIn.finalString = localized;
		}

		public override void Play()
		{
			fxTypeIn.Play();
			base.Play();
		}

		public override void CompleteAnimation()
		{
			StopAllCoroutines();
			base.CompleteAnimation();
			if (textObject.GetComponent<FxTypeIn>())
			{
				textObject.GetComponent<FxTypeIn>().Stop(true);
			}
		}
	}
}
