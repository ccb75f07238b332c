using System.Linq;
using UnityEngine;
using BattleCamera;

namespace com.galrarex {
	/// <summary>
	/// The dance camera. PositionSlider moves it from startPose (0) to dancePose (1); each frame it
	/// frames the player alone or both dancers, as followMode says, and adds any shake. fgCamera,
	/// the camera that draws the characters, keeps the same field of view.
	/// </summary>
	public class BattleCamera : MonoBehaviour {
		public static BattleCamera Instance { get; private set; }

		public Camera fgCamera;
		public CameraPose startPose = new CameraPose { height = 2f, distance = 7f, tilt = 10f, fov = 60f };
		public CameraPose dancePose = new CameraPose();

		public FollowMode followMode { get; set; }

		float positionSlider;
		public float PositionSlider {
			get { return positionSlider; }
			set { positionSlider = Mathf.Clamp01(value); }
		}

		Camera cam;
		float shakeDuration;
		float shakeStrength;
		float shakeTime;

		void Awake() {
			Instance = this;
			cam = GetComponent<Camera>();
		}

		void OnDestroy() {
			if (Instance == this)
				Instance = null;
		}

		/// <summary>
		/// Jolts the camera by up to strength metres, fading to rest over duration seconds.
		/// </summary>
		public void AnimShake(float duration, float strength) {
			shakeDuration = duration;
			shakeStrength = strength;
			shakeTime = 0;
		}

		void LateUpdate() {
			CameraPose pose = CameraPose.Lerp(startPose, dancePose, positionSlider);
			Vector3 focus = Focus();

			Vector3 shake = Vector3.zero;
			if (shakeTime < shakeDuration) {
				shakeTime += Time.deltaTime;
				float s = shakeStrength * (1f - Mathf.Clamp01(shakeTime / shakeDuration));
				shake = new Vector3(Random.Range(-s, s), Random.Range(-s, s), 0);
			}

			transform.position = new Vector3(focus.x, focus.y + pose.height, focus.z - pose.distance) + shake;
			transform.rotation = Quaternion.Euler(pose.tilt, 0, 0);
			if (cam) cam.fieldOfView = pose.fov;
			if (fgCamera) fgCamera.fieldOfView = pose.fov;
		}

		// The player is any dancer but P2; with both followed, the point between all dancers.
		Vector3 Focus() {
			var dancers = FindObjectsOfType<Character>();
			if (dancers.Length == 0)
				return Vector3.zero;
			if (followMode == FollowMode.FOLLOW_PLAYER) {
				var player = dancers.FirstOrDefault(c => c.pid != PlayerId.P2) ?? dancers[0];
				return player.transform.position;
			}
			Vector3 sum = Vector3.zero;
			foreach (var c in dancers)
				sum += c.transform.position;
			return sum / dancers.Length;
		}
	}
}
