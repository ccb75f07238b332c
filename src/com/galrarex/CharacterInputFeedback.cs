/*
 * Shows a pooled icon for each accepted press from this character's player and keeps the icons
 * listed while they are alive. When a pattern result arrives, each live icon is told to play good
 * or bad. Icon lifetime is twice the pattern window, which is the metronome's time per beat times
 * the configured beat range. The lifetime is recomputed when the control scheme changes. Awake
 * reads the global metronome directly, so it must exist when this component wakes.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;

namespace com.galrarex
{
	public class CharacterInputFeedback : MonoBehaviour 
	{
		public	Character			            character			            ;

		public InputVisual input_prefab;
		private InputVisualObjectPooler input_button_pool;

		private float patternRangeTime;
		private float timeToLive;
		private List<InputVisual> currentPattern;

		private void Awake()
		{
			currentPattern = new List<InputVisual>();
			// For example, TimePerBeat 0.5 s and beatRange 2 give a 1 s window, so icons live 2 s.
			patternRangeTime = Singleton<GlobalSystem>.Instance.metronome.TimePerBeat * GameData.Get.buttonPatternConfig.beatRange;
			timeToLive = patternRangeTime * 2f;

			GameObject pool = new GameObject();
			pool.transform.SetParent(transform, false);
			pool.SetActive(false);
			input_button_pool = new InputVisualObjectPooler(16, input_prefab, pool.transform);
		}

		void OnEnable()
		{
			// An opponent character with pid Player1 never subscribes. The removals in OnDisable
			// are then no-ops for handlers that were never added.
			if (character.opponent && character.pid == PlayerId.Player1) return;

			ControlSchemeChooser.OnControlSchemeChanged += OnControlSchemeChanged;
			InputBase.OnAcceptedInput += OnGamepadButtonPressed;
			InputGamepad.OnPattern += OnPatternProcessed;
		}

		void OnDisable()
		{
			ControlSchemeChooser.OnControlSchemeChanged -= OnControlSchemeChanged;
			InputBase.OnAcceptedInput -= OnGamepadButtonPressed;
			InputGamepad.OnPattern -= OnPatternProcessed;
		}

		private void OnControlSchemeChanged()
		{
			// Icons created after this use the new lifetime; icons already alive keep their
			// scheduled removal.
			patternRangeTime = Singleton<GlobalSystem>.Instance.metronome.TimePerBeat * GameData.Get.buttonPatternConfig.beatRange;
			timeToLive = patternRangeTime * 2f;
		}

		private void OnGamepadButtonPressed(PressedButton pressed, int cid)
		{
			// Presses from other controllers are dropped, except that the Player1 character also
			// accepts cid 1.
			if ((character.pid != (PlayerId)cid) && !(character.pid == PlayerId.Player1 && cid == 1)) return;//hack for keyboard 

			// Flags are tested independently, so a combined press yields one icon per set flag.
			if ((pressed & PressedButton.A) == PressedButton.A)
			{
				AddInputToPattern(input_button_pool, PressedButton.A);
			}

			if ((pressed & PressedButton.B) == PressedButton.B)
			{
				AddInputToPattern(input_button_pool, PressedButton.B);
			}

			if ((pressed & PressedButton.X) == PressedButton.X)
			{
				AddInputToPattern(input_button_pool, PressedButton.X);
			}

			if ((pressed & PressedButton.Y) == PressedButton.Y)
			{
				AddInputToPattern(input_button_pool, PressedButton.Y);
			}

			if ((pressed & PressedButton.Up) == PressedButton.Up)
			{
				AddInputToPattern(input_button_pool, PressedButton.Up);
			}

			if ((pressed & PressedButton.Down) == PressedButton.Down)
			{
				AddInputToPattern(input_button_pool, PressedButton.Down);
			}

			if ((pressed & PressedButton.Left) == PressedButton.Left)
			{
				AddInputToPattern(input_button_pool, PressedButton.Left);
			}

			if ((pressed & PressedButton.Right) == PressedButton.Right)
			{
				AddInputToPattern(input_button_pool, PressedButton.Right);
			}

			if ((pressed & PressedButton.CounterClockwise) == PressedButton.CounterClockwise)
			{
				AddInputToPattern(input_button_pool, PressedButton.CounterClockwise);
			}

			if ((pressed & PressedButton.Clockwise) == PressedButton.Clockwise)
			{
				AddInputToPattern(input_button_pool, PressedButton.Clockwise);
			}
		}

		private void AddInputToPattern(InputVisualObjectPooler pool, PressedButton button)
		{
			var input = pool.GetObject();
			// Every icon gets Vector3.left as its direction, whatever the button.
			input.Initialize(button, Vector3.left, timeToLive);
			input.transform.SetParent(transform);

			currentPattern.Add(input);

			// After timeToLive seconds the icon leaves currentPattern and ReleaseObject is called
			// on the pool, so pattern results only reach icons still alive.
			Waiters.Wait( timeToLive, null ).Then( () => {
				currentPattern.Remove( input );
				input_button_pool.ReleaseObject();
			});
		}

		private void OnPatternProcessed(bool b)
		{
			// Only icons within their lifetime at the moment of the result play good or bad.
			for (int i = 0; i < currentPattern.Count; i++)
			{
				var ip = currentPattern[i];
				if (b)
				{
					ip.PlayGood();
				}
				else
				{
					ip.PlayBad();
				}
			}
		}
	}
}
