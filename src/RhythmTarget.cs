/*
 * Provides the shared base for rhythm targets. Initialize converts beat counts to seconds using
 * the metronome's time per beat, clears the completion flag, and activates the object. Subclasses
 * read the resulting timing fields. Every result passes through CompleteTarget, which accepts only
 * the first call per Initialize, shows a popup for non-miss states, raises the static OnComplete,
 * and schedules deactivation.
 */
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;
using Debug = UnityEngine.Debug;

public abstract class RhythmTarget : MonoBehaviour {

    [Header("Debug")]
	public bool autoPlayDebug;
	public Text debugText;

	[Header("Timing")]
	public int durationOverride;
	protected float introDuration;
	protected float duration;
	[HideInInspector]
	public float startTime;
	[HideInInspector]
	public float eventStartTime;


	bool hasCompleted;

	public abstract void PlayIntro();

	/// <summary>
	/// 1 means targets appear enabled at the end of the intro, at startTime.
	/// </summary>
	protected float introDisplayOffsetPercent = 1f;

	//Typical Target Behaviours
	//Duration
	public virtual float IntroDurationInBeats {
		get {
			if (GameState.Get.current.routine != null)
				return GameState.Get.current.routine.targetIntroDuration;
			else
				return 2f;
		}
	}

	public float DurationInBeats {
		get {
			if (durationOverride > 0)
				return durationOverride;

			if (GameState.Get.current.routine != null)
				return GameState.Get.current.routine.targetOutroDuration;
			else
				return 2f;
		}
	}

	[HideInInspector]
	public float tolerancePercentage = 0.25f;

	public virtual void Initialize() {
		hasCompleted = false;
        // For example, 2 beats at 0.5 s per beat give 1 second.
        introDuration = IntroDurationInBeats * Singleton<GlobalSystem>.Instance.metronome.TimePerBeat;
        duration = DurationInBeats * Singleton<GlobalSystem>.Instance.metronome.TimePerBeat;

		// Activating here triggers the subclass's OnEnable if the object was inactive.
		gameObject.SetActive(true);

	}

	protected void CompleteTarget(TargetState state, float score = 0) {
		//If it has been completed already, throw out
		if(hasCompleted) return;
		// MISS shows no popup; a non-miss state not listed below gets a white popup with empty
		// text.
		if(state != TargetState.MISS) {
			string msg = string.Empty;
			Color color = Color.white;
			if(state == TargetState.EARLY) {
				msg = "EARLY";
				color = Color.yellow;
			}
			else if(state == TargetState.LATE) {
				msg = "LATE";
				color = Color.yellow;
			}
			else if(state == TargetState.PARTIAL) {
				msg = "GOOD";
				color = Color.yellow;
			}
			// PERFECT keeps the white colour.
			if(state == TargetState.PERFECT) {
				msg = "PERFECT!";
			}
			DisplayPopup(msg, color);
		}
		var data = new TargetScorePayload();
		data.state = state;
		data.type = this.GetType();
		data.score = score;
		OnComplete(data);
		hasCompleted = true;
		Waiters.Wait(0.3f, null).Then(() => gameObject.SetActive(false));
	}

	/// <summary>
	/// Starting with an empty delegate lets the event be raised with no null check.
	/// </summary>
	public static event System.Action<TargetScorePayload> OnComplete = delegate { };

	protected void DisplayPopup(string msg, Color msgColor) {
		// The popup is placed under the target's parent with the target's anchors, centred there,
		// and fades from msgColor to fully transparent.
		var prefab = UnityEngine.Object.Instantiate(CachingResources.Load<StatusTextPopup>("Prefabs/StatusTextPopup"), Vector3.zero, Quaternion.identity);
		var rt = (prefab.transform as RectTransform);
		rt.SetParent(transform.parent, false);
		rt.anchorMin = (transform as RectTransform).anchorMin;
		rt.anchorMax = (transform as RectTransform).anchorMax;
		rt.anchoredPosition = Vector2.zero;
		prefab.textObj.text = msg;
		prefab.startColor = msgColor;
		prefab.endColor = new Color(msgColor.r, msgColor.g, msgColor.b, 0f);
	}

	protected virtual void OnTargetIntroFinished() {

	}

	public static event System.Action<float, TargetState> OnDebugHit = delegate { };

	public void ShowDebugText(int sample) {
		debugText.text = sample.ToString();
		debugText.gameObject.SetActive(true);
	}

	protected void TriggerDebugHitLog(float diff, TargetState state) {
		OnDebugHit(diff, state);
	}

    
}
