// Stand-in for Facebook's MiniJSON: Json.Deserialize (parsed by System.Text.Json) and Json.Serialize to MiniJSON's shapes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		// Objects become Dictionary<string, object>, arrays List<object>, numbers long or double; bad JSON gives null.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (var document = JsonDocument.Parse(json)) return ToObject(document.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (var p in e.EnumerateObject()) dict[p.Name] = ToObject(p.Value);
					return dict;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var item in e.EnumerateArray()) list.Add(ToObject(item));
					return list;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					long l;
					return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		public static string Serialize(object obj)
		{
			var sb = new StringBuilder();
			Write(sb, obj);
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object value)
		{
			if (value == null) { sb.Append("null"); return; }
			if (value is string || value is char) { WriteString(sb, value.ToString()); return; }
			if (value is bool) { sb.Append((bool)value ? "true" : "false"); return; }
			if (value is IDictionary)
			{
				var dict = (IDictionary)value;
				sb.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in dict)
				{
					if (!first) sb.Append(',');
					first = false;
					WriteString(sb, entry.Key.ToString());
					sb.Append(':');
					Write(sb, entry.Value);
				}
				sb.Append('}');
				return;
			}
			if (value is IEnumerable)
			{
				sb.Append('[');
				bool first = true;
				foreach (var item in (IEnumerable)value)
				{
					if (!first) sb.Append(',');
					first = false;
					Write(sb, item);
				}
				sb.Append(']');
				return;
			}
			if (value is float) { sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (value is double) { sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (value is Enum) { WriteString(sb, value.ToString()); return; }
			if (value is IConvertible) { sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
			WriteString(sb, value.ToString());
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
	}
}
