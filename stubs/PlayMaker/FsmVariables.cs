// Stand-in for PlayMaker: the FSM variable types (FsmString, FsmBool, FsmInt, FsmFloat, FsmGameObject, FsmObject), FsmVar and FsmVariables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public abstract class NamedVariable
	{
		public string Name { get; set; }
		public bool UseVariable { get; set; }
		public abstract object RawValue { get; set; }
		public override string ToString() { return RawValue == null ? "" : RawValue.ToString(); }
	}

	public abstract class FsmVar<T> : NamedVariable
	{
		public T Value { get; set; }
		public override object RawValue { get => Value; set => Value = (T)value; }
	}

	public class FsmString : FsmVar<string>
	{
		public FsmString() { Value = string.Empty; }
		public static implicit operator FsmString(string v) { return new FsmString { Value = v }; }
	}

	public class FsmBool : FsmVar<bool>
	{
		public static implicit operator FsmBool(bool v) { return new FsmBool { Value = v }; }
	}

	public class FsmInt : FsmVar<int>
	{
		public static implicit operator FsmInt(int v) { return new FsmInt { Value = v }; }
	}

	public class FsmFloat : FsmVar<float>
	{
		public static implicit operator FsmFloat(float v) { return new FsmFloat { Value = v }; }
	}

	public class FsmGameObject : FsmVar<GameObject>
	{
		public static implicit operator FsmGameObject(GameObject v) { return new FsmGameObject { Value = v }; }
	}

	// An object of the type its variable names (ObjectType), as GetComponent stores one.
	public class FsmObject : FsmVar<UnityEngine.Object>
	{
		public Type ObjectType { get; set; }
	}

	// A value of any type, as CallMethod's parameters hold it: its text, read as the type the call needs.
	public class FsmVar
	{
		public string stringValue;
		/// <summary>
		/// Only the text is kept and parsed on each call into the type asked for, whereas
		/// PlayMaker's FsmVar stores its value in a separate field for each variable type.
		/// </summary>
		public object GetValue(Type type) { return FsmVariables.Convert(type, stringValue); }
	}

	public class FsmVariables
	{
		readonly Dictionary<string, NamedVariable> byName = new Dictionary<string, NamedVariable>();

		public NamedVariable Find(string name)
		{
			if (name != null && byName.TryGetValue(name, out var v)) return v;
			Debug.LogWarning("FSM variable not found: " + name);
			return null;
		}

		T Get<T>(string name) where T : NamedVariable
		{
			var v = Find(name);
			if (v != null && !(v is T)) Debug.LogWarning(string.Format("FSM variable {0} is not a {1}", name, typeof(T).Name));
			return v as T;
		}

		public FsmString GetFsmString(string name) { return Get<FsmString>(name); }
		public FsmBool GetFsmBool(string name) { return Get<FsmBool>(name); }
		public FsmInt GetFsmInt(string name) { return Get<FsmInt>(name); }
		public FsmFloat GetFsmFloat(string name) { return Get<FsmFloat>(name); }
		public FsmGameObject GetFsmGameObject(string name) { return Get<FsmGameObject>(name); }

		internal void Add(string name, string type, string value, string objectType)
		{
			var t = Type.GetType("HutongGames.PlayMaker.Fsm" + (type ?? "String"));
			if (t == null || !typeof(NamedVariable).IsAssignableFrom(t))
			{
				Debug.LogError(string.Format("FSM variable {0}: unknown type '{1}'", name, type));
				return;
			}
			var v = (NamedVariable)Convert(t, value) ?? (NamedVariable)Activator.CreateInstance(t);
			v.Name = name;
			v.UseVariable = true;
			if (v is FsmObject o && !string.IsNullOrEmpty(objectType))
				o.ObjectType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(objectType)).FirstOrDefault(found => found != null);
			byName[name] = v;
		}

		// Turns a definition's text into a value of the field's type: plain values, enums and the Fsm* types.
		internal static object Convert(Type type, string text)
		{
			if (type == typeof(string)) return text;
			if (typeof(NamedVariable).IsAssignableFrom(type))
			{
				var v = (NamedVariable)Activator.CreateInstance(type);
				var inner = type.BaseType.GetGenericArguments()[0];
				if (text != null && !typeof(UnityEngine.Object).IsAssignableFrom(inner)) v.RawValue = Convert(inner, text);
				return v;
			}
			if (type == typeof(FsmEvent)) return text == null ? null : new FsmEvent(text);
			if (type == typeof(FsmVar)) return new FsmVar { stringValue = text };
			if (type.IsArray && text != null)
			{
				var parts = text.Split(',');
				var array = Array.CreateInstance(type.GetElementType(), parts.Length);
				for (int i = 0; i < parts.Length; i++) array.SetValue(Convert(type.GetElementType(), parts[i].Trim()), i);
				return array;
			}
			if (text == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsEnum) return Enum.Parse(type, text, true);
			return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
	}
}
