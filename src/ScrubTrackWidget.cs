/*
 * Shows the playback time of the active dance-playlist audio source every frame. When
 * ScrubTrackToggle fires, it shows or hides its container and the four skip buttons, and it
 * listens only between OnEnable and OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;

public class ScrubTrackWidget : MonoBehaviour {
	public GameObject container;
	public Text sampleTime;
	public Button Next30;
	public Button Next15;
	public Button Prev30;
	public Button Prev15;
	AudioSource activeSource;

	void OnEnable() {
		container.SetActive (false);
		// The source is captured once per enable, so a change of playlist source is seen only
		// after re-enabling.
		activeSource = AudioManager.Get.GetActiveAudioSourceFromDancePlaylist ();
		
		ScrubTrackToggle.OnToggle += Show;
	}
	
	void OnDisable() {
		ScrubTrackToggle.OnToggle -= Show;
	}

	void Update () {
		if (activeSource != null) {
			// The "F" format gives two decimals, so 12.3456 becomes "12.35".
			sampleTime.text = activeSource.time.ToString("F");
		}
	}
	
	public void Show(bool b) {
		container.SetActive (b);
		ShowButtons (b);
	}
	
	public void ScrubAudio(float seconds) {
		AudioManager.Get.ScrubTrack (seconds);
	}

	public void ShowButtons(bool b) {
		Next30.gameObject.SetActive (b);		
		Next15.gameObject.SetActive (b);
		Prev30.gameObject.SetActive (b);
		Prev15.gameObject.SetActive (b);
	}
}
