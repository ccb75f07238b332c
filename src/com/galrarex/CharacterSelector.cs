/*
 * Lets one player pick a character from the enabled list with gamepad navigation. Left and right
 * cycle through the list with wrap-around, and submit or cancel toggle a ready flag. Every change
 * goes through SaveCharacterSelection, which updates the view and, in UNLOCKED mode, writes to
 * GameState only for unlocked characters. Start chooses the first character.
 * UpdateCharacterIndexFromCurrentCharacter then re-derives currentCharacterIndex from what
 * GameState holds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using com.galrarex.rumble;

namespace com.galrarex
{
	public class CharacterSelector : MonoBehaviour
	{
		/// <summary>
		/// Both static events start with an empty handler, so raising them without subscribers
		/// needs no null check.
		/// </summary>
		public static event Action<CharacterId> OnCharacterSelected = (c => {
	
		});
        public static event Action<PlayerId, bool> OnCharacterReady = ((p, b) => { });

        public enum CharacterSelectorMode
		{
			ALL,
			UNLOCKED
		}


        public CharacterSelectorMode selectionMode = CharacterSelectorMode.UNLOCKED;

		public CharacterView characterView ;

		public PlayerId pid;
		public GameObject ready;

        private List<com.galrarex.CharacterConfig> allCharacters;
		private int currentCharacterIndex;

		/// <summary>
		/// Needs Start to have filled allCharacters. In UNLOCKED mode it reports whether the
		/// character at the current index is unlocked; in ALL mode it is always true.
		/// </summary>
		public bool ValidSelection
		{
			get
			{
				if( selectionMode == CharacterSelectorMode.UNLOCKED )
					return IsCharacterUnlocked( allCharacters[ currentCharacterIndex ] );

				return true;
			}
		}

		void Start()
		{
			var gameData = GameData.Get;
			var gameState = GameState.Get;

			if (ready)
			{
				ready.SetActive(false);
			}

            allCharacters = gameData.GetEnabledCharacters();

            var currentPlayConfig = gameState.current;
            // The earlier choice is read from gameState.current, while saving and index lookup use
            // currentLevelPlayConfig.
            var currentPlayerCharacterConfig = gameData.GetCharacterConfig( currentPlayConfig.GetCharacterForPlayer(pid) );
            Debug.LogFormat( "CharacterSelector mode={0} pid={1} previous={2}", selectionMode, pid, currentPlayerCharacterConfig != null ? currentPlayerCharacterConfig.id.ToString() : "none" );
            
            switch( selectionMode )
            {
                case CharacterSelectorMode.UNLOCKED:
                                                    // The earlier pick is kept if it is unlocked,
                                                    // otherwise the first unlocked one is used. If none
                                                    // are unlocked, LINQ First throws
                                                    // InvalidOperationException.
                                                    if( currentPlayerCharacterConfig != null && IsCharacterUnlocked( currentPlayerCharacterConfig ) )
                                                        SelectCharacterByConfig( currentPlayerCharacterConfig );
                                                    else
                                                        SelectCharacterByConfig( allCharacters.First( IsCharacterUnlocked ) );
                
                                                    break;
                
                case CharacterSelectorMode.ALL:
                                                    if( currentPlayerCharacterConfig != null )
                                                        SelectCharacterByConfig( currentPlayerCharacterConfig );
                                                    else
                                                    {
                                                        // With no earlier pick, a pid value of 3 with 2
                                                        // characters gives index 1; negative pid values
                                                        // clamp to 0.
                                                        var index = Mathf.Max(0, (int)pid) % allCharacters.Count;
                                                        SelectCharacterByConfig( allCharacters[ index ] );
                                                    }
                                                    
                                                    break;
            }
		}

        void OnEnable()
        {
			GamepadInput.OnGamepadButtonPressed += OnNavPress;

			if (ready)
			{
				ready.SetActive(false);
			}
		}

        void OnDisable()
        {
			GamepadInput.OnGamepadButtonPressed -= OnNavPress;
        }

        /// <summary>
        /// Looks the id up in GameState.characters, so every configured id needs an entry there.
        /// </summary>
        static bool IsCharacterUnlocked(CharacterConfig config)
        {
            var gameState = GameState.Get;
            return gameState.characters[config.id].unlocked;
        }

		void OnNavPress(PressedButton button, int cid) {
			// A Player1 selector reacts to any controller, while other selectors react only to the
			// controller whose number equals their pid.
			if ((pid != PlayerId.Player1) && cid != (int)pid) return;

			// Submit is checked first, then cancel, then left and right; any other button is
			// ignored.
			if (button == GameData.Get.SubmitButton)
			{
				CharacterReady(true);
			}
			else if (GameData.Get.IsCancel(button))
			{
				CharacterReady(false);
			}
			else if (button == PressedButton.Left)
			{
				RumbleManager.Get.Play(cid, RumbleTrigger.MoveMenu);
				Prev();
			}
			else if (button == PressedButton.Right)
			{
				RumbleManager.Get.Play(cid, RumbleTrigger.MoveMenu);
				Next();
			}
		}


		/// <summary>
		/// Wraps from the last index to 0. Each step saves the choice, plays the menu clip and
		/// clears ready. In UNLOCKED mode, landing on a locked character updates only the view.
		/// </summary>
		public void Next()
        {
			currentCharacterIndex += 1;

            if (currentCharacterIndex >= allCharacters.Count)
			{
				currentCharacterIndex = 0;
			}

            SaveCharacterSelection( allCharacters[ currentCharacterIndex ] );
			AudioManager.Get.PlayNextMenuSequenceClip();
			CharacterReady(false);
		}


		/// <summary>
		/// Wraps from 0 to the last index; otherwise it works the same as Next.
		/// </summary>
		public void Prev()
        {
            currentCharacterIndex -= 1;

			if (currentCharacterIndex < 0)
			{
				currentCharacterIndex = (allCharacters.Count - 1);
			}

            SaveCharacterSelection( allCharacters[ currentCharacterIndex ] );
			AudioManager.Get.PlayNextMenuSequenceClip();
			CharacterReady(false);
		}

		/// <summary>
		/// Without a ready object, neither the event nor the indicator changes.
		/// </summary>
		public void CharacterReady(bool b)
		{
			if(ready)
			{
                OnCharacterReady( pid, b );
				ready.SetActive(b);
			}
		}

        /**
         * We allow the selector to be told to focus on a specific character even if the 
         * character is not unlocked.
         */
		public void SelectCharacterById( CharacterId id )
        {
            SelectCharacterByConfig( GameData.Get.GetCharacterConfig(id) );
        }
        
        /// <summary>
        /// The index is re-derived from GameState after saving. For a locked character in UNLOCKED
        /// mode nothing is stored, so the index points at the previously stored character while the
        /// view shows c.
        /// </summary>
        public void SelectCharacterByConfig(CharacterConfig c)
        {
            SaveCharacterSelection(c);
            UpdateCharacterIndexFromCurrentCharacter();
        }
        
        /// <summary>
        /// Linear search by id. If the stored id is not in the enabled list, it logs a warning,
        /// returns false and leaves the index unchanged.
        /// </summary>
        private bool UpdateCharacterIndexFromCurrentCharacter()
        {
            var gameState = GameState.Get;
            var currentPlayConfig = gameState.currentLevelPlayConfig;
			var currentCid = currentPlayConfig.GetCharacterForPlayer( pid );
            
            for (int i = 0; i < allCharacters.Count; i++)
			{
				if (allCharacters[i].id == currentCid)
				{
					currentCharacterIndex = i;
					return true;
				}
			}
            
            Debug.LogWarning("Oops. CurrentCharacter is not valid");
            return false;
        }
        
        private void SaveCharacterSelection(CharacterConfig c)
        {
            // The view is always refreshed and shows lock info; the player's character is stored
            // and the event raised only when unlocked.
            if (selectionMode == CharacterSelectorMode.UNLOCKED)
            {
                bool b = IsCharacterUnlocked(c);
                
                characterView.Set(c);
                
                if (b)
                {
				GameState.Get.currentLevelPlayConfig.SetCharacterForPlayer(pid, c.id);
				OnCharacterSelected(c.id);
                }
            }
            else
            {
			// In ALL mode the choice is always stored, and passing true to Set hides lock info.
			GameState.Get.currentLevelPlayConfig.SetCharacterForPlayer(pid, c.id);
                
                characterView.Set(c, true);

                OnCharacterSelected(c.id);
            }       
        }


	}
}
