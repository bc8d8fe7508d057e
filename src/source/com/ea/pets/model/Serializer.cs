using System;
using System.IO;
using ProtoBuf.Meta;

namespace com.ea.pets.model
{
	// Reads and writes the game's protobuf messages (com.ea.pets.model.proto) through protobuf-net's default model,
	// the one ProtoBuf.Serializer uses.
	public class Serializer
	{
		public void Serialize(Stream dest, object value)
		{
			RuntimeTypeModel.Default.Serialize(dest, value);
		}

		public object Deserialize(Stream source, object value, Type type)
		{
			return RuntimeTypeModel.Default.Deserialize(source, value, type);
		}
	}
}
