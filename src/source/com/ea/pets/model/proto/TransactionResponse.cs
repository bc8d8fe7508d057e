using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class TransactionResponse : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public long Balance { get; set; }

		[ProtoMember(2)]
		public long BalanceChange { get; set; }

		[ProtoMember(3)]
		public long TrueCurrencyChange { get; set; }

		[ProtoMember(4)]
		public long GrindCurrencyChange { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
