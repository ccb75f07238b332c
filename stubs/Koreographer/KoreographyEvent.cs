// Stand-in for Koreographer: KoreographyEvent, the IPayload interface, TextPayload and DeltaSlice.
using System;
using System.Reflection;
using System.Text.Json;

namespace SonicBloom.Koreo
{
	public interface IPayload { }

	/// <summary>
	/// An empty struct here; Koreographer's DeltaSlice carries the frame's time slice in its
	/// deltaOffset and deltaLength fields, so callbacks that read those find nothing in this stub.
	/// </summary>
	public struct DeltaSlice { }

	public class KoreographyEvent
	{
		public int StartSample { get; set; }
		public int EndSample { get; set; }
		public IPayload Payload { get; set; }
	}

	public class TextPayload : IPayload
	{
		public string TextVal { get; set; }
	}

	public static class TextPayloadEventExtensions
	{
		public static bool HasTextPayload(this KoreographyEvent koreoEvent) { return koreoEvent.Payload is TextPayload; }

		public static string GetTextValue(this KoreographyEvent koreoEvent)
		{
			var p = koreoEvent.Payload as TextPayload;
			return p != null && p.TextVal != null ? p.TextVal : string.Empty;
		}
	}

	// Builds a payload from its JSON: a plain string is a TextPayload; an object names its class in "type"
	// and gives the class's fields or settable properties by name.
	static class PayloadJson
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static IPayload Parse(string json)
		{
			if (string.IsNullOrEmpty(json)) return null;
			var t = json.TrimStart();
			if (!t.StartsWith("{")) return new TextPayload { TextVal = json };
			using (var doc = JsonDocument.Parse(json))
			{
				var e = doc.RootElement;
				string typeName = e.TryGetProperty("type", out var tn) ? tn.GetString() : null;
				Type type = FindType(typeName);
				if (type == null) { UnityEngine.Debug.LogWarning("Koreography: no payload class '" + typeName + "'"); return null; }
				return (IPayload)Fill(Activator.CreateInstance(type, true), e);
			}
		}

		static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException x) { types = x.Types; }
				foreach (var t in types)
					if (t != null && (t.Name == name || t.FullName == name) && typeof(IPayload).IsAssignableFrom(t) && !t.IsAbstract) return t;
			}
			return null;
		}

		static object Fill(object o, JsonElement e)
		{
			foreach (var p in e.EnumerateObject())
			{
				if (p.Name == "type" && o is IPayload) continue;
				var t = o.GetType();
				var f = t.GetField(p.Name, All);
				var pr = f == null ? t.GetProperty(p.Name, All) : null;
				Type vt = f != null ? f.FieldType : pr != null && pr.CanWrite ? pr.PropertyType : null;
				if (vt == null) { UnityEngine.Debug.LogWarning("Koreography: " + t.Name + " has no field '" + p.Name + "'"); continue; }
				object v = Value(p.Value, vt);
				if (f != null) f.SetValue(o, v); else pr.SetValue(o, v);
			}
			return o;
		}

		static object Value(JsonElement e, Type t)
		{
			if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
			if (t == typeof(bool)) return e.GetBoolean();
			if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t);
			return Fill(Activator.CreateInstance(t, true), e);
		}
	}
}
