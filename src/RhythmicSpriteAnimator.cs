/*
 * Picks a sprite frame from elapsed time counted in metronome beats and writes it to whichever
 * SpriteRenderer or UI Image sits on the same object. OnEnable aligns the clock to the metronome's
 * last tick, Update advances it, and UpdateFrame turns the time into a frame index. A
 * TexturePackerFitter, if present, is laid out again only when the index changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class RhythmicSpriteAnimator : MonoBehaviour {

	public Sprite[] frames;
	public float framesPerBeat = 2;
	[Tooltip("If true, offsetToBeat will sync the first frame, and each subsequent set of frames to the start of the global metronome")]
	public bool offsetToBeat = true;
	public bool loop = true;

	private Image img;
	private SpriteRenderer spriteRenderer;
	private float currentTime;
	private float syncOffset;
	private int lastFrame;
	private TexturePackerFitter texturePackerFitter;

	// Use this for initialization
	void Awake()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
		texturePackerFitter = GetComponent<TexturePackerFitter>();
		img = GetComponent<Image>();
	}

	void OnEnable () {
		// The last tick is stored relative to now, so subtracting syncOffset later makes the clock
		// count from that tick instead of from enabling.
		syncOffset = GlobalSystem.Instance.metronome.LastTick - Time.time;
		currentTime = 0;
		UpdateFrame();
	}
	
	// Update is called once per frame
	void Update () {
		currentTime += Time.deltaTime;
		UpdateFrame();
	}

	void UpdateFrame()
	{
		// Example: TimePerBeat 0.5 s, framesPerBeat 2 and 0.8 s elapsed give (0.8 / 0.5) * 2 =
		// 3.2, so frame 3.
		int frame = (int) (((offsetToBeat ? currentTime - syncOffset : currentTime) / GlobalSystem.Instance.metronome.TimePerBeat) * framesPerBeat );
		// A time before the sync point shows the last frame instead of indexing out of range.
		if (frame < 0) frame = frames.Length - 1;
		if (!loop && frame >= frames.Length)
			frame = frames.Length - 1;

		// The modulo wraps a looping animation back to the first frame; non-looping indexes were
		// already clamped.
		Sprite sprite = frames[frame % frames.Length];
		if (spriteRenderer) spriteRenderer.sprite = sprite;
		if (img) img.sprite = sprite;
		if( texturePackerFitter != null )
		{
			if( lastFrame != frame ) 
			{
				texturePackerFitter.DoLayout();
			}
		}

		lastFrame = frame;
	}

	public void SetDurationInBeats( float durationInBeats )
	{
		// Example: 8 frames over 4 beats gives 2 frames per beat.
		this.framesPerBeat = ((float)frames.Length) / durationInBeats;
	}

	public void SetDurationInSeconds( float durationInSeconds )
	{
		this.framesPerBeat = ((float)frames.Length) / (durationInSeconds / GlobalSystem.Instance.metronome.TimePerBeat);
	}
}
