// Stand-in for Unity: AssetBundle, whose assets are read through Resources from "AssetBundles/<bundle>/<asset>".
using System;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		public Object LoadAsset(string name, Type type)
		{
			var asset = Resources.Load("AssetBundles/" + this.name + "/" + name, type);
			if (asset == null) Debug.LogError(string.Format("Asset '{0}' not found in asset bundle '{1}'", name, this.name));
			return asset;
		}

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
	}
}
