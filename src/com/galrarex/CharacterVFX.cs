/*
 * Shows one of four VFXAnimator effects for a sequence's category and tracks it in current.
 * PlayVFX hides all four and activates the matching one, and StopVFX ends current. TOPROCK and
 * DOWNROCK effects also end themselves after the 1.0f wait.
 */
using UnityEngine;

namespace com.galrarex
{
	public class CharacterVFX : MonoBehaviour {


		public VFXAnimator TopRock,DownRock,Power,Freeze;

		private VFXAnimator current;

        void OnEnable()
        {
            Hide();
        }

		public void PlayVFX(Sequence seq) {

            bool opp = false;

			// Hide deactivates all four but leaves current set, so a previous effect is replaced
			// without End being called.
			Hide ();
			// A category other than these four leaves current unchanged and shows nothing.
			if (seq.category == MoveCategory.POWER) {
                current = Power;
                Power.gameObject.SetActive(true);

			} else if (seq.category == MoveCategory.FREEZE) {
                current = Freeze;
                Freeze.gameObject.SetActive(true);
			} else if (seq.category == MoveCategory.TOPROCK) {
           
              current = TopRock;
              TopRock.gameObject.SetActive(true);
              opp = true;
			} else if (seq.category == MoveCategory.DOWNROCK) {
            
               current = DownRock;
               DownRock.gameObject.SetActive(true);
               opp = true;
			}

            if (opp) {
                VFXAnimator rock = current;
                Waiters.Wait(1.0f, gameObject).Then(()=> {
						// current may already be replaced by a later PlayVFX, so only the
						// effect started here is ended.
						if (current && current == rock) {
							current.End();
						    current = null;
					}
                });
            }
		}

		public void StopVFX() {
			if (current) {
				current.End();
                current =null;
			}
		}

		private void Hide() {
			TopRock.gameObject.SetActive (false);
			DownRock.gameObject.SetActive (false);
			Power.gameObject.SetActive (false);
			Freeze.gameObject.SetActive (false);
		}
	}
}
