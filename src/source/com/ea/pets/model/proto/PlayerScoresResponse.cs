using System.Collections.Generic;
using ProtoBuf;

namespace com.ea.pets.model.proto
{
	[ProtoContract]
	public class PlayerScoresResponse : IExtensible
	{
		private IExtension m_Extension;

		[ProtoMember(1)]
		public List<PlayerScoresDTO> PlayerScoresDTO { get; } = new List<PlayerScoresDTO>();

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref m_Extension, createIfMissing);
		}
	}
}
