// Stand-in for Unity's AssetBundleManager sample (namespace AssetBundles): bundle b's asset a is the Resources asset "AssetBundles/b/a".
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AssetBundles
{
	public class LoadedAssetBundle
	{
		public AssetBundle m_AssetBundle;
		public int m_ReferencedCount;

		public LoadedAssetBundle(AssetBundle assetBundle)
		{
			m_AssetBundle = assetBundle;
			m_ReferencedCount = 1;
		}
	}

	// An operation the caller yields on; it completes on the frame after it starts.
	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		bool started, done;

		public object Current => null;
		public void Reset() {}

		public bool MoveNext()
		{
			if (!done)
			{
				if (started)
				{
					done = true;
					Complete();
				}
				started = true;
			}
			return !done;
		}

		public bool IsDone() { return done; }
		protected abstract void Complete();
	}

	public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
	{
		protected override void Complete() { AssetBundleManager.Log("Asset bundles ready under Resources/AssetBundles"); }
	}

	public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
	{
		readonly string bundleName, assetName;
		readonly Type type;
		UnityEngine.Object asset;

		internal AssetBundleLoadAssetOperation(string bundleName, string assetName, Type type)
		{
			this.bundleName = bundleName;
			this.assetName = assetName;
			this.type = type;
		}

		protected override void Complete()
		{
			var bundle = AssetBundleManager.LoadBundle(bundleName);
			asset = bundle != null ? bundle.m_AssetBundle.LoadAsset(assetName, type) : null;
		}

		public T GetAsset<T>() where T : UnityEngine.Object { return asset as T; }
	}

	public static class AssetBundleManager
	{
		static readonly Dictionary<string, LoadedAssetBundle> loaded = new Dictionary<string, LoadedAssetBundle>();
		static readonly Dictionary<string, string> errors = new Dictionary<string, string>();

		/// <summary>
		/// Both values are kept but never read here, so nothing is downloaded and no variant is
		/// chosen, unlike the sample, which fetches bundles from that URL and remaps bundle names
		/// by the active variants.
		/// </summary>
		public static string BaseDownloadingURL { get; set; } = "";
		public static string[] ActiveVariants { get; set; } = new string[0];

		public static void SetSourceAssetBundleDirectory(string relativePath) { BaseDownloadingURL = relativePath; }

		public static AssetBundleLoadManifestOperation Initialize() { return new AssetBundleLoadManifestOperation(); }

		/// <summary>
		/// No dependency is checked here, whereas the sample also returns null while any bundle
		/// this one depends on is still missing.
		/// </summary>
		public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
		{
			if (errors.TryGetValue(assetBundleName, out error)) return null;
			loaded.TryGetValue(assetBundleName, out var bundle);
			return bundle;
		}

		public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
		{
			Log("Loading " + assetName + " from " + assetBundleName + " bundle");
			return new AssetBundleLoadAssetOperation(assetBundleName, assetName, type);
		}

		// A bundle is there when its folder of asset files is shipped.
		internal static LoadedAssetBundle LoadBundle(string name)
		{
			if (loaded.TryGetValue(name, out var bundle)) return bundle;
			if (!Directory.Exists(Path.Combine(Engine.ResourcesPath, "AssetBundles", name)))
			{
				errors[name] = "Asset bundle " + name + " not found";
				Debug.LogError("[AssetBundleManager] " + errors[name]);
				return null;
			}
			errors.Remove(name);
			return loaded[name] = new LoadedAssetBundle(new AssetBundle { name = name });
		}

		internal static void Log(string text) { Debug.Log("[AssetBundleManager] " + text); }
	}

	public static class Utility
	{
		public static string GetPlatformName()
		{
			string p = Application.platform.ToString();
			if (p.StartsWith("Windows")) return "Windows";
			if (p.StartsWith("OSX")) return "OSX";
			if (p.StartsWith("Linux")) return "Linux";
			if (p == "IPhonePlayer") return "iOS";
			if (p == "WebGLPlayer") return "WebGL";
			return p;
		}
	}
}
