/*
 * Shows a status bubble beside a battle character. Awake hides the bubble and builds a sprite
 * lookup from only the sprites assigned in the inspector. Initialize subscribes to the character's
 * stamina and animation-sequence events, and OnDestroy removes those handlers. Low stamina shows
 * the DANGER icon and higher stamina hides the bubble. Each sequence with a category moves the
 * bubble between an upper and a lower anchor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace com.galrarex
{
    public class BattleIcons : MonoBehaviour
    {
        public GameObject bubble;
        public SpriteRenderer icon;
        public Sprite burn;
        public Sprite tired;
        public Sprite danger;
        public Vector3 upperPosition;
        public Vector3 lowerPosition;

        private Character character;
        /// <summary>
        /// Holds only the icon types whose sprite was assigned, so ShowBattleIcon can treat a
        /// missing key as an unavailable icon.
        /// </summary>
        Dictionary<BattleIconType, Sprite> icons;
        private BattleIconType currentIcon;

        void Awake()
        {
            transform.localPosition = upperPosition;
            bubble.SetActive (false);

            icons = new Dictionary<BattleIconType, Sprite> ();
            if (burn != null)
                icons.Add (BattleIconType.BURN, burn);
            if (tired != null)
                icons.Add (BattleIconType.TIRED, tired);
            if (danger != null)
                icons.Add (BattleIconType.DANGER, danger);
        }

        public void Initialize(Character c)
        {
            character = c;
            // Removing before adding keeps one subscription even if Initialize runs more than once
            // for the same character.
            character.OnUpdateStamina -= OnUpdateStamina;
            character.OnUpdateStamina += OnUpdateStamina;
            character.animationController.OnSequenceChanged -= OnSequenceChange;
            character.animationController.OnSequenceChanged += OnSequenceChange;
        }

        void OnDestroy()
        {
            // character stays null when Initialize was never called, so there are no handlers to
            // remove.
            if (character != null)
                OnDestroyed();
        }

        void OnDestroyed()
        {
            character.animationController.OnSequenceChanged -= OnSequenceChange;
            character.OnUpdateStamina -= OnUpdateStamina;
        }

        public void OnUpdateStamina (float stamina)
        {
            // Stamina as a fraction of the maximum: with MaxStamina 100, stamina 25 gives 0.25,
            // below 0.3, so DANGER shows; stamina 40 gives 0.4 and hides the bubble.
            float val = stamina / GameData.Get.MaxStamina;
            // While the object is inactive in the hierarchy, stamina updates change nothing, even
            // if they cross the threshold.
            if(gameObject.activeInHierarchy)
            {
                if (val < 0.3) {
                    ShowBattleIcon (BattleIconType.DANGER);
                }
                else {
                    // This hides whichever icon is showing, not only DANGER.
                    HideBattleIcon ();
                }
            }
        }

        public void OnSequenceChange(Sequence s)
        {
            // A NONE category leaves the bubble where it is; FIRE lifts it to the upper anchor and
            // every other category drops it to the lower one.
            if (s.category != MoveCategory.NONE)
            {
                if(s.category == MoveCategory.FIRE)
                {
                    transform.localPosition = upperPosition;
                }
                else
                {
                    transform.localPosition = lowerPosition;
                }
            }
		}

        public void ShowBattleIcon(BattleIconType i)
        {
            // Asking again for the icon already shown does nothing, which also skips the log
            // below.
            if (currentIcon == i)
                return;
            
            if (icons.ContainsKey (i)) {
                currentIcon = i;
                icon.sprite = icons [i];
                bubble.SetActive (true);
                Debug.Log ("Show icon " + i);
            } else {
                // Resetting to NONE lets a later request for the same type reach this check again.
                currentIcon = BattleIconType.NONE;
                bubble.SetActive (false);
                Debug.LogWarning ("Sprite icon does not exist");
            }
        }

        public void HideBattleIcon()
        {
            // Clearing currentIcon means the next ShowBattleIcon call, even for the same type,
            // shows the bubble again.
            currentIcon = BattleIconType.NONE;
            bubble.SetActive (false);
        }
    }
}
