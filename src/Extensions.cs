/*
 * Small extension helpers for enumerables, lists, ints, byte counts, colours, GameObjects and
 * RectTransforms. Each works only on its argument, except that the random helpers draw from
 * UnityEngine.Random. The three UI event methods only pass their arguments on to UIUtils.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using com.galrarex;

/// <summary>
/// Extension methods used across the game, in the global namespace so every file sees them.
/// </summary>
public static class Extensions
{
	public static void Each<T>(this IEnumerable<T> items, Action<T> action)
	{
		foreach (var item in items)
			action(item);
	}

	/// <summary>
	/// The index is the item's position in enumeration order, counted from 0.
	/// </summary>
	public static void Each<T>(this IEnumerable<T> items, Action<T, int> action)
	{
		int i = 0;
		foreach (var item in items)
			action(item, i++);
	}

	// Shuffles in place (Fisher-Yates) with UnityEngine.Random.
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			// Random.Range with ints excludes its maximum, so j runs from 0 to i inclusive.
			int j = UnityEngine.Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}

	// A random element; throws on an empty list.
	public static T RandomInRange<T>(this IList<T> list)
	{
		// The int Range excludes Count, so the index stays within 0 to Count - 1.
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	public static int Clamp(this int value, int min, int max)
	{
		return value < min ? min : (value > max ? max : value);
	}

	// The remainder in 0 to m - 1, also for a negative value: (-1).PositiveMod(5) is 4.
	public static int PositiveMod(this int value, int m)
	{
		// The first % keeps the sign of value, giving -(m - 1) to m - 1; adding m and taking %
		// again lands in 0 to m - 1.
		return ((value % m) + m) % m;
	}

	public static string ToPrettyByteSize(this long bytes)
	{
		string[] units = { "B", "KB", "MB", "GB", "TB" };
		double size = bytes;
		int unit = 0;
		// Abs lets negative counts scale too. The loop stops at TB, so larger sizes stay in TB:
		// 1536 gives "1.5 KB".
		while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
		{
			size /= 1024;
			unit++;
		}
		return string.Format("{0:0.##} {1}", size, units[unit]);
	}

	// Scales red, green and blue by 1 - amount; alpha stays.
	public static Color Darken(this Color color, float amount)
	{
		// The clamp turns amounts above 1 into black and keeps negative amounts from brightening.
		float f = Mathf.Clamp01(1f - amount);
		return new Color(color.r * f, color.g * f, color.b * f, color.a);
	}

	public static T AddOrGetComponent<T>(this GameObject go) where T : Component
	{
		var c = go.GetComponent<T>();
		return c != null ? c : go.AddComponent<T>();
	}

	public static void SetLayerRecursively(this GameObject go, int layer)
	{
		go.layer = layer;
		// Enumerating a Transform yields its direct children, so the recursion reaches every
		// depth.
		foreach (Transform child in go.transform)
			child.gameObject.SetLayerRecursively(layer);
	}

	// Stretches the rect over its whole parent.
	public static void ExpandToFill(this RectTransform rt)
	{
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.offsetMin = Vector2.zero;
		rt.offsetMax = Vector2.zero;
	}

	public static void CopyFrom(this RectTransform rt, RectTransform source)
	{
		rt.anchorMin = source.anchorMin;
		rt.anchorMax = source.anchorMax;
		rt.pivot = source.pivot;
		rt.anchoredPosition = source.anchoredPosition;
		rt.sizeDelta = source.sizeDelta;
		rt.localRotation = source.localRotation;
		rt.localScale = source.localScale;
	}

	public static void AddEventListener(this UIBehaviour target, EventTriggerType type, Action<BaseEventData> callback)
	{
		UIUtils.AddEventListener(target, type, callback);
	}

	public static void AddSelectEventListenerGroup(this UIBehaviour target, Action<bool, UIBehaviour, BaseEventData> callback)
	{
		UIUtils.AddSelectEventListenerGroup(target, callback);
	}

	public static T GetSelectedComponent<T>(this EventSystem eventSystem) where T : Component
	{
		return UIUtils.GetSelectedComponent<T>(eventSystem);
	}
}
