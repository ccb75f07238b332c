/*
 * Drives the cinematic tutorial as a Dance. On enable it hides the blur overlay and hooks
 * metronome sync and initialization. It starts the dance only while a tutorial is set, and every
 * ending signals the global state machine to move on.
 */
using UnityEngine;

namespace com.galrarex {
	/**
	 * Variation of Dance mode for handling cinematic tutorial.
	**/
	public class TutorialDance : Dance {

        [SerializeField]
        public GameObject tutorialBlur;

		public TutorialDance() {}

		public override void Start() {
			base.Start();
        }

		protected override void OnEnable() {
            tutorialBlur.SetActive(false);
            // Each sync restarts the metronome in 4/4 at the default tempo.
            OnSync += OnSyncMetronome;
            OnInitialize += DanceModeInitialized;
            base.OnEnable();
        }

		protected override void OnDisable() {
			OnSync -= OnSyncMetronome;
			OnInitialize -= DanceModeInitialized; 
			base.OnDisable();
		}

		void DanceModeInitialized() {
			Debug.Log("Dance Mode Initialized, starting");
			StartDance();
		}

		void OnSyncMetronome() {
			Singleton<GlobalSystem>.Instance.metronome.StartMetronome(4, 4, GlobalSystem.DEFAULT_BPM);
		}

		protected override void StartDance() {
			if (tutorial) {
				base.StartDance ();
				Debug.Log ("Load dance controller");
				playerCharacter.LoadDanceController ();
			} else {
				// Tutorial cutscene over, end dance.
				EndDance();
			}
		}

		protected override void OnTutorialEnd() {
            tutorialBlur.SetActive(true);
            EndDance ();
		}

		protected override void EndDance() {
			base.EndDance ();
			// Sent after base.EndDance, so the base ending runs before the state machine advances.
			Singleton<GlobalSystem>.Instance.GlobalFSM.SendEvent("Next");
		}
	}
}
