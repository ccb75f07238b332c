using UnityEngine;
using UnityEngine.Video;

namespace com.galrarex {
	/// <summary>
	/// Plays the VideoPlayer on its object while enabled. Pause holds the picture where it is and
	/// resumes from there, so the game's pause does not restart the video.
	/// </summary>
	public class MultiplatformVideoPlayer : MonoBehaviour {
		VideoPlayer player;

		VideoPlayer Player {
			get {
				if (player == null) {
					player = GetComponent<VideoPlayer>();
					if (player == null)
						player = gameObject.AddComponent<VideoPlayer>();
				}
				return player;
			}
		}

		void OnEnable() {
			Player.Play();
		}

		void OnDisable() {
			if (player != null)
				player.Pause();
		}

		public void Pause(bool paused) {
			if (paused)
				Player.Pause();
			else if (isActiveAndEnabled)
				Player.Play();
		}
	}
}
