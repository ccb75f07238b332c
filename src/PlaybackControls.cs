/*
 * Drives a character's animation from UI buttons for play, reverse, pause, single-frame steps and
 * reset, each passing the request to the character's animationController. The buttons share one
 * rule: each action first re-enables every button on the panel, then disables the button for the
 * current mode, so the greyed-out button shows what is playing. Start must run first, because it
 * finds the character, caches its sequence and SpriteRenderer, registers the start and pause
 * callbacks, and locates the button panel. Update resets the buttons whenever the character's
 * sequence changes, and the paused and frame-step states show the current sprite's name.
 */
using UnityEngine;
using com.galrarex;
using UnityEngine.UI;

public class PlaybackControls : MonoBehaviour {
	public Character character;
	public Text spriteName;
	public Button ReverseButton;
	public Button PauseButton;
	public Button PlayButton;

	private Sequence current;
	private GameObject buttonPanel;
	private SpriteRenderer sr;

	void Start () {
		if (character == null) {
			character = Character.FindCurrentCharacter();
		}

		// Callbacks are registered only for an active character, and OnDestroy unregisters them
		// under the same check.
		if(character != null && character.isActiveAndEnabled) {
			current = character.currentSequence;
			sr = character.gameObject.GetComponent<SpriteRenderer>();

			character.animationController.RegisterStartCallback(OnSequenceStart);
			character.animationController.RegisterPausedCallback(OnSequencePaused);
		}

		if (spriteName != null) {
			// The sprite-name label starts hidden and is shown only by pausing or stepping a
			// frame.
			spriteName.gameObject.SetActive (false);
		}

		// The panel is the first HorizontalLayoutGroup found in the children, and
		// ResetButtonStates walks its direct children.
		buttonPanel = GetComponentInChildren<HorizontalLayoutGroup> ().gameObject;
	}

	void Update() {
		// This is a reference comparison, so when the controller switches sequences the buttons
		// are reset once.
		if(character != null && character.isActiveAndEnabled && current != character.currentSequence) {
			current = character.currentSequence;
			ResetButtonStates();
		}
	}

	void OnDestroy() {
		if(character != null && character.isActiveAndEnabled) {
			character.animationController.UnRegisterStartCallback(OnSequenceStart);
			character.animationController.UnRegisterPausedCallback(OnSequencePaused);
		}
	}

	void OnSequenceStart() {
		ResetButtonStates ();
		// This uses the cached sequence: if it is reversed, Reverse is disabled, otherwise Play is
		// disabled.
		if (ReverseButton != null && PlayButton != null && current != null) {
			if (current.isReversed) {
				ReverseButton.interactable = false;
			} else {
				PlayButton.interactable = false;
			}
		}
	}

	void OnSequencePaused (Sequence s) {		
		// It acts only while Pause is still interactable, so a pause started by OnPause, which
		// already disabled it, is not applied again.
		if (s.isPaused && PauseButton != null && PauseButton.interactable) {
			ResetButtonStates();
			PauseButton.interactable = false;
		}
	}

	public void OnPause(Button b) {
		if(character != null && character.isActiveAndEnabled) {
			ResetButtonStates();
			if(b!=null){
				b.interactable = false;
			}

			// The first argument is true here and false in OnPlay and OnPlayReverse, and the
			// second is true only in OnPlayReverse.
			character.animationController.PlayPauseRenderer(true, false);

			if(sr != null){
				spriteName.gameObject.SetActive(true);
				spriteName.text = sr.sprite.name;
			}
		}
	}

	public void OnPlay(Button b) {
		if(character != null && character.isActiveAndEnabled) {
			ResetButtonStates ();
			if(b!=null){
				b.interactable = false;
			}
	
			character.animationController.PlayPauseRenderer (false, false);
			spriteName.gameObject.SetActive (false);
		}
	}

	public void OnPlayReverse(Button b) {
		if(character != null && character.isActiveAndEnabled) {
			ResetButtonStates ();
			if(b!=null){
				b.interactable = false;
			}

			character.animationController.PlayPauseRenderer (false, true);
			spriteName.gameObject.SetActive (false);
		}
	}

	public void OnNextFrame() {
		if(character != null && character.isActiveAndEnabled) {
			ResetButtonStates ();
			character.animationController.NextFrame ();
			if(sr != null){
				spriteName.gameObject.SetActive(true);
				spriteName.text = sr.sprite.name;
			}
		}
	}

	public void OnPrevFrame() {
		if(character != null && character.isActiveAndEnabled) {
			ResetButtonStates ();
			character.animationController.PrevFrame ();
			if(sr != null){
				spriteName.gameObject.SetActive(true);
				spriteName.text = sr.sprite.name;
			}
		}
	}

	public void OnReset() {
		if(character != null && character.isActiveAndEnabled) {
			ResetButtonStates();
			Sequence seq = character.controlMap.standing;
			// This clears next on the shared standing sequence object, so the change lasts for
			// later uses of controlMap.standing.
			seq.next = null;
			character.animationController.PlaySequence (seq, false);
		}
	}

	/// <summary>
	/// Only Buttons on direct children of the panel are re-enabled, and deeper nested buttons are
	/// left alone.
	/// </summary>
	void ResetButtonStates() {
		foreach (Transform b in buttonPanel.transform) {
			Button button = b.GetComponent<Button>();
			if(button != null) {
				button.interactable = true;
			}
		}
	}
}
