/*
 * Plays frames evenly across duration seconds on the required SpriteRenderer, then deactivates its
 * GameObject. Re-enabling restarts from the first frame.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteSequenceAnimator : MonoBehaviour {

	public Sprite[] frames;
	public float duration;
	private SpriteRenderer thisRenderer;
	private float currentTime;

	// Use this for initialization
	void Awake () {
		thisRenderer = GetComponent<SpriteRenderer>();
	}

	void OnEnable () {
		currentTime = 0;
		thisRenderer.sprite = frames[0];
	}
	
	// Update is called once per frame
	void Update () {
		currentTime += Time.deltaTime;
		if ( currentTime >= duration )
		{
			gameObject.SetActive(false);
			return;
		}

		// currentTime is below duration here, so the index stays under frames.Length; 4 frames
		// over 1 s at 0.6 s give frame 2.
		int frame = (int)((currentTime / duration) * frames.Length);
		thisRenderer.sprite = frames[frame];
	}
}
