/*
 * Shows a character's mojo on a slider; Initialize must store the character before the object is
 * enabled, since only OnEnable subscribes to its mojo updates.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
	public class MojoMeter : MonoBehaviour
	{
		public Slider slider;

		private Character character;
		private float beatIncrement = 0.25f;
		
		void OnEnable()
		{
			if(character) character.OnMojoUpdate += OnMojoUpdate;
		}
		
		void OnDisable()
		{
			if(character) character.OnMojoUpdate -= OnMojoUpdate;
		}
		
		public void Initialize(Character c)
		{
			character = c;
			slider.value = 0f;
		}
		
		void OnMojoUpdate(int mojo)
		{
			// Each mojo point adds 0.25, so mojo 4 gives 1.0.
			slider.value = mojo * beatIncrement;
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
