using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class SetPlayerStateResponse : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public bool ChecksumOK { get; set; }

		[ProtoMember(2)]
		public PlayerStateDTO PlayerState { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
