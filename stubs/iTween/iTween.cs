// Stand-in for iTween: RotateBy with iTween.Hash arguments, turning the object over the engine's frames.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum LoopType { none, loop, pingPong }
	public enum EaseType { linear }

	Vector3 degrees;
	float duration;
	LoopType loopType;
	float elapsed;
	float applied;

	public static Hashtable Hash(params object[] args)
	{
		var hash = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	// "amount" is in whole turns on each local axis; "speed" in degrees a second, or else "time" in seconds (default 1).
	public static void RotateBy(GameObject target, Hashtable args)
	{
		var tween = target.AddComponent<iTween>();
		tween.degrees = args.Contains("amount") ? (Vector3)args["amount"] * 360f : Vector3.zero;
		if (args.Contains("speed"))
			tween.duration = tween.degrees.magnitude / Convert.ToSingle(args["speed"]);
		else
			tween.duration = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
		tween.loopType = args.Contains("looptype") ? (LoopType)args["looptype"] : LoopType.none;
	}

	// Linear progress: once through for none, on and on for loop, to and fro for pingPong.
	float Progress()
	{
		float cycles = duration > 0f ? elapsed / duration : 1f;
		switch (loopType)
		{
			case LoopType.loop: return cycles;
			case LoopType.pingPong:
				float f = cycles % 2f;
				return f <= 1f ? f : 2f - f;
			default: return Mathf.Min(cycles, 1f);
		}
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float progress = Progress();
		transform.localRotation = transform.localRotation * Quaternion.Euler(degrees * (progress - applied));
		applied = progress;
		if (loopType == LoopType.none && progress >= 1f) Destroy(this);
	}
}
