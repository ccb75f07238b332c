using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using com.galrarex;


	/// <summary>
	/// The bar colour shows remaining stamina: value 1 is yellow, 0 is red, 0.5 halfway between.
	/// </summary>
	public class StaminaBar : MonoBehaviour
	{
		//these two attributes are target and comparison variables used to lerp the color between YELLOW and RED as you lose stamina, it takes in a
		//VALUE which is a fraction in which it lerps...
		//So basically the color does not lerp like a linear relation, but is a fraction between the two depending on how much stamina you have...
		//So if your stamina is completely drained it's red, halfway is at 50 interpolation between red and yellow
		public UnityEngine.UI.Slider characterStaminaSlider;
		private bool updateColor = true;
		
		public void ShowBar(bool toShow)
		{
			if(toShow)
				characterStaminaSlider.gameObject.SetActive(true);
			else
				characterStaminaSlider.gameObject.SetActive(false);
		}
		
		//the function that makes a new tween to the new value from the last value, and changes the color that it's interpolating in between...
		public void UpdateSlider (float value)
		{
			UpdateSlider(characterStaminaSlider, value);
			// Colour updates are skipped while a flash runs so the flash is not overwritten.
			if(updateColor)
				UpdateSliderColor (characterStaminaSlider, value, Color.yellow, Color.red);
		}

		private void UpdateSliderColor (Slider s, float value, Color sourceColor, Color targetColor)
		{
			if(characterStaminaSlider != null)
				characterStaminaSlider.targetGraphic.color = Color.Lerp(targetColor, sourceColor, value);
		}

		//updates slider over small period of time to make look nicer
		private void UpdateSlider (Slider s, float value)
		{
			// The tween animates the value over 0.15 s; the colour is set at once from the target
			// value.
			s.DOValue(value, 0.15f).SetEase(Ease.InOutQuad);
		}

		public void Flash()
		{
			updateColor = false;
			// Ten yoyo loops of 0.2 s is two seconds, an even count ending back at the starting
			// colour before colour updates resume.
			characterStaminaSlider.targetGraphic.DOColor(Color.white, 0.2f).SetEase(Ease.Linear).SetLoops(10, LoopType.Yoyo).OnComplete(() => updateColor = true);
		}

		private IEnumerator DoFlashBar()
		{
			var currentColor = characterStaminaSlider.targetGraphic.color;
			updateColor = false;
			for(int i = 0; i < 5; i++)
			{
				Debug.Log("Flash");
				if(characterStaminaSlider.targetGraphic.color == Color.white)
					characterStaminaSlider.targetGraphic.color = Color.white;
				else
					characterStaminaSlider.targetGraphic.color = currentColor;
				yield return new WaitForSeconds(0.2f);
			}
			updateColor = true;
			yield return null;
		}
	}
