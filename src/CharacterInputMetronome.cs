/*
 * Drives one character's beat display. Each metronome tick pulses one beat sprite. Each accepted
 * press from this character's player adds a pooled input icon that lives timeToLive seconds. A
 * pattern result tints every beat sprite green or red, and Update turns them back to white after
 * patternProcessDelay seconds. Awake must run before any handler fires, because it builds the
 * pool, the pattern list and the punch size. Metronome events come from the GlobalSystem
 * singleton, while input and pattern events are static events; all are added in OnEnable and
 * removed in OnDisable.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using com.galrarex;

public class CharacterInputMetronome : MonoBehaviour
{
	/// <summary>
	/// Its pid decides which controller's presses are shown.
	/// </summary>
	public com.galrarex.Character character;
    /// <summary>
    /// Indexed by metronome step minus one. Update and OnPatternProcessed call
    /// GetComponent&lt;SpriteRenderer&gt; on every entry and use the result directly.
    /// </summary>
    public List<GameObject> beats;
	public InputVisual input_prefab;
	public Transform record;
	private InputVisualObjectPooler input_button_pool;
	/// <summary>
	/// Half of the first beat's local scale, used as the punch amount. It stays Vector3.zero when
	/// beats is empty.
	/// </summary>
	private Vector3 scalePunch;
	private int currentBeat;
	private float patternRangeTime;
	private float timeToLive;
	/// <summary>
	/// Time.time of the last pattern result; Update measures the tint duration from it.
	/// </summary>
	private float lastPatternProcessed;
	private List<InputVisual> currentPattern;
	private float patternProcessDelay = 1.5f;


	private void Awake()
	{

		// Only the first beat's scale is sampled, so a scale of (2,2,1) gives a punch of (1,1,0.5)
		// for every beat.
		if (beats.Count > 0)
		{
			var a = beats[0].transform.localScale;
			scalePunch = a * 0.5f;
			Debug.Log("scale to " + scalePunch);

		}

		currentPattern = new List<InputVisual>();
		timeToLive = 0.25f;

		// An inactive container under this object is handed to the pooler with a count of 16;
		// anything parented under it is inactive in the hierarchy.
		GameObject pool = new GameObject();
		pool.transform.SetParent(transform, false);
		pool.SetActive(false);
		input_button_pool = new InputVisualObjectPooler(16, input_prefab, pool.transform);
		// LocalAxisAdd adds -360 degrees about local Z every 2 seconds, and SetLoops(-1) with a
		// linear ease keeps the record spinning at a constant speed.
		record.DOLocalRotate(new Vector3(0, 0, -360), 2f, RotateMode.LocalAxisAdd).SetLoops(-1).SetEase(Ease.Linear);
	}

	void OnEnable()
	{
		// Beat events are only hooked if the singleton and its metronome already exist at enable
		// time. If they appear later, no beats pulse until the object is re-enabled.
		if (Singleton<GlobalSystem>.Instance != null && Singleton<GlobalSystem>.Instance.metronome != null)
		{
			Singleton<GlobalSystem>.Instance.metronome.OnMeasure += OnMeasure;
			Singleton<GlobalSystem>.Instance.metronome.OnTick += OnBeat;
		}
	
		ControlSchemeChooser.OnControlSchemeChanged += OnControlSchemeChanged;
		InputBase.OnAcceptedInput += OnAcceptedInput;
		InputGamepad.OnPattern += OnPatternProcessed;
	}

	void OnDisable()
	{
		if (Singleton<GlobalSystem>.Instance != null && Singleton<GlobalSystem>.Instance.metronome != null)
		{
			Singleton<GlobalSystem>.Instance.metronome.OnMeasure -= OnMeasure;
			Singleton<GlobalSystem>.Instance.metronome.OnTick -= OnBeat;
		}
	
		ControlSchemeChooser.OnControlSchemeChanged -= OnControlSchemeChanged;
		InputBase.OnAcceptedInput -= OnAcceptedInput;
		InputGamepad.OnPattern -= OnPatternProcessed;
	}

	void Update()
	{
		// Once patternProcessDelay has passed, every beat is set to white each frame. A result at
		// t=10 keeps its tint until just after t=11.5.
		if (lastPatternProcessed + patternProcessDelay < Time.time)
		{
			for (int i = 0; i < beats.Count; i++)
			{
				var sp = beats[i].GetComponent<SpriteRenderer>();
				sp.color = Color.white;
			}
			
		}
	}

	private void OnControlSchemeChanged()
	{
	}

	private void OnBeat(Metronome metronome)
	{
		// currentStep is treated as 1-based: step 1 pulses beats[0], and steps beyond the beat
		// count are ignored.
		currentBeat = metronome.currentStep - 1;

		if (currentBeat < beats.Count)
		{
			beats[currentBeat].transform.DOPunchScale(scalePunch, 0.25f, 0, 0f);
		
		}
	}

	private void OnMeasure(Metronome metronome)
	{
	}

	private void OnAcceptedInput(PressedButton pressed, int cid)
	{
		// Presses from other controllers are dropped, except that the Player1 character also
		// accepts cid 1.
		if ((character.pid != (PlayerId)cid) && !(character.pid == PlayerId.Player1 && cid == 1)) return;//hack for keyboard 

		// Each flag is tested on its own, so a combined press spawns one icon per set flag in this
		// fixed order. For example, A|Up gives A with Vector3.right, then Up with Vector3.up.
		if ((pressed & PressedButton.A) == PressedButton.A)
		{
			AddInputToPattern(input_button_pool, PressedButton.A, Vector3.right);
		}

		if ((pressed & PressedButton.B) == PressedButton.B)
		{
			AddInputToPattern(input_button_pool, PressedButton.B, Vector3.down);
		}

		if ((pressed & PressedButton.X) == PressedButton.X)
		{
			AddInputToPattern(input_button_pool, PressedButton.X, Vector3.up);
		}

		if ((pressed & PressedButton.Y) == PressedButton.Y)
		{
			AddInputToPattern(input_button_pool, PressedButton.Y, Vector3.left);
		}

		if ((pressed & PressedButton.Up) == PressedButton.Up)
		{
			AddInputToPattern(input_button_pool, PressedButton.Up, Vector3.up);
		}

		if ((pressed & PressedButton.Down) == PressedButton.Down)
		{
			AddInputToPattern(input_button_pool, PressedButton.Down, Vector3.down);
		}

		if ((pressed & PressedButton.Left) == PressedButton.Left)
		{
			AddInputToPattern(input_button_pool, PressedButton.Left, Vector3.left);
		}

		if ((pressed & PressedButton.Right) == PressedButton.Right)
		{
			AddInputToPattern(input_button_pool, PressedButton.Right, Vector3.right);
		}

		if ((pressed & PressedButton.CounterClockwise) == PressedButton.CounterClockwise)
		{
			AddInputToPattern(input_button_pool, PressedButton.CounterClockwise, Vector3.left);
		}

		if ((pressed & PressedButton.Clockwise) == PressedButton.Clockwise)
		{
			AddInputToPattern(input_button_pool, PressedButton.Clockwise, Vector3.right);
		}
	}

	/// <summary>
	/// Takes an icon from the pool, initialises it with the button, direction and lifetime,
	/// reparents it under this object (out of the inactive container), tracks it in currentPattern
	/// and schedules its removal.
	/// </summary>
	private void AddInputToPattern(InputVisualObjectPooler pool, PressedButton button, Vector3 direction)
	{
		var input = pool.GetObject();
		input.Initialize(button, direction, timeToLive);
		input.transform.SetParent(transform);

		currentPattern.Add(input);

		// After timeToLive seconds, the callback drops this icon from currentPattern and calls
		// ReleaseObject on the pool.
		Waiters.Wait( timeToLive, null ).Then( () => {
			currentPattern.Remove( input );
			input_button_pool.ReleaseObject();
		});
	}

	/// <summary>
	/// Records the time so Update leaves the green (b true) or red tint in place for
	/// patternProcessDelay seconds.
	/// </summary>
	private void OnPatternProcessed(bool b)
	{
		lastPatternProcessed = Time.time;
		for (int i = 0; i < beats.Count; i++)
		{
			var sp = beats[i].GetComponent<SpriteRenderer>();
			sp.color = b ? Color.green : Color.red;
		}

	}
}
