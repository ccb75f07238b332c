/*
 * Plays a one-shot grow-and-fade-in of InnerCircle. Play sets the target scale and duration, then
 * Update advances a timer each frame, blending the colour from transparent to white, the scale
 * from startSize to the target, and the sprite through frames by progress. Enabling or disabling
 * the component hides the renderer.
 */
using UnityEngine;

public class InnerCircleExpandAnim : MonoBehaviour {

	public SpriteRenderer InnerCircle;
	public Sprite[] frames;

	Color origColor;
	Color transparentColor;
	Vector3 startSize;
	Vector3 targetSize;
	float currentTime;
	bool lerp;
	float duration = 0.25f;

	// Use this for initialization
	void Awake () {
		lerp = false;

		// This object's scale at Awake; it is the lerp start for InnerCircle's scale and is
		// restored on disable.
		startSize = transform.localScale;
		origColor = InnerCircle.color;
		origColor.a = 1f;

		transparentColor = origColor;
		transparentColor.a = 0f;
	}

	void OnEnable()
	{
		Hide();
	}

	void OnDisable()
	{
		Hide();
		lerp = false;
		currentTime = 0f;
		transform.localScale = startSize;
	}

	public void Hide()
	{
		InnerCircle.enabled = false;
	}

	/// <summary>
	/// Restarts the animation from zero, even if it is already playing.
	/// </summary>
	public void Play(float t, Vector3 target)
	{
		InnerCircle.enabled = true;
		targetSize = target;
		currentTime = 0;
		duration = t;
		lerp = true;
	}
	// Update is called once per frame
	void Update () {
		if (lerp)
		{
			currentTime += Time.deltaTime;
			if (currentTime >= duration)
			{
				currentTime = duration;
				lerp = false;
			}


			// Stays within 0..1 because currentTime is clamped to duration above.
			float t = (currentTime / duration);

			InnerCircle.color = Color.Lerp(transparentColor, Color.white, t);
			InnerCircle.transform.localScale = Vector3.Lerp(startSize, targetSize, t);

			// With 4 frames, t=0.6 gives index 2, and t=1 gives 4, which is clamped to 3.
			int frame = (int)(t * frames.Length);

			if (frame >= frames.Length)
				frame = frames.Length - 1;

			// 0-1 turn to aray index frames.length 
			InnerCircle.sprite = frames[frame];

		}
	}
}
