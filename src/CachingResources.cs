using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Resources.Load with a cache: each path and type is loaded once until ClearCache. Missing assets
/// are not cached, so they are looked up again on the next call.
/// </summary>
public static class CachingResources
{
	static readonly Dictionary<string, UnityEngine.Object> cache = new Dictionary<string, UnityEngine.Object>();

	public static UnityEngine.Object Load(string path)
	{
		return Load(path, typeof(UnityEngine.Object));
	}

	public static T Load<T>(string path) where T : UnityEngine.Object
	{
		return Load(path, typeof(T)) as T;
	}

	public static UnityEngine.Object Load(string path, Type type)
	{
		string key = type.FullName + ":" + path;
		UnityEngine.Object asset;
		if (cache.TryGetValue(key, out asset) && asset != null)
			return asset;

		asset = Resources.Load(path, type);
		if (asset != null)
			cache[key] = asset;
		else
			cache.Remove(key);
		return asset;
	}

	public static void ClearCache()
	{
		cache.Clear();
	}
}
