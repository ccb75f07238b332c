/*
 * Grows OuterCircle from zero scale to the scale it had at Awake while fading it in and stepping
 * through frames by progress. After that, it loops the frames at fps frames per second. Play
 * starts the intro, and enabling or disabling the component hides the renderer.
 */
using UnityEngine;

public class OuterCircleAppearAnim : MonoBehaviour
{
	public SpriteRenderer OuterCircle;
	public Sprite[] frames;

	Color origColor;
	Color transparentColor;
	Vector3 startSize;
	Vector3 targetSize;
	float currentTime;
	bool lerp;
	float duration = 0.25f;
	float fps = 12f;

	// Use this for initialization
	void Awake()
	{
		lerp = false;

		// Zero is the start and the Awake-time scale is the end; OnDisable writes that end scale
		// back to this object.
		startSize = Vector3.zero;
		targetSize = transform.localScale;
		origColor = OuterCircle.color;
		origColor.a = 1f;
		transparentColor = origColor;
		transparentColor.a = 0f;

		Debug.Log("AWAKE outer circle color = " + origColor + " transparent = " + transparentColor);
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
		transform.localScale = targetSize;
	}

	public void Hide()
	{
		OuterCircle.enabled = false;
	}

	/// <summary>
	/// Restarts the intro; the target scale is fixed from Awake.
	/// </summary>
	public void Play(float t)
	{
		OuterCircle.enabled = true;

		currentTime = 0;
		duration = t;
		lerp = true;
	}

	// Update is called once per frame
	void Update()
	{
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

			OuterCircle.color = Color.Lerp(transparentColor, origColor, t);
			OuterCircle.transform.localScale = Vector3.Lerp(startSize, targetSize, t);

			int frame = (int)(t * frames.Length);

			if (frame >= frames.Length)
				frame = frames.Length - 1;

			// 0-1 turn to aray index frames.length 
			OuterCircle.sprite = frames[frame];

		}
		else
		{
			currentTime += Time.deltaTime;
			// When not in the intro, including before any Play while hidden, currentTime keeps
			// growing and picks frames cyclically. With 8 frames, 0.5 s gives frame 6 and 1 s
			// gives 12 % 8 = 4. After the intro, the loop continues from the time reached at the
			// end.
			OuterCircle.sprite = frames[((int)(currentTime * fps))%frames.Length];
		}
	}
}
