using System.Linq;
using UnityEngine;

namespace com.galrarex {
	/// <summary>
	/// One member of the crowd: a sprite that loops the frames of its state (idle, ready to cheer,
	/// cheering) while animating. A state given a duration falls back to idle when it runs out; a
	/// negative duration holds it. Crew members name the character they stand for, so the crowd can
	/// hide the ones dancing.
	/// </summary>
	public class CrowdAnimator : MonoBehaviour {
		public CrowdArtConfig artConfig;
		public CharacterId crewCharacterId = CharacterId.NONE;
		public float frameDuration = 0.25f;
		public bool isAnimating;

		public CrowdCharacterState state { get; private set; }

		SpriteRenderer spriteRenderer;
		CrowdCharacterConfig character;
		float stateTimeLeft = -1f;
		float frameTime;
		int frame;

		void Awake() {
			spriteRenderer = GetComponentInChildren<SpriteRenderer>(true);
			if (character == null && artConfig != null && artConfig.characters != null && artConfig.characters.Count > 0)
				character = artConfig.characters[Random.Range(0, artConfig.characters.Count)];
			ShowFrame();
		}

		/// <summary>
		/// Dresses this member as the named character (lower-case id), if the art config has it.
		/// </summary>
		public void SetCrowdCharacter(string characterName) {
			if (artConfig == null || artConfig.characters == null)
				return;
			var found = artConfig.characters.FirstOrDefault(c => c != null && c.name != null && c.name.ToLower() == characterName);
			if (found != null) {
				character = found;
				ShowFrame();
			}
		}

		public void SetTint(Color c) {
			if (spriteRenderer == null)
				spriteRenderer = GetComponentInChildren<SpriteRenderer>(true);
			if (spriteRenderer != null)
				spriteRenderer.color = c;
		}

		public void DoIdle(float duration) { SetState(CrowdCharacterState.IDLE, duration); }
		public void DoReady(float duration) { SetState(CrowdCharacterState.READY, duration); }
		public void DoCheer(float duration) { SetState(CrowdCharacterState.CHEER, duration); }

		// The advances only ever raise the excitement: an idle member gets ready, a ready one cheers.
		public void AdvanceToReady(float duration) {
			if (state < CrowdCharacterState.READY)
				DoReady(duration);
		}

		public void AdvanceToCheer(float duration) {
			if (state < CrowdCharacterState.CHEER)
				DoCheer(duration);
		}

		void SetState(CrowdCharacterState s, float duration) {
			state = s;
			stateTimeLeft = duration;
			frame = 0;
			frameTime = 0;
			ShowFrame();
		}

		void Update() {
			if (stateTimeLeft >= 0) {
				stateTimeLeft -= Time.deltaTime;
				if (stateTimeLeft < 0)
					SetState(CrowdCharacterState.IDLE, -1f);
			}
			if (!isAnimating)
				return;
			frameTime += Time.deltaTime;
			if (frameTime >= frameDuration) {
				frameTime -= frameDuration;
				frame++;
				ShowFrame();
			}
		}

		void ShowFrame() {
			Sprite[] frames;
			if (spriteRenderer == null || character == null || character.sprites == null || !character.sprites.TryGetValue(state, out frames) || frames == null || frames.Length == 0)
				return;
			spriteRenderer.sprite = frames[frame % frames.Length];
		}
	}
}
