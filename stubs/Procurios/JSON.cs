// Stand-in for Procurios.Public.JSON (JsonDecode/JsonEncode); parses and writes through Newtonsoft.Json, with Procurios' value shapes.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Procurios.Public
{
	/// <summary>
	/// JsonDecode gives Hashtable, ArrayList, double, string, bool or null (null also for text that is not JSON).
	/// JsonEncode writes IDictionary, IList, strings, bools, numbers and null; null if the value holds anything else.
	/// </summary>
	public class JSON
	{
		public static object JsonDecode(string json)
		{
			bool success;
			return JsonDecode(json, out success);
		}

		public static object JsonDecode(string json, out bool success)
		{
			success = false;
			if (json == null)
			{
				return null;
			}

			try
			{
				using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					object value = ToValue(JToken.ReadFrom(reader));
					success = true;
					return value;
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string JsonEncode(object json)
		{
			return JsonEncode(json, false);
		}

		public static string JsonEncode(object json, bool prettyPrint)
		{
			StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
			using (JsonTextWriter writer = new JsonTextWriter(text))
			{
				writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
				if (!WriteValue(writer, json))
				{
					return null;
				}
			}
			return text.ToString();
		}

		private static object ToValue(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
				{
					Hashtable table = new Hashtable();
					foreach (JProperty property in ((JObject)token).Properties())
					{
						table[property.Name] = ToValue(property.Value);
					}
					return table;
				}
				case JTokenType.Array:
				{
					ArrayList list = new ArrayList();
					foreach (JToken item in (JArray)token)
					{
						list.Add(ToValue(item));
					}
					return list;
				}
				case JTokenType.Integer:
				case JTokenType.Float:
					return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)token).Value;
			}
		}

		private static bool WriteValue(JsonTextWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value is string s)
			{
				writer.WriteValue(s);
			}
			else if (value is bool b)
			{
				writer.WriteValue(b);
			}
			else if (value is IDictionary dict)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in dict)
				{
					writer.WritePropertyName(entry.Key.ToString());
					if (!WriteValue(writer, entry.Value))
					{
						return false;
					}
				}
				writer.WriteEndObject();
			}
			else if (value is IList list)
			{
				writer.WriteStartArray();
				foreach (object item in list)
				{
					if (!WriteValue(writer, item))
					{
						return false;
					}
				}
				writer.WriteEndArray();
			}
			else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong || value is float || value is double || value is decimal)
			{
				writer.WriteRawValue(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				return false;
			}
			return true;
		}
	}
}
