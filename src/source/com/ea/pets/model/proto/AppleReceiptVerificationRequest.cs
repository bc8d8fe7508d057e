using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class AppleReceiptVerificationRequest : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public long UserId { get; set; }

		[ProtoMember(2)]
		public string Receipt { get; set; }

		[ProtoMember(3)]
		public string TransactionId { get; set; }

		[ProtoMember(4)]
		public string DefId { get; set; }

		[ProtoMember(5)]
		public string Env { get; set; }

		[ProtoMember(6)]
		public string Version { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
