using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class DebugReceiptVerificationRequest : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public long UserId { get; set; }

		[ProtoMember(2)]
		public string DefId { get; set; }

		[ProtoMember(3)]
		public string ProductId { get; set; }

		[ProtoMember(4)]
		public string TransactionId { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
