using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class UserFeedbackDTO : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public string UserId { get; set; }

		[ProtoMember(2)]
		public string SocialNetwork { get; set; }

		[ProtoMember(3)]
		public string GameVersion { get; set; }

		[ProtoMember(4)]
		public string Message { get; set; }

		[ProtoMember(5)]
		public string UserEmail { get; set; }

		[ProtoMember(6)]
		public string OS { get; set; }

		[ProtoMember(7)]
		public string DeviceManufacturer { get; set; }

		[ProtoMember(8)]
		public int PixelHeight { get; set; }

		[ProtoMember(9)]
		public string Language { get; set; }

		[ProtoMember(10)]
		public string Level { get; set; }

		[ProtoMember(11)]
		public int CoinBalance { get; set; }

		[ProtoMember(12)]
		public bool Spender { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
