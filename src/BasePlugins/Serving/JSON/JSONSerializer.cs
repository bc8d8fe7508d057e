using System;
using System.Text;
using System.IO;
using ProtoBuf;

/// <summary>
/// A thin wrapper over the JsonFx reader and writer.
/// </summary>
public class JSONSerializer
{
	public JSONSerializer()
	{
	}

	/// <summary>
	/// Serializes the object to a JSON blob, returning it as a stream.
	/// </summary>
	/// <param name="entity">
	/// The object to serialize.
	/// </param>
	/// <param name="outputStream">
	/// Is populated with a stream containing the resulting JSON blob.
	/// </param>
	public void SerializeToStream( Object entity, out Stream outputStream )
	{
		// The caller owns the returned stream. The StreamWriter is not disposed because disposing
		// it would close the stream.
		outputStream = new MemoryStream();
		TextWriter output = new StreamWriter( outputStream );
		Pathfinding.Serialization.JsonFx.JsonWriter writer = new Pathfinding.Serialization.JsonFx.JsonWriter( output );
		writer.Write( entity );
		// Pushes the buffered text into the MemoryStream before it is rewound.
		writer.TextWriter.Flush();

		// Rewound so the caller reads the JSON from the start.
		outputStream.Position = 0;
	}

	/// <summary>
	/// Deserializes a JSON blob into an object using the given stream.
	/// </summary>
	/// <param name="inputStream">
	/// The input stream containing a JSON blob.
	/// </param>
	/// <returns>The deserialized object.</returns>
	public object DeserializeFromStream( Stream inputStream, Type payloadType = null )
	{
		// Needs a seekable stream. It always reads from the start, whatever the current position.
		inputStream.Position = 0;

		// A null payloadType deserializes to the reader's generic object form.
		Type type = payloadType ?? typeof(object);
		Pathfinding.Serialization.JsonFx.JsonReader reader = new Pathfinding.Serialization.JsonFx.JsonReader( inputStream );
		return reader.Deserialize( type );
	}

	/// <summary>
	/// Serializes the object to a JSON blob.
	/// </summary>
	/// <param name="data">
	/// The object to serialize.
	/// </param>
	/// <returns>
	/// A JSON blob containing a serialized representation of "data".
	/// </returns>
	public string Serialize( Object data, bool prettyPrint = false )
	{
		StringBuilder output = new StringBuilder();

		Pathfinding.Serialization.JsonFx.JsonWriter writer = new Pathfinding.Serialization.JsonFx.JsonWriter( output );
		// The default false gives compact output.
		writer.Settings.PrettyPrint = prettyPrint;
		writer.Write( data );

		return output.ToString();
	}

	/// <summary>
	/// Deserializes a JSON blob into an object.
	/// </summary>
	/// <param name="serialized">
	/// A JSON blob containing an object serialized via Serialize.
	/// </param>
	/// <returns>The deserialized object.</returns>
	public object Deserialize( string serialized )
	{
		Pathfinding.Serialization.JsonFx.JsonReader reader = new Pathfinding.Serialization.JsonFx.JsonReader( serialized );
		return reader.Deserialize();
	}

	/// <summary>
	/// Deserializes a JSON blob into an object of the given type.
	/// </summary>
	/// <param name="serialized">
	/// A JSON blob containing an object serialized via Serialize.
	/// </param>
	/// <returns>The deserialized object.</returns>
	public object Deserialize( string serialized, Type type )
	{
		Pathfinding.Serialization.JsonFx.JsonReader reader = new Pathfinding.Serialization.JsonFx.JsonReader( serialized );
		return reader.Deserialize( type );
	}
}
