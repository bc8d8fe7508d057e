using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class PlayerLivesDTO : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public int LivesCount { get; set; }

		[ProtoMember(2)]
		public long NextLifeRefreshTicks { get; set; }

		[ProtoMember(3)]
		public long UnlimitedLivesEndTicks { get; set; }

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
