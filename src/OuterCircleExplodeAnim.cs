/*
 * Plays a one-shot expand-and-vanish. Play shows the renderer at full opacity, then Update scales
 * it from 1 to 1.5 over the duration while stepping through frames. On the last step it sets a
 * transparent colour and stops.
 */
using UnityEngine;

public class OuterCircleExplodeAnim : MonoBehaviour {

	public SpriteRenderer spriteRenderer;
	public Sprite[] frames;

	Color origColor;
	Color transparentColor;
	Vector3 startSize;
	Vector3 targetSize;
	float currentTime;
	bool lerp;
	float duration = 0.25f;

	// Use this for initialization
	void Awake()
	{
		lerp = false;

		// Fixed scales are used, not the object's own scale, so every play covers the same 1 to
		// 1.5 range.
		startSize = Vector3.one;
		targetSize = Vector3.one * 1.5f;
		origColor = spriteRenderer.color;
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
		transform.localScale = targetSize;
	}

	public void Hide()
	{
		spriteRenderer.enabled = false;
	}

	public void Play(float t)
	{
		spriteRenderer.enabled = true;
		currentTime = 0;
		duration = t;
		// The colour is reset to opaque because the previous play ended on transparentColor.
		spriteRenderer.color = origColor;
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
				// The renderer stays enabled but invisible through alpha until Hide or the next
				// Play.
				spriteRenderer.color = transparentColor;
			}


			float t = (currentTime / duration);

			spriteRenderer.transform.localScale = Vector3.Lerp(startSize, targetSize, t);

			// With 5 frames, t=0.5 gives index 2, and t=1 gives 5, which is clamped to 4.
			int frame = (int)(t * frames.Length);

			if (frame >= frames.Length)
				frame = frames.Length - 1;

			// 0-1 turn to aray index frames.length 
			spriteRenderer.sprite = frames[frame];

		}
	}
}
