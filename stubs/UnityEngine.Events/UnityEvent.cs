// Stand-in for Unity: UnityEngine.Events (UnityAction delegates, UnityEvent with inspector-wired and runtime listeners).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// A listener wired in the inspector (a prefab's data): target's method, with a fixed argument or (none given) the event's own.
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName;
		public string argument;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> m_PersistentCalls;
		// Runtime listeners are not serialised, so a cloned object starts without them, as in Unity.
		[NonSerialized] List<Delegate> listeners;

		protected void Add(Delegate d) { if (d != null) (listeners ??= new List<Delegate>()).Add(d); }
		protected void Remove(Delegate d) { listeners?.RemoveAll(x => x.Equals(d)); }
		public void RemoveAllListeners() { listeners?.Clear(); }

		// Persistent calls run first, then runtime listeners; a snapshot lets listeners change the list while it runs.
		protected IEnumerable<Delegate> Calls(params object[] args)
		{
			foreach (var p in m_PersistentCalls?.ToArray() ?? Array.Empty<PersistentCall>())
				if (p != null && p.target && !string.IsNullOrEmpty(p.methodName)) CallPersistent(p, args);
			return listeners == null ? Array.Empty<Delegate>() : listeners.ToArray();
		}

		static void CallPersistent(PersistentCall p, object[] args)
		{
			var ms = p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == p.methodName).ToArray();
			var one = ms.FirstOrDefault(m => m.GetParameters().Length == 1 && (!string.IsNullOrEmpty(p.argument) || (args.Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(args[0]))));
			var method = one ?? ms.FirstOrDefault(m => m.GetParameters().Length == 0);
			if (method == null) { Debug.LogError("Persistent call " + p.methodName + " not found on " + p.target); return; }
			object[] a = null;
			if (method == one)
			{
				var t = one.GetParameters()[0].ParameterType;
				a = new[] { string.IsNullOrEmpty(p.argument) ? args[0] : t.IsEnum ? Enum.Parse(t, p.argument) : Convert.ChangeType(p.argument, t, System.Globalization.CultureInfo.InvariantCulture) };
			}
			try { method.Invoke(p.target, a); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (var d in Calls()) ((UnityAction)d)(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (var d in Calls(arg0)) ((UnityAction<T0>)d)(arg0); }
	}
}
