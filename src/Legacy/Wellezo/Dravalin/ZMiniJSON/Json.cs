/*
 * Converts JSON text to plain .NET values and back. Deserialize parses with JsonDocument and
 * copies the tree into dictionaries, lists, longs, doubles, strings and bools. Serialize walks
 * such values recursively into a StringBuilder. Neither method keeps any state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Legacy.Wellezo.Dravalin.ZMiniJSON
{
	/// <summary>
	/// Reads JSON into dictionaries, lists, longs, doubles, strings and bools, and writes them back.
	/// </summary>
	public static class Json
	{
		/// <summary>
		/// Parses the text; null when it is not JSON.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				// Read copies every value into ordinary objects, so nothing refers to the document
				// after it is disposed here.
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return Read(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object Read(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						// Because this assigns rather than adds, a repeated property name keeps
						// its last value.
						dict[property.Name] = Read(property.Value);
					}
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(Read(item));
					}
					return list;
				case JsonValueKind.Number:
					long integer;
					// Whole numbers that fit a long stay long, so "42" gives 42L. Anything else
					// becomes a double, such as "1.5" or 9223372036854775808, which is one past
					// long's range.
					return element.TryGetInt64(out integer) ? (object)integer : element.GetDouble();
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				// JSON null lands here and gives null.
				default:
					return null;
			}
		}

		public static string Serialize(object obj)
		{
			StringBuilder builder = new StringBuilder();
			Write(builder, obj);
			return builder.ToString();
		}

		private static void Write(StringBuilder builder, object value)
		{
			if (value == null)
			{
				builder.Append("null");
			}
			else if (value is bool)
			{
				// This is checked before the primitive branch, which would write a bool as "True".
				builder.Append((bool)value ? "true" : "false");
			}
			else if (value is IDictionary)
			{
				builder.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					builder.Append(first ? "" : ",");
					// Each key is turned into invariant text and written through the string
					// branch, so the integer key 5 is written as "5".
					Write(builder, WellezoConvert.ToStringInvariant(entry.Key));
					builder.Append(':');
					Write(builder, entry.Value);
					first = false;
				}
				builder.Append('}');
			}
			else if (value is IEnumerable && !(value is string))
			{
				builder.Append('[');
				bool first = true;
				foreach (object item in (IEnumerable)value)
				{
					builder.Append(first ? "" : ",");
					Write(builder, item);
					first = false;
				}
				builder.Append(']');
			}
			else if (value is float || value is double || value is decimal)
			{
				// A float is widened to double before the "R" format, so 0.1f is written as
				// 0.10000000149011612.
				builder.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value.GetType().IsPrimitive && !(value is char))
			{
				// Integers, and any other primitive but char, are written unquoted in invariant
				// form, so no culture adds separators.
				builder.Append(WellezoConvert.ToStringInvariant(value));
			}
			else
			{
				// JsonSerializer supplies the quotes and escaping. Enums and chars land here as
				// well, written as quoted text.
				builder.Append(JsonSerializer.Serialize(WellezoConvert.ToStringInvariant(value)));
			}
		}
	}
}
