// Stand-in for Unity: UnityEngine.Component, Behaviour and MonoBehaviour (coroutines, Invoke family).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken, enabledCalled, started;

		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		internal virtual bool IsOn => true;

		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component[] GetComponents(Type type) { return go.GetComponents(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type, bool includeInactive = false) { return go.GetComponentInChildren(type, includeInactive); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return go.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
		public Component GetComponentInParent(Type type) { return go.GetComponentInParent(type); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive = false) { return go.GetComponentsInParent(type, includeInactive); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return go.GetComponentsInParent<T>(includeInactive); }
		public bool CompareTag(string t) { return go.CompareTag(t); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		internal override bool IsOn => _enabled;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (go != null && go.activeInHierarchy && !destroyed) Engine.EnableChanged(this, value);
			}
		}
		public bool isActiveAndEnabled => _enabled && go != null && go.activeInHierarchy && !destroyed;
	}

	public class MonoBehaviour : Behaviour
	{

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine, null);
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			// A method of one parameter may be started without a value: it gets null.
			var m = (value == null ? Engine.FindMethod(GetType(), methodName, 0) : null) ?? Engine.FindMethod(GetType(), methodName, 1);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var it = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			if (!go.activeInHierarchy) return StartCoroutine(it);
			return Coroutines.Start(this, it, methodName);
		}
		public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
		public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.Root == routine); }
		public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.MethodName == methodName); }
		public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

		public void Invoke(string methodName, float time) { Invoker.Add(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Invoker.Add(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Invoker.Cancel(this, null); }
		public void CancelInvoke(string methodName) { Invoker.Cancel(this, methodName); }
		public bool IsInvoking() { return Invoker.Has(this, null); }
		public bool IsInvoking(string methodName) { return Invoker.Has(this, methodName); }

	}
}
