/*
 * Drains a slider over every four metronome ticks and counts each refill as a level; enabling
 * resets the meter and subscribes to the global metronome, and disabling unsubscribes only if that
 * metronome still exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
	public class MoveMeter : MonoBehaviour
	{
		public Slider slider;
		public GameObject effects;
		public Image bg;
		public Image fill;
		public Color neutralColor;
		public Color level1Color;
		public Color level2Color;

		private Character character;
		
		private float beat;
		private float beatIncrement = 0.25f;
		
		private int level;

		void OnEnable()
		{
			Reset();
			Singleton<GlobalSystem>.Instance.metronome.OnTick += OnTick;
		}

		void OnDisable()
		{
			if(Singleton<GlobalSystem>.Instance != null)
			{
				if(Singleton<GlobalSystem>.Instance.metronome != null)
				{
					Singleton<GlobalSystem>.Instance.metronome.OnTick -= OnTick;
				}
			}
		}

		void OnTick(Metronome m)
		{
			// Beats 0, 1, 2, 3 give 1, 0.75, 0.5, 0.25, then the cycle repeats; a full slider
			// marks a new level.
			if((slider.value = 1f - Mathf.Repeat(beatIncrement * beat, 1f)) == 1f)
			{
				// At the second refill, the colours change from the scheme set by Reset.
				if(level == 1)
				{
					bg.color = neutralColor;
					fill.color = level2Color;
				}

				level++;
			}
			else
			{
				effects.SetActive(false);
			}
			
			beat++;
		}
		
		public void Reset()
		{
			effects.SetActive(false);
			beat = 0f;
			slider.value = 1f;
			level = 0;
			fill.color = level1Color;
			bg.color = level2Color;
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		void Warning()
		{
			
		}
	}
}
