// Stand-in for JsonFx.Json (JsonReader, JsonWriter, JsonName, JsonIgnore); hands on to Newtonsoft.Json through the Pathfinding JsonFx stand-in's rules.
using System;

namespace JsonFx.Json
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

	public class JsonReader
	{
		public static object Deserialize(string value)
		{
			return Pathfinding.Serialization.JsonFx.JsonReader.Deserialize(value);
		}

		public static T Deserialize<T>(string value)
		{
			return Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<T>(value);
		}
	}

	public class JsonWriter
	{
		public static string Serialize(object value)
		{
			return Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(value);
		}
	}
}
