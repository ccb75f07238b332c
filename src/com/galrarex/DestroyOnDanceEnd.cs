/*
 * Destroys its own GameObject delay seconds after Dance.OnDanceEnd, and stays subscribed from
 * Start until it is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex {
	public class DestroyOnDanceEnd : MonoBehaviour {
		[Tooltip("Wait this long after dance completes")]
		public float delay = 0;

		void Start () {
			com.galrarex.Dance.OnDanceEnd += OnDanceEnd;
		}

		void OnDestroy () {
			com.galrarex.Dance.OnDanceEnd -= OnDanceEnd;
		}	

		void OnDanceEnd() {
			// Invoke looks up the method by its string name, so renaming DoDestroy stops this call
			// from finding it.
			Invoke ("DoDestroy", delay);
		}

		void DoDestroy() {
			Destroy (this.gameObject);
		}
	}
}
