// Stand-in for the JsonFx copy shipped in A* Pathfinding (Pathfinding.Serialization.JsonFx: JsonReader, JsonWriter, JsonName); hands on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Pathfinding.Serialization.JsonFx
{
	/// <summary>Names the member in JSON.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Enum | AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
	public class JsonNameAttribute : Attribute
	{
		public JsonNameAttribute()
		{
		}

		public JsonNameAttribute(string jsonName)
		{
			Name = jsonName;
		}

		public string Name { get; set; }
	}

	/// <summary>Leaves the member out of JSON.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class JsonIgnoreAttribute : Attribute
	{
	}

	public class JsonWriterSettings
	{
		public bool PrettyPrint { get; set; }
	}

	public class JsonReaderSettings
	{
	}

	public class JsonWriter : IDisposable
	{
		private readonly TextWriter m_Writer;
		private readonly JsonWriterSettings m_Settings;

		public JsonWriter(TextWriter output) : this(output, new JsonWriterSettings())
		{
		}

		public JsonWriter(TextWriter output, JsonWriterSettings settings)
		{
			m_Writer = output;
			m_Settings = settings ?? new JsonWriterSettings();
		}

		public JsonWriter(StringBuilder output) : this(output, new JsonWriterSettings())
		{
		}

		public JsonWriter(StringBuilder output, JsonWriterSettings settings) : this(new StringWriter(output, System.Globalization.CultureInfo.InvariantCulture), settings)
		{
		}

		public JsonWriterSettings Settings
		{
			get { return m_Settings; }
		}

		public TextWriter TextWriter
		{
			get { return m_Writer; }
		}

		public void Write(object value)
		{
			JsonSerializer serializer = JsonFxContract.MakeSerializer(m_Settings.PrettyPrint);
			serializer.Serialize(m_Writer, value);
			m_Writer.Flush();
		}

		public static string Serialize(object value)
		{
			StringBuilder output = new StringBuilder();
			new JsonWriter(output).Write(value);
			return output.ToString();
		}

		public void Dispose()
		{
			m_Writer.Flush();
		}
	}

	public class JsonReader
	{
		private readonly string m_Input;

		public JsonReader(string input)
		{
			m_Input = input;
		}

		public JsonReader(string input, JsonReaderSettings settings) : this(input)
		{
		}

		public JsonReader(TextReader input) : this(input.ReadToEnd())
		{
		}

		public JsonReader(Stream input) : this(new StreamReader(input).ReadToEnd())
		{
		}

		public object Deserialize()
		{
			return Deserialize((Type)null);
		}

		public T Deserialize<T>()
		{
			return (T)Deserialize(typeof(T));
		}

		public object Deserialize(Type type)
		{
			if (string.IsNullOrWhiteSpace(m_Input))
			{
				return null;
			}

			if (type == null || type == typeof(object))
			{
				return JsonFxContract.ToUntyped(JsonFxContract.Parse(m_Input));
			}

			JsonSerializer serializer = JsonFxContract.MakeSerializer(false);
			using (JsonTextReader reader = new JsonTextReader(new StringReader(m_Input)))
			{
				reader.DateParseHandling = DateParseHandling.None;
				return serializer.Deserialize(reader, type);
			}
		}

		public static object Deserialize(string value)
		{
			return new JsonReader(value).Deserialize();
		}

		public static T Deserialize<T>(string value)
		{
			return new JsonReader(value).Deserialize<T>();
		}
	}

	/// <summary>JsonFx's rules as Newtonsoft settings (also used by the JsonFx.Json stand-in): public fields and read/write properties, JsonName and JsonIgnore honoured,
	/// enums as names, untyped values as Dictionary&lt;string, object&gt;, arrays and int/long/double.</summary>
	internal static class JsonFxContract
	{
		public static JsonSerializer MakeSerializer(bool prettyPrint)
		{
			JsonSerializer serializer = new JsonSerializer();
			serializer.ContractResolver = Resolver.Instance;
			serializer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
			serializer.DateParseHandling = DateParseHandling.None;
			serializer.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
			serializer.Converters.Add(new StringEnumConverter());
			serializer.Converters.Add(new UntypedConverter());
			return serializer;
		}

		public static JToken Parse(string json)
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
			{
				reader.DateParseHandling = DateParseHandling.None;
				return JToken.ReadFrom(reader);
			}
		}

		public static object ToUntyped(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
				{
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JProperty property in ((JObject)token).Properties())
					{
						dict[property.Name] = ToUntyped(property.Value);
					}
					return dict;
				}
				case JTokenType.Array:
				{
					JArray array = (JArray)token;
					object[] items = new object[array.Count];
					Type common = null;
					bool same = true;
					for (int i = 0; i < items.Length; i++)
					{
						items[i] = ToUntyped(array[i]);
						Type itemType = items[i] == null ? null : items[i].GetType();
						if (i == 0)
						{
							common = itemType;
						}
						else if (itemType != common)
						{
							same = false;
						}
					}
					if (!same || common == null || common == typeof(object))
					{
						return items;
					}
					Array typed = Array.CreateInstance(common, items.Length);
					Array.Copy(items, typed, items.Length);
					return typed;
				}
				case JTokenType.Integer:
				{
					object value = ((JValue)token).Value;
					if (value is long l)
					{
						if (l >= int.MinValue && l <= int.MaxValue)
						{
							return (int)l;
						}
						return l;
					}
					return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
				}
				case JTokenType.Float:
					return Convert.ToDouble(((JValue)token).Value, System.Globalization.CultureInfo.InvariantCulture);
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)token).Value;
			}
		}

		private sealed class UntypedConverter : JsonConverter
		{
			public override bool CanWrite
			{
				get { return false; }
			}

			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(object);
			}

			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return ToUntyped(JToken.ReadFrom(reader));
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}
		}

		private sealed class Resolver : DefaultContractResolver
		{
			public static readonly Resolver Instance = new Resolver();

			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				List<MemberInfo> members = new List<MemberInfo>();
				foreach (PropertyInfo property in objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
					{
						members.Add(property);
					}
				}
				foreach (FieldInfo field in objectType.GetFields(BindingFlags.Instance | BindingFlags.Public))
				{
					members.Add(field);
				}
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				JsonNameAttribute name = member.GetCustomAttribute<JsonNameAttribute>(true);
				global::JsonFx.Json.JsonNameAttribute otherName = member.GetCustomAttribute<global::JsonFx.Json.JsonNameAttribute>(true);
				string jsonName = name != null ? name.Name : (otherName != null ? otherName.Name : null);
				if (!string.IsNullOrEmpty(jsonName))
				{
					property.PropertyName = jsonName;
				}
				property.Ignored = member.IsDefined(typeof(JsonIgnoreAttribute), true) || member.IsDefined(typeof(global::JsonFx.Json.JsonIgnoreAttribute), true);
				property.Readable = true;
				property.Writable = true;
				return property;
			}
		}
	}
}
