using System;
using System.Collections;
using System.Globalization;
using System.Text;

/// <summary>
/// The game's small JSON reader and writer. Decode turns a JSON text into Hashtable (objects), ArrayList (arrays),
/// string, double (every number), bool and null; it answers null when the text is not JSON. Encode writes
/// dictionaries, lists, strings, numbers, booleans and null back as JSON; it answers null for a value it cannot write.
/// </summary>
public static class ZMiniJSON
{
	public static object Decode(string json)
	{
		if (json == null)
		{
			return null;
		}

		int index = 0;
		bool success = true;
		object value = ParseValue(json, ref index, ref success);
		SkipWhitespace(json, ref index);
		if (!success || index != json.Length)
		{
			return null;
		}
		return value;
	}

	public static string Encode(object json)
	{
		StringBuilder builder = new StringBuilder();
		return WriteValue(json, builder) ? builder.ToString() : null;
	}

	private static object ParseValue(string json, ref int index, ref bool success)
	{
		SkipWhitespace(json, ref index);
		if (index >= json.Length)
		{
			success = false;
			return null;
		}

		char c = json[index];
		switch (c)
		{
			case '{':
				return ParseObject(json, ref index, ref success);
			case '[':
				return ParseArray(json, ref index, ref success);
			case '"':
				return ParseString(json, ref index, ref success);
		}

		if (c == '-' || char.IsDigit(c))
		{
			return ParseNumber(json, ref index, ref success);
		}
		if (Matches(json, index, "true"))
		{
			index += 4;
			return true;
		}
		if (Matches(json, index, "false"))
		{
			index += 5;
			return false;
		}
		if (Matches(json, index, "null"))
		{
			index += 4;
			return null;
		}

		success = false;
		return null;
	}

	private static Hashtable ParseObject(string json, ref int index, ref bool success)
	{
		Hashtable table = new Hashtable();
		index++; // {
		SkipWhitespace(json, ref index);
		if (index < json.Length && json[index] == '}')
		{
			index++;
			return table;
		}

		while (success)
		{
			SkipWhitespace(json, ref index);
			if (index >= json.Length || json[index] != '"')
			{
				break;
			}
			string key = ParseString(json, ref index, ref success);
			SkipWhitespace(json, ref index);
			if (!success || index >= json.Length || json[index] != ':')
			{
				break;
			}
			index++;
			object value = ParseValue(json, ref index, ref success);
			if (!success)
			{
				break;
			}
			table[key] = value;

			SkipWhitespace(json, ref index);
			if (index < json.Length && json[index] == ',')
			{
				index++;
				continue;
			}
			if (index < json.Length && json[index] == '}')
			{
				index++;
				return table;
			}
			break;
		}

		success = false;
		return null;
	}

	private static ArrayList ParseArray(string json, ref int index, ref bool success)
	{
		ArrayList list = new ArrayList();
		index++; // [
		SkipWhitespace(json, ref index);
		if (index < json.Length && json[index] == ']')
		{
			index++;
			return list;
		}

		while (success)
		{
			object value = ParseValue(json, ref index, ref success);
			if (!success)
			{
				break;
			}
			list.Add(value);

			SkipWhitespace(json, ref index);
			if (index < json.Length && json[index] == ',')
			{
				index++;
				continue;
			}
			if (index < json.Length && json[index] == ']')
			{
				index++;
				return list;
			}
			break;
		}

		success = false;
		return null;
	}

	private static string ParseString(string json, ref int index, ref bool success)
	{
		StringBuilder builder = new StringBuilder();
		index++; // opening quote
		while (index < json.Length)
		{
			char c = json[index++];
			if (c == '"')
			{
				return builder.ToString();
			}
			if (c != '\\')
			{
				builder.Append(c);
				continue;
			}
			if (index >= json.Length)
			{
				break;
			}
			char escaped = json[index++];
			switch (escaped)
			{
				case '"': builder.Append('"'); break;
				case '\\': builder.Append('\\'); break;
				case '/': builder.Append('/'); break;
				case 'b': builder.Append('\b'); break;
				case 'f': builder.Append('\f'); break;
				case 'n': builder.Append('\n'); break;
				case 'r': builder.Append('\r'); break;
				case 't': builder.Append('\t'); break;
				case 'u':
					int code;
					if (index + 4 > json.Length
						|| !int.TryParse(json.Substring(index, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
					{
						success = false;
						return null;
					}
					builder.Append((char)code);
					index += 4;
					break;
				default:
					success = false;
					return null;
			}
		}

		success = false;
		return null;
	}

	private static object ParseNumber(string json, ref int index, ref bool success)
	{
		int start = index;
		while (index < json.Length && "0123456789+-.eE".IndexOf(json[index]) >= 0)
		{
			index++;
		}
		double number;
		if (!double.TryParse(json.Substring(start, index - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
		{
			success = false;
			return null;
		}
		return number;
	}

	private static void SkipWhitespace(string json, ref int index)
	{
		while (index < json.Length && char.IsWhiteSpace(json[index]))
		{
			index++;
		}
	}

	private static bool Matches(string json, int index, string word)
	{
		return string.CompareOrdinal(json, index, word, 0, word.Length) == 0;
	}

	private static bool WriteValue(object value, StringBuilder builder)
	{
		if (value == null)
		{
			builder.Append("null");
		}
		else if (value is string || value is char || value is Enum)
		{
			WriteString(value.ToString(), builder);
		}
		else if (value is bool)
		{
			builder.Append((bool)value ? "true" : "false");
		}
		else if (value is IDictionary)
		{
			IDictionary table = (IDictionary)value;
			builder.Append('{');
			bool first = true;
			foreach (DictionaryEntry entry in table)
			{
				if (!first)
				{
					builder.Append(',');
				}
				first = false;
				WriteString(entry.Key.ToString(), builder);
				builder.Append(':');
				if (!WriteValue(entry.Value, builder))
				{
					return false;
				}
			}
			builder.Append('}');
		}
		else if (value is IEnumerable)
		{
			builder.Append('[');
			bool first = true;
			foreach (object item in (IEnumerable)value)
			{
				if (!first)
				{
					builder.Append(',');
				}
				first = false;
				if (!WriteValue(item, builder))
				{
					return false;
				}
			}
			builder.Append(']');
		}
		else if (value is IConvertible)
		{
			TypeCode code = ((IConvertible)value).GetTypeCode();
			if (code < TypeCode.SByte || code > TypeCode.Decimal)
			{
				return false;
			}
			builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
		else
		{
			return false;
		}
		return true;
	}

	private static void WriteString(string text, StringBuilder builder)
	{
		builder.Append('"');
		foreach (char c in text)
		{
			switch (c)
			{
				case '"': builder.Append("\\\""); break;
				case '\\': builder.Append("\\\\"); break;
				case '\b': builder.Append("\\b"); break;
				case '\f': builder.Append("\\f"); break;
				case '\n': builder.Append("\\n"); break;
				case '\r': builder.Append("\\r"); break;
				case '\t': builder.Append("\\t"); break;
				default:
					if (c < ' ')
					{
						builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
					}
					else
					{
						builder.Append(c);
					}
					break;
			}
		}
		builder.Append('"');
	}
}
