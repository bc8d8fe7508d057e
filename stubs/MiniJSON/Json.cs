// Stand-in for MiniJSON (MiniJSON.Json.Serialize/Deserialize); parses and writes through Newtonsoft.Json, with MiniJSON's value shapes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	/// <summary>
	/// Deserialize gives Dictionary&lt;string, object&gt;, List&lt;object&gt;, long, double, string, bool or null (null also for text that is not JSON).
	/// Serialize writes IDictionary, IList, strings, bools, numbers and null; anything else as its ToString().
	/// </summary>
	public static class Json
	{
		public static object Deserialize(string json)
		{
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
					return ToValue(JToken.ReadFrom(reader));
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
			using (JsonTextWriter writer = new JsonTextWriter(text))
			{
				writer.Formatting = Formatting.None;
				WriteValue(writer, obj);
			}
			return text.ToString();
		}

		private static object ToValue(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
				{
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JProperty property in ((JObject)token).Properties())
					{
						dict[property.Name] = ToValue(property.Value);
					}
					return dict;
				}
				case JTokenType.Array:
				{
					List<object> list = new List<object>();
					foreach (JToken item in (JArray)token)
					{
						list.Add(ToValue(item));
					}
					return list;
				}
				case JTokenType.Integer:
				{
					object value = ((JValue)token).Value;
					if (value is long)
					{
						return value;
					}
					return Convert.ToDouble(value, CultureInfo.InvariantCulture);
				}
				case JTokenType.Float:
					return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)token).Value;
			}
		}

		private static void WriteValue(JsonTextWriter writer, object value)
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
			else if (value is IList list)
			{
				writer.WriteStartArray();
				foreach (object item in list)
				{
					WriteValue(writer, item);
				}
				writer.WriteEndArray();
			}
			else if (value is IDictionary dict)
			{
				writer.WriteStartObject();
				foreach (object key in dict.Keys)
				{
					writer.WritePropertyName(key.ToString());
					WriteValue(writer, dict[key]);
				}
				writer.WriteEndObject();
			}
			else if (value is char c)
			{
				writer.WriteValue(c.ToString());
			}
			else if (value is float f)
			{
				writer.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is int || value is uint || value is long || value is sbyte || value is byte || value is short || value is ushort || value is ulong)
			{
				writer.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else if (value is double || value is decimal)
			{
				writer.WriteRawValue(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
			}
			else
			{
				writer.WriteValue(value.ToString());
			}
		}
	}
}
