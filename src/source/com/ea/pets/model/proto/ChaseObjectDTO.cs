using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class ChaseObjectDTO : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public int State { get; set; }

		[ProtoMember(2)]
		public int LevelIndex { get; set; }

		[ProtoMember(3)]
		public long Deadline { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
