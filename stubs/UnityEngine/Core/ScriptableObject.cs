// Stand-in for Unity: UnityEngine.ScriptableObject.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = Make(type);
			Wake(so);
			return so;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		internal static ScriptableObject Make(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			return so;
		}
		internal static void Wake(ScriptableObject so) { Engine.Call(so, "Awake"); Engine.Call(so, "OnEnable"); }
	}
}
