// Stand-in for Unity: UnityEngine.JsonUtility, WWW and RectTransformUtility.
using System;
using System.Collections;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var ms = new MemoryStream();
			using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint })) WriteObject(w, obj);
			return System.Text.Encoding.UTF8.GetString(ms.ToArray());
		}

		static void WriteObject(Utf8JsonWriter w, object obj)
		{
			w.WriteStartObject();
			foreach (var f in Cloner.Fields(obj.GetType()))
			{
				w.WritePropertyName(f.Name);
				Write(w, f.GetValue(obj));
			}
			w.WriteEndObject();
		}

		static void Write(Utf8JsonWriter w, object v)
		{
			switch (v)
			{
				case null: w.WriteNullValue(); break;
				case string s: w.WriteStringValue(s); break;
				case bool b: w.WriteBooleanValue(b); break;
				case Enum e: w.WriteNumberValue(Convert.ToInt64(e)); break;
				case float f: w.WriteNumberValue(f); break;
				case double d: w.WriteNumberValue(d); break;
				case Object o: w.WriteStartObject(); w.WriteNumber("instanceID", o.GetInstanceID()); w.WriteEndObject(); break;
				case IList list: w.WriteStartArray(); foreach (var x in list) Write(w, x); w.WriteEndArray(); break;
				default:
					if (v.GetType().IsPrimitive || v is decimal) w.WriteNumberValue(Convert.ToDecimal(v));
					else WriteObject(w, v);
					break;
			}
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			var obj = Activator.CreateInstance(type, true);
			FromJsonOverwrite(json, obj);
			return obj;
		}
		static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			try
			{
				using (var doc = JsonDocument.Parse(json, Assets.options)) Assets.Fill(objectToOverwrite, doc.RootElement);
			}
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		public string url { get; }
		public string text { get; } = "";
		public byte[] bytes { get; } = new byte[0];
		public string error { get; }
		/// <summary>
		/// The read finishes inside the constructor, so isDone is true at once and yielding on this
		/// never waits. In Unity, isDone stays false until the download ends.
		/// </summary>
		public bool isDone => true;
		public override bool keepWaiting => false;

		// There is no network here: file:// addresses are read from disk, any other fails as offline.
		public WWW(string url)
		{
			this.url = url;
			var file = url.StartsWith("file://") ? url.Substring(7) : null;
			if (file != null && File.Exists(file)) { bytes = File.ReadAllBytes(file); text = System.Text.Encoding.UTF8.GetString(bytes); }
			else error = file != null ? "Couldn't open file " + file : "Cannot resolve destination host";
		}
		public void Dispose() { }
	}

	public static class RectTransformUtility
	{
		// Overlay canvases only: the screen point is taken as a point in the canvas's space.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			var p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			localPoint = new Vector2(p.x, p.y);
			return true;
		}
	}
}
