using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class PlayerGameLog : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public string Id { get; set; }

		[ProtoMember(2)]
		public int Result { get; set; }

		[ProtoMember(3)]
		public long Time { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
